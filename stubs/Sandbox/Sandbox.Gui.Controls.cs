// Stand-in for the engine's Sandbox.Gui.Controls: item grids, listboxes, tabs and scrollable panels keep their items, selection and children; a mouse button pressed on a grid's item raises its click (with the button's action), the left one selecting it; the cursor moved with the button held, its drag; let go there, its release (a second left click its double click); a grid layout panel places its children in cells.
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Gui.Controls
{
    public class MyGrid : MyGuiControlBase
    {
        public enum GridEmptyItemMode
        {
            Default,
            NONE = Default,
            NeverShow = Default,
            DEFAULT_SLOTS_VISIBLE_ENABLED,
            Always,
            ShowAll = Always,
            Size,
        }

        public enum GridItemState
        {
            Normal,
            HOVER,
            Selected,
            DRAG,
        }

        public class Item
        {
            public string[] Icons;
            public object UserData;
            public bool Enabled = true;
            public Color Color = Color.White;
            public MyTooltip Tooltip;
            public string Text;
        }

        public struct EventArgs
        {
            public int ItemIndex;
            public int RowIndex;
            public int ColumnIndex;
            public MyStringHash Action;
        }

        private readonly List<Item> m_items = new List<Item>();
        private int? m_selectedIndex;

        public MyGrid()
            : base(null, null, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
        }

        public int ColumnsCount { get; set; } = 1;
        public int RowsCount { get; set; } = 1;
        public int MaxItemCount { get; set; } = int.MaxValue;
        public int MouseOverIndex { get; set; } = -1;
        public bool SelectionEnabled { get; set; } = true;
        public GridEmptyItemMode ShowEmptySlots { get; set; }
        public MyGridItemRendererBase Renderer { get; set; } = new MyGridItemRendererBase();
        public string Text { get; set; }
        public Vector4 Color { get; set; } = Vector4.One;
        public Item SelectedItem => m_selectedIndex.HasValue ? TryGetItemAt(m_selectedIndex.Value) : null;

        public int? SelectedIndex
        {
            get => m_selectedIndex;
            set
            {
                m_selectedIndex = value.HasValue && IsValidIndex(value.Value) ? value : null;
                if (m_selectedIndex.HasValue)
                    ItemSelected?.Invoke(this, new EventArgs { ItemIndex = m_selectedIndex.Value });
            }
        }

        public event Action<MyGrid, EventArgs> ItemClicked;
        public event Action<MyGrid, EventArgs> ItemDoubleClicked;
        public event Action<MyGrid, EventArgs> ItemSelected;
        public event Action<MyGrid, EventArgs> ItemDragged;
        public event Action<MyGrid, EventArgs> ItemReleased;
        public event Action<MyGrid, EventArgs> MouseOverIndexChanged;

        public static Vector2I GetMaxColumnRowCount(Vector2 size, MyGridStyle style) =>
            new Vector2I((int)Math.Max(1f, size.X / style.ItemSize.X), (int)Math.Max(1f, size.Y / style.ItemSize.Y));

        public void Add(Item item, int? index = null)
        {
            if (index.HasValue)
                m_items.Insert(Math.Min(index.Value, m_items.Count), item);
            else
                m_items.Add(item);
        }

        public override void Clear()
        {
            m_items.Clear();
            m_selectedIndex = null;
        }

        public int GetItemsCount(bool withoutEmptyItems = false) => withoutEmptyItems ? m_items.FindAll(i => i != null).Count : m_items.Count;

        public bool IsValidIndex(int index) => index >= 0 && index < m_items.Count;

        public Item GetItemAt(int index) => m_items[index];

        public Item TryGetItemAt(int index) => IsValidIndex(index) ? m_items[index] : null;

        public Item TryGetItemAt(int rowIdx, int colIdx) => TryGetItemAt(rowIdx * ColumnsCount + colIdx);

        public void SetItemAt(int index, Item item)
        {
            while (m_items.Count <= index)
                m_items.Add(null);
            m_items[index] = item;
        }

        public void SetItemsToDefault() => m_items.Clear();

        public void SelectLastItem() => SelectedIndex = m_items.Count - 1;

        public void RecalculateRowsCount() => RowsCount = Math.Max(1, (m_items.Count + ColumnsCount - 1) / Math.Max(1, ColumnsCount));

        /// <summary>
        /// Leaves the grid's size unchanged in this stub; the engine's grid resizes itself to fit
        /// its columns and rows.
        /// </summary>
        public void SizeToFit() { }

        /// <summary>
        /// Does nothing here, since this stub shows no tooltips.
        /// </summary>
        public void HideToolTip() { }

        public void SetMouseOverIndex(int index)
        {
            MouseOverIndex = index;
            MouseOverIndexChanged?.Invoke(this, new EventArgs { ItemIndex = index });
        }

        private int m_pressedIndex = -1;
        private int m_lastClickedIndex = -1;
        private Vector2 m_pressedAt;

        // The slot under the cursor, filled or not: the grid's size shared by its columns and rows (its style's item size when it
        // has none); -1 off the grid.
        internal int SlotAt(Vector2 cursor)
        {
            bool sized = Size.X > 0 && Size.Y > 0;
            var itemSize = sized ? Size / new Vector2(Math.Max(1, ColumnsCount), Math.Max(1, RowsCount)) : (Style as MyGridStyle)?.ItemSize ?? new MyGridStyle().ItemSize;
            var at = (cursor - GetPositionAbsoluteTopLeft()) / itemSize;
            if (at.X < 0 || at.Y < 0 || at.X >= ColumnsCount || sized && at.Y >= RowsCount)
                return -1;
            return (int)at.Y * ColumnsCount + (int)at.X;
        }

        // The item under the cursor; -1 for none.
        private int ItemIndexAt(Vector2 cursor)
        {
            int index = SlotAt(cursor);
            return IsValidIndex(index) ? index : -1;
        }

        // A mouse button pressed on an item raises its click (with the button's action) and, the left one where selection is enabled,
        // selects a filled slot; the cursor then moved with the button held, its drag (with the button's action); else let go on that
        // item, its release, and a second left click on it soon after, its double click.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            var cursor = Sandbox.Graphics.MyGuiManager.MouseCursorPosition;
            int index = IsMouseOver ? ItemIndexAt(cursor) : -1;
            if (index != MouseOverIndex)
                SetMouseOverIndex(index);
            bool press = m_mouseDownOver && !m_mouseButtonPressedPrev, rightPress = m_rightMouseDownOver && !m_rightMouseButtonPressedPrev;
            if (press || rightPress)
                m_pressedIndex = -1;
            if (Enabled && m_pressedIndex >= 0 && (m_mouseDownOver || m_rightMouseDownOver) && cursor != m_pressedAt)
            {
                var dragged = m_pressedIndex;
                m_pressedIndex = -1;
                if (TryGetItemAt(dragged) == null)
                    return handled;
                ItemDragged?.Invoke(this, new EventArgs { ItemIndex = dragged, RowIndex = dragged / ColumnsCount, ColumnIndex = dragged % ColumnsCount,
                    Action = m_mouseDownOver ? MyGuiConstants.ACTION_PRIMARY_CLICK : MyGuiConstants.ACTION_SECONDARY_CLICK });
                return this;
            }
            if (!Enabled || index < 0)
                return handled;
            var args = new EventArgs { ItemIndex = index, RowIndex = index / ColumnsCount, ColumnIndex = index % ColumnsCount,
                Action = press || m_clicked ? MyGuiConstants.ACTION_PRIMARY_CLICK : MyGuiConstants.ACTION_SECONDARY_CLICK };
            if (press || rightPress)
            {
                m_pressedIndex = index;
                m_pressedAt = cursor;
                if (press && SelectionEnabled && m_items[index] != null)
                    SelectedIndex = index;
                ItemClicked?.Invoke(this, args);
                return this;
            }
            if (!(m_clicked || m_rightClicked) || index != m_pressedIndex)
                return handled;
            ItemReleased?.Invoke(this, args);
            if (m_clicked && m_doubleClicked && index == m_lastClickedIndex)
                ItemDoubleClicked?.Invoke(this, args);
            m_lastClickedIndex = m_clicked ? index : -1;
            return this;
        }
    }

    public class MyAdvancedGrid : MyGrid
    {
        /// <summary>
        /// itemSize, contentMargin and rendererDefinition are ignored in this stub; only style and
        /// size are applied.
        /// </summary>
        public MyAdvancedGrid(Vector2? itemSize = null, Vector2? contentMargin = null, object rendererDefinition = null, MyGridStyle style = null, Vector2? size = null)
        {
            if (style != null)
                ApplyStyle(style);
            if (size.HasValue)
                Size = size.Value;
        }

        public string EmptyItemIcon { get; set; }
        public bool EnableSelectEmptyCell { get; set; }

        /// <summary>
        /// The tooltip text is ignored; no tooltip is shown for empty cells here.
        /// </summary>
        public void SetEmptyItemToolTip(string toolTip) { }
    }

    public class MyTab : MyGuiControlParent
    {
        public StringBuilder Caption { get; set; }
    }

    public class MyTabManager : MyGuiControlParent
    {
        private readonly Dictionary<int, MyTab> m_tabs = new Dictionary<int, MyTab>();
        private int m_selectedTab;

        public MyTabManager(Vector2? position = null, Vector2? size = null, Vector4? colorMask = null)
            : base(position, size, colorMask)
        {
        }

        public int SelectedTab
        {
            get => m_selectedTab;
            set
            {
                m_selectedTab = value;
                foreach (var pair in m_tabs)
                    pair.Value.Visible = pair.Key == value;
            }
        }

        public MyTab GetOrCreateTab(int tabKey)
        {
            if (!m_tabs.TryGetValue(tabKey, out var tab))
            {
                tab = new MyTab { Size = Size, Visible = tabKey == m_selectedTab };
                m_tabs.Add(tabKey, tab);
                Controls.Add(tab);
            }
            return tab;
        }
    }

    public class MyGridLayoutPanel : MyGuiControlParent
    {
        public enum Constraint
        {
            ColumnCount,
            RowCount,
            Column = ColumnCount,
        }

        public MyGridLayoutPanel(Vector2? position = null, Vector2? size = null)
            : base(position, size)
        {
        }

        public Vector2 ItemSize { get; set; }
        public bool ForceItemResize { get; set; }
        public Constraint ConstraintType { get; set; }
        public uint ConstraintValue { get; set; }
        public string Title { get; set; }

        // Its children in cells of the item size (resized to them where forced, else centred in them), so many columns (or rows)
        // filled from the top left.
        public override void RefreshLayout()
        {
            base.RefreshLayout();
            if (ConstraintValue == 0 || ItemSize.X <= 0 || ItemSize.Y <= 0)
                return;
            int count = (int)ConstraintValue, index = 0;
            foreach (var control in Controls)
            {
                var cell = ConstraintType == Constraint.RowCount ? new Vector2(index / count, index % count) : new Vector2(index % count, index / count);
                if (ForceItemResize)
                    control.Size = ItemSize;
                control.Position = -Size / 2 + cell * ItemSize + (ItemSize - control.Size) / 2
                    - Sandbox.Graphics.MyGuiManager.GetCoordTopLeftFromAligned(Vector2.Zero, control.Size, control.OriginAlign);
                index++;
            }
        }

        public event Action<MyGridLayoutPanel> OnTopRightButtonClicked;
    }

    /// <summary>
    /// Only holds its values in this stub. Nothing draws it, reads input for it or scrolls the
    /// owner's content by Value, unlike the engine's scrollbar.
    /// </summary>
    public class MyVScrollbar
    {
        public MyVScrollbar(MyGuiControlBase owner) => Owner = owner;

        public MyGuiControlBase Owner { get; }
        public float ScrollBarScale { get; set; } = 1f;
        public float Value { get; set; }
    }

    public class MyScrollablePanel : MyGuiControlParent
    {
        public MyScrollablePanel(MyGuiControlBase content)
        {
            Content = content;
            if (content != null)
                Controls.Add(content);
        }

        public MyGuiControlBase Content { get; }
        public MyVScrollbar VerticalScrollbar { get; set; }
        public Vector2 ScrollbarOffset { get; set; }

        /// <summary>
        /// All arguments are ignored, so the scrollbar keeps its default look in this stub.
        /// </summary>
        public void ApplyScrollbarStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }

        /// <summary>
        /// Empty in this stub. The content is neither re-laid out nor offset by the scrollbar, as
        /// the engine's panel would do.
        /// </summary>
        public void RefreshInternals() { }
    }
}
