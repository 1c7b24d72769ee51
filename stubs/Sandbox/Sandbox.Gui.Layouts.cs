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

    public class MyTableLayout
    {
        private readonly IMyGuiControlsParent m_parent;
        private readonly float m_columnSpacingPx;
        private readonly float m_rowSpacingPx;
        private readonly System.Collections.Generic.List<MyGuiControlBase[]> m_rows = new System.Collections.Generic.List<MyGuiControlBase[]>();

        public MyTableLayout(IMyGuiControlsParent parent, float columnSpacing, float rowSpacing)
        {
            m_parent = parent;
            m_columnSpacingPx = columnSpacing;
            m_rowSpacingPx = rowSpacing;
        }

        public void CreateNewRowWithControls(params MyGuiControlBase[] controls)
        {
            m_rows.Add(controls);
            foreach (var control in controls)
                if (!m_parent.Controls.Contains(control))
                    m_parent.Controls.Add(control);
        }

        private float[] ColumnWidths()
        {
            int count = 0;
            foreach (var row in m_rows)
                count = System.Math.Max(count, row.Length);
            var widths = new float[count];
            foreach (var row in m_rows)
                for (int i = 0; i < row.Length; i++)
                    widths[i] = System.Math.Max(widths[i], row[i].Size.X);
            return widths;
        }

        private static float RowHeight(MyGuiControlBase[] row)
        {
            float height = 0f;
            foreach (var control in row)
                height = System.Math.Max(height, control.Size.Y);
            return height;
        }

        public Vector2 RecomputeSize()
        {
            float spacingX = m_columnSpacingPx / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            float spacingY = m_rowSpacingPx / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            var widths = ColumnWidths();
            float width = 0f;
            foreach (var w in widths)
                width += w;
            width += System.Math.Max(0, widths.Length - 1) * spacingX;
            float height = 0f;
            foreach (var row in m_rows)
                height += RowHeight(row);
            height += System.Math.Max(0, m_rows.Count - 1) * spacingY;
            return new Vector2(width, height);
        }

        public void UpdateControlPositions()
        {
            float spacingX = m_columnSpacingPx / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            float spacingY = m_rowSpacingPx / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            var widths = ColumnWidths();
            Vector2 size = RecomputeSize();
            float y = -size.Y / 2f;
            foreach (var row in m_rows)
            {
                float x = -size.X / 2f;
                for (int i = 0; i < row.Length; i++)
                {
                    row[i].OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                    row[i].Position = new Vector2(x, y);
                    x += widths[i] + spacingX;
                }
                y += RowHeight(row) + spacingY;
            }
        }
    }
}
