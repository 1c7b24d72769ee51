// Stand-in for the engine's Sandbox.Gui.Layouts: layout behaviours and cursors keep their alignment, margin and spacing and place controls in a row or column.
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Gui.Layouts
{
    public enum MyAlignH
    {
        Left,
        Center,
        Right,
    }

    public enum MyAlignV
    {
        Top,
        Center,
        Bottom,
        Middle = Center,
    }

    public abstract class MyLayoutBehavior
    {
        public MyGuiBorderThickness Margin;
        public float Spacing;
        public Vector2 ComputedSize { get; protected set; }
        public MyGuiBorderThickness Padding => Margin;

        public MyGuiControlParent Owner { get; set; }

        public void RefreshLayout(MyGuiControlParent parent) => Apply(parent);

        public void RefreshLayout()
        {
            if (Owner != null)
                Apply(Owner);
        }

        public abstract void Apply(MyGuiControlParent parent);
    }

    public class MyVerticalLayoutBehavior : MyLayoutBehavior
    {
        public MyHorizontalAlignment HorizontalAlignment;

        public MyVerticalLayoutBehavior(MyHorizontalAlignment horizontalAlignment = MyHorizontalAlignment.Center, MyGuiBorderThickness? margin = null, float spacing = 0f,
            float? size = null, MyHorizontalAlignment? horizontalAlign = null, MyHorizontalAlignment? HorizontalAlign = null, MyGuiBorderThickness? padding = null,
            MyGuiBorderThickness? innerMargin = null, float? contentSpacing = null, float? spacingVertical = null)
        {
            HorizontalAlignment = horizontalAlign ?? HorizontalAlign ?? horizontalAlignment;
            Margin = margin ?? padding ?? innerMargin ?? default;
            Spacing = size ?? contentSpacing ?? spacingVertical ?? spacing;
        }

        public override void Apply(MyGuiControlParent parent)
        {
            float y = -parent.Size.Y / 2f + Margin.Top;
            float width = 0f;
            foreach (var control in parent.Controls)
            {
                if (!control.Visible)
                    continue;
                control.Position = new Vector2(control.Position.X, y + control.Size.Y / 2f);
                y += control.Size.Y + Spacing;
                width = System.Math.Max(width, control.Size.X);
            }
            ComputedSize = new Vector2(width, y + parent.Size.Y / 2f - Margin.Top);
        }
    }

    public class MyHorizontalLayoutBehavior : MyLayoutBehavior
    {
        public MyVerticalAlignment VerticalAlignment;

        public MyHorizontalLayoutBehavior(MyVerticalAlignment verticalAlignment = MyVerticalAlignment.Center, MyGuiBorderThickness? margin = null, float spacing = 0f, float size = 0f,
            MyVerticalAlignment? verticalAlign = null)
        {
            VerticalAlignment = verticalAlign ?? verticalAlignment;
            Margin = margin ?? default;
            Spacing = spacing + size;
        }

        public override void Apply(MyGuiControlParent parent)
        {
            float x = -parent.Size.X / 2f + Margin.Left;
            foreach (var control in parent.Controls)
            {
                if (!control.Visible)
                    continue;
                control.Position = new Vector2(x + control.Size.X / 2f, control.Position.Y);
                x += control.Size.X + Spacing;
            }
        }
    }

    public class MyLayoutVertical
    {
        private readonly IMyGuiControlsParent m_parent;
        private readonly float m_marginPx;
        private float m_currentPosY;

        public MyLayoutVertical(IMyGuiControlsParent parent, float margin)
        {
            m_parent = parent;
            m_marginPx = margin;
            m_currentPosY = (parent.GetSize() ?? Vector2.Zero).Y * -0.5f;
        }

        public float CurrentY => m_currentPosY;

        public void Add(MyGuiControlBase control, MyAlignH align, bool advanceAfter = true)
        {
            float width = (m_parent.GetSize() ?? Vector2.Zero).X;
            float margin = m_marginPx / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            float x = align == MyAlignH.Left ? -width / 2f + margin : align == MyAlignH.Right ? width / 2f - margin : 0f;
            control.OriginAlign = align == MyAlignH.Left ? MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP
                : align == MyAlignH.Right ? MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP : MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            control.Position = new Vector2(x, m_currentPosY);
            if (!m_parent.Controls.Contains(control))
                m_parent.Controls.Add(control);
            if (advanceAfter)
                m_currentPosY += control.Size.Y;
        }

        public void Add(MyGuiControlBase leftControl, MyGuiControlBase rightControl)
        {
            Add(leftControl, MyAlignH.Left, false);
            Add(rightControl, MyAlignH.Right, false);
            m_currentPosY += System.Math.Max(leftControl.Size.Y, rightControl.Size.Y);
        }

        public void Advance(float advancePx) => m_currentPosY += advancePx / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
    }

    public class MyLayoutHorizontal
    {
        private readonly IMyGuiControlsParent m_parent;
        private readonly float m_marginPx;
        private float m_currentPosX;

        public MyLayoutHorizontal(IMyGuiControlsParent parent, float margin)
        {
            m_parent = parent;
            m_marginPx = margin;
            m_currentPosX = (parent.GetSize() ?? Vector2.Zero).X * -0.5f;
        }

        public float CurrentX => m_currentPosX;

        public void Add(MyGuiControlBase control, MyAlignV align, bool advanceAfter = true)
        {
            float height = (m_parent.GetSize() ?? Vector2.Zero).Y;
            float margin = m_marginPx / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            float y = align == MyAlignV.Top ? -height / 2f + margin : align == MyAlignV.Bottom ? height / 2f - margin : 0f;
            control.OriginAlign = align == MyAlignV.Top ? MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP
                : align == MyAlignV.Bottom ? MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM : MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
            control.Position = new Vector2(m_currentPosX, y);
            if (!m_parent.Controls.Contains(control))
                m_parent.Controls.Add(control);
            if (advanceAfter)
                m_currentPosX += control.Size.X;
        }

        public void Advance(float advancePx) => m_currentPosX += advancePx / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
    }
}
