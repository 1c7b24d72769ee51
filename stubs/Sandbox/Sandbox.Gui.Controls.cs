// Stand-in for the engine's Sandbox.Gui.Controls: item grids, listboxes, tabs and scrollable panels keep their items, selection and children; clicks (press and release, with their button) and drags are reported to listeners.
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

        public void SizeToFit() { }

        public void HideToolTip() { }

        // A click on an item with a mouse button (its action): the button goes down on it, then comes up.
        public void ClickItem(int index, MyStringHash action)
        {
            ItemClicked?.Invoke(this, new EventArgs { ItemIndex = index, RowIndex = index / ColumnsCount, ColumnIndex = index % ColumnsCount, Action = action });
            ReleaseItem(index, action);
        }

        public void DoubleClickItem(int index) => ItemDoubleClicked?.Invoke(this, new EventArgs { ItemIndex = index });

        public void DragItem(int index) => ItemDragged?.Invoke(this, new EventArgs { ItemIndex = index });

        public void ReleaseItem(int index, MyStringHash action) => ItemReleased?.Invoke(this, new EventArgs { ItemIndex = index, RowIndex = index / ColumnsCount, ColumnIndex = index % ColumnsCount, Action = action });

        public void SetMouseOverIndex(int index)
        {
            MouseOverIndex = index;
            MouseOverIndexChanged?.Invoke(this, new EventArgs { ItemIndex = index });
        }
    }

    public class MyAdvancedGrid : MyGrid
    {
        public MyAdvancedGrid(Vector2? itemSize = null, Vector2? contentMargin = null, object rendererDefinition = null, MyGridStyle style = null, Vector2? size = null)
        {
            if (style != null)
                ApplyStyle(style);
            if (size.HasValue)
                Size = size.Value;
        }

        public string EmptyItemIcon { get; set; }
        public bool EnableSelectEmptyCell { get; set; }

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

        public event Action<MyGridLayoutPanel> OnTopRightButtonClicked;
    }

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

        public void ApplyScrollbarStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }

        public void RefreshInternals() { }
    }
}
