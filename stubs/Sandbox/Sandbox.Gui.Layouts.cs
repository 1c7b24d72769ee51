// Stand-in for the engine's Sandbox.Gui.Layouts: layout behaviours and cursors keep their alignment, margin and spacing and place controls in a row or column (a child container or table without a size filling the space; an anchored child kept where its code puts it).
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

        // The control's position (its aligned point) for its top left corner at the point.
        protected static void Place(MyGuiControlBase control, Vector2 topLeft) =>
            control.Position = topLeft - Sandbox.Graphics.MyGuiManager.GetCoordTopLeftFromAligned(Vector2.Zero, control.Size, control.OriginAlign);

        private static float Dim(Vector2 v, int axis) => axis == 0 ? v.X : v.Y;

        private static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.Y) : new Vector2(v.X, value);

        // The child containers and tables that had no size along an axis when first laid out, which fill the space there.
        private readonly System.Collections.Generic.HashSet<MyGuiControlBase> m_fillAcross = new System.Collections.Generic.HashSet<MyGuiControlBase>();
        private readonly System.Collections.Generic.HashSet<MyGuiControlBase> m_fillAlong = new System.Collections.Generic.HashSet<MyGuiControlBase>();

        // The visible children (but the anchored ones, which keep the place their code gives them) one after another along the axis (0 across, 1 down) from the start of the space within the margin,
        // spaced, and aligned across it (0 start, 1 centre, 2 end). A child container or table without a size along an axis fills it: across,
        // the space's width; along, a share of the space the others leave.
        protected void Stack(MyGuiControlParent parent, int axis, int align)
        {
            int across = 1 - axis;
            var start = -parent.Size / 2 + new Vector2(Margin.Left, Margin.Top);
            var space = parent.Size - new Vector2(Margin.Left + Margin.Right, Margin.Top + Margin.Bottom);
            var visible = parent.Controls.GetVisibleControls().FindAll(c => c.LayoutStyle != MyGuiControlLayoutStyle.Anchored);
            float used = 0f;
            foreach (var control in visible)
            {
                if (control is MyGuiControlParent or MyGuiControlTable && Dim(control.Size, across) <= 0)
                    m_fillAcross.Add(control);
                if (control is MyGuiControlParent or MyGuiControlTable && Dim(control.Size, axis) <= 0)
                    m_fillAlong.Add(control);
                if (!m_fillAlong.Contains(control))
                    used += Dim(control.Size, axis);
            }
            int fillers = visible.FindAll(m_fillAlong.Contains).Count;
            float share = fillers == 0 ? 0f : System.Math.Max(0f, (Dim(space, axis) - used - Spacing * (visible.Count - 1)) / fillers);
            float at = 0f, extent = 0f;
            foreach (var control in visible)
            {
                var size = control.Size;
                if (m_fillAcross.Contains(control) && Dim(space, across) > 0)
                    size = With(size, across, Dim(space, across));
                if (m_fillAlong.Contains(control) && share > 0)
                    size = With(size, axis, share);
                control.Size = size;
                var topLeft = start;
                topLeft = With(topLeft, axis, Dim(start, axis) + at);
                topLeft = With(topLeft, across, Dim(start, across) + (Dim(space, across) - Dim(size, across)) * align / 2f);
                Place(control, topLeft);
                at += Dim(size, axis) + Spacing;
                extent = System.Math.Max(extent, Dim(size, across));
            }
            var computed = Vector2.Zero;
            computed = With(computed, axis, at);
            computed = With(computed, across, extent);
            ComputedSize = computed;
        }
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

        // The visible children one under the other from the top (within the margin), aligned across.
        public override void Apply(MyGuiControlParent parent) => Stack(parent, 1, (int)HorizontalAlignment);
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

        // The visible children side by side from the left (within the margin), aligned up and down.
        public override void Apply(MyGuiControlParent parent) => Stack(parent, 0, (int)VerticalAlignment);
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
