// Stand-in for the engine's Sandbox.Graphics.GUI: tables, listboxes, grids, panels, progress bars and text areas keep their rows, items, selection and text (an editable one, focused, takes the keys typed); a click on a table's or listbox's row selects it, a second one soon after raises its double click; a click on a table's sortable column header sorts its rows by it (again the other way); an item dragged is dropped, as its button is let go, on the grid slot under the cursor (none of a disabled control).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public class MyGuiControlTable : MyGuiControlBase
    {
        public enum SortStateEnum
        {
            Unsorted,
            Ascending,
            Descending,
        }

        public struct EventArgs
        {
            public int RowIndex;
            public MyMouseButtonsEnum MouseButton;
            public MyStringHash Action;
        }

        public enum MyMouseButtonsEnum
        {
            Left,
            Right,
            Middle,
        }

        public class Cell
        {
            public MyGuiControlTable.Row Row;
            public StringBuilder Text;
            public object UserData;
            public MyTooltip ToolTip;
            public MyGuiHighlightTexture? Icon;
            public MyGuiDrawAlignEnum IconOriginAlign;
            public Color? TextColor;
            public MyGuiControlBase Control;
            public MyFontStyle FontStyleNormal;
            public MyFontStyle FontStyleHighlight;

            public Cell(string text = null, object userData = null, string toolTip = null, Color? textColor = null,
                MyGuiHighlightTexture? icon = null, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER)
                : this(new StringBuilder(text ?? string.Empty), userData, toolTip, textColor, icon, align)
            {
            }

            public Cell(StringBuilder text, object userData = null, string toolTip = null, Color? textColor = null,
                MyGuiHighlightTexture? icon = null, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER)
            {
                Text = text;
                UserData = userData;
                if (toolTip != null)
                    ToolTip = new MyTooltip(toolTip);
                TextColor = textColor;
                Icon = icon;
                IconOriginAlign = align;
            }

            public Cell(string text, MyTooltip toolTip, Color? textColor = null, MyGuiHighlightTexture? icon = null,
                MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER, object userData = null)
                : this(new StringBuilder(text ?? string.Empty), userData, null, textColor, icon, align)
            {
                ToolTip = toolTip;
            }
        }

        public class Row
        {
            internal readonly List<Cell> Cells = new List<Cell>();

            public Row(object userData = null) => UserData = userData;

            public object UserData;
            public MyTooltip ToolTip;
            public bool IsHighlightable { get; set; } = true;

            public void AddCell(Cell cell)
            {
                cell.Row = this;
                Cells.Add(cell);
            }

            public Cell GetCell(int index) => index >= 0 && index < Cells.Count ? Cells[index] : null;
        }

        private readonly List<Row> m_rows = new List<Row>();
        private int? m_selectedRowIndex;
        private readonly Dictionary<int, Comparison<Cell>> m_comparisons = new Dictionary<int, Comparison<Cell>>();
        private readonly Dictionary<int, string> m_columnNames = new Dictionary<int, string>();
        private float[] m_columnWidths;
        private int? m_sortColumn;
        private SortStateEnum m_sortState;

        public MyGuiControlTable()
            : base(null, null, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Controls = new MyGuiControls(this);
        }

        public int ColumnsCount { get; set; } = 1;
        public int VisibleRowsCount { get; set; } = 10;
        public bool HeaderVisible { get; set; } = true;
        public bool FitSizeToRows { get; set; }
        public bool IsHighlightable { get; set; } = true;
        public float RowHeight { get; set; } = 0.04f;
        public MyFontStyle FontStyleNormal { get; set; }
        public MyFontStyle FontStyleHighlight { get; set; }
        public int RowsCount => m_rows.Count;
        public IReadOnlyList<Row> Rows => m_rows;
        public MyGuiControlBase Control { get; set; }
        public MyGuiControls Controls { get; }

        public int? SelectedRowIndex
        {
            get => m_selectedRowIndex;
            set => m_selectedRowIndex = value.HasValue && value.Value >= 0 && value.Value < m_rows.Count ? value : null;
        }

        public Row SelectedRow
        {
            get => m_selectedRowIndex.HasValue ? m_rows[m_selectedRowIndex.Value] : null;
            set
            {
                int index = m_rows.IndexOf(value);
                SelectedRowIndex = index >= 0 ? index : (int?)null;
            }
        }

        public event Action<MyGuiControlTable, EventArgs> ItemSelected;
        public event Action<MyGuiControlTable, EventArgs> ItemDoubleClicked;
        public event Action<MyGuiControlTable, EventArgs> ItemConfirmed;
        public event Action<MyGuiControlTable, EventArgs> ItemRightClicked;
        public event Action<MyGuiControlTable, int> ColumnClicked;

        public void Add(Row row) => m_rows.Add(row);

        public void Insert(int index, Row row) => m_rows.Insert(index, row);

        public void Remove(Row row)
        {
            var selected = SelectedRow;
            m_rows.Remove(row);
            SelectedRow = selected;
        }

        public void Remove(Predicate<Row> match)
        {
            var row = m_rows.Find(match);
            if (row != null)
                Remove(row);
        }

        public Row Find(Predicate<Row> match) => m_rows.Find(match);

        public int FindIndex(Predicate<Row> match) => m_rows.FindIndex(match);

        public Row GetRow(int index) => index >= 0 && index < m_rows.Count ? m_rows[index] : null;

        public override void Clear()
        {
            m_rows.Clear();
            m_selectedRowIndex = null;
        }

        public void SelectRow(int index)
        {
            SelectedRowIndex = index;
            if (SelectedRowIndex.HasValue)
                ItemSelected?.Invoke(this, new EventArgs { RowIndex = index });
        }

        public void DoubleClickRow(int index) => ItemDoubleClicked?.Invoke(this, new EventArgs { RowIndex = index, Action = MyGuiConstants.ACTION_PRIMARY_CLICK });

        // A left click on a row (under the header, each row as high as RowHeight) selects it, and a second click soon after raises
        // its double click. A click on the header sorts by the column under it (its share of the width, the custom widths' or even):
        // the other way if it is the column sorted by, ascending otherwise.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
                return handled;
            var at = MyGuiManager.MouseCursorPosition - GetPositionAbsoluteTopLeft();
            int index = (int)(at.Y / RowHeight) - (HeaderVisible ? 1 : 0);
            if (index == -1 && HeaderVisible)
            {
                int column = 0;
                float x = at.X / Size.X;
                while (column < ColumnsCount - 1 && (x -= m_columnWidths?[column] ?? 1f / ColumnsCount) > 0)
                    column++;
                SortByColumn(column, column == m_sortColumn ? Switched() : SortStateEnum.Ascending);
                return this;
            }
            if (index < 0 || index >= m_rows.Count)
                return handled;
            SelectRow(index);
            if (m_doubleClicked)
                DoubleClickRow(index);
            return this;
        }

        public void SetColumnName(int colIdx, StringBuilder name) => m_columnNames[colIdx] = name?.ToString();

        public void SetColumnName(int colIdx, string name) => m_columnNames[colIdx] = name;

        public void SetColumnComparison(int colIdx, Comparison<Cell> comparison) => m_comparisons[colIdx] = comparison;

        /// <summary>
        /// An empty body in this stub, so the alignment is neither stored nor used. The engine's
        /// table keeps it for each column and aligns that column's cell text by it when drawing.
        /// </summary>
        public void SetColumnAlign(int colIdx, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER) { }

        public void SetCustomColumnWidths(params float[] p) => m_columnWidths = p;

        // The rows sorted by the column's comparison (a column without one isn't sortable) in the given direction (ascending when
        // none is given, or the table's direction so far when it is to be kept); the column and direction are kept for Sort.
        public void SortByColumn(int columnIdx, SortStateEnum? defaultSortingState = null, bool keepPreviousSortDirection = false)
        {
            if (!m_comparisons.TryGetValue(columnIdx, out var comparison))
                return;
            m_sortColumn = columnIdx;
            m_sortState = keepPreviousSortDirection && m_sortState != SortStateEnum.Unsorted ? m_sortState : defaultSortingState ?? SortStateEnum.Ascending;
            var selected = SelectedRow;
            var sorted = m_rows.OrderBy(r => r, Comparer<Row>.Create((a, b) => comparison(a.GetCell(columnIdx), b.GetCell(columnIdx)))).ToList();
            if (m_sortState == SortStateEnum.Descending)
                sorted.Reverse();
            m_rows.Clear();
            m_rows.AddRange(sorted);
            SelectedRow = selected;
        }

        // Sorted again by the column last chosen, the other way when switched.
        public void Sort(bool switchSort = true)
        {
            if (m_sortColumn.HasValue)
                SortByColumn(m_sortColumn.Value, switchSort ? Switched() : m_sortState);
        }

        private SortStateEnum Switched() => m_sortState == SortStateEnum.Ascending ? SortStateEnum.Descending : SortStateEnum.Ascending;

        /// <summary>
        /// An empty body in this stub, so nothing moves. The engine's table scrolls its rows so
        /// that the first one is shown.
        /// </summary>
        public void ScrollToTop() { }

        /// <summary>
        /// An empty body in this stub. The engine's table moves its scrollbar until the selected
        /// row is among the visible ones.
        /// </summary>
        public void ScrollToSelection() { }

        public void MoveSelectedRowUp() => MoveSelectedRow(-1);

        public void MoveSelectedRowDown() => MoveSelectedRow(1);

        public void MoveSelectedRowTop() => MoveSelectedRow(-m_rows.Count);

        public void MoveSelectedRowBottom() => MoveSelectedRow(m_rows.Count);

        private void MoveSelectedRow(int delta)
        {
            var row = SelectedRow;
            if (row == null)
                return;
            int index = MathHelper.Clamp(m_selectedRowIndex.Value + delta, 0, m_rows.Count - 1);
            m_rows.Remove(row);
            m_rows.Insert(index, row);
            m_selectedRowIndex = index;
        }

        /// <summary>
        /// An empty body in this stub, so the textures and color are ignored. The engine's table
        /// draws its scrollbar with them.
        /// </summary>
        public void ApplyScrollbarStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }
    }

    public class MyGuiControlListbox : MyGuiControlBase
    {
        public class Item
        {
            public StringBuilder Text;
            public MyTooltip ToolTip;
            public string Icon;
            public object UserData;
            public bool Visible = true;

            public Item(StringBuilder text = null, string toolTip = null, string icon = null, object userData = null, MyStringHash? fontOverride = null)
            {
                Text = text ?? new StringBuilder();
                if (toolTip != null)
                    ToolTip = new MyTooltip(toolTip);
                Icon = icon;
                UserData = userData;
            }
        }

        public readonly List<Item> Items = new List<Item>();
        public readonly List<Item> SelectedItems = new List<Item>();

        private int m_visibleRowsCount = 10;

        // As wide as its style's item and as high as its visible rows.
        public MyGuiControlListbox(Vector2? position = null)
            : base(position, null, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Size = ItemSize * new Vector2(1, m_visibleRowsCount);
        }

        private Vector2 ItemSize => (Style as MyListboxStyle)?.ItemSize ?? new MyListboxStyle().ItemSize;

        public override void ApplyStyle(StyleDefinition style)
        {
            base.ApplyStyle(style);
            Size = ItemSize * new Vector2(1, m_visibleRowsCount);
        }

        // A left click on a shown item's row selects that item alone, and a second click soon after raises the double click.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
                return handled;
            int row = (int)((MyGuiManager.MouseCursorPosition.Y - GetPositionAbsoluteTopLeft().Y) / (Size.Y / m_visibleRowsCount));
            var item = Items.FindAll(i => i.Visible).ElementAtOrDefault(row);
            if (item == null)
                return handled;
            SelectSingleItem(item);
            ItemClicked?.Invoke(this);
            if (m_doubleClicked)
                ItemDoubleClicked?.Invoke(this);
            return this;
        }

        public bool MultiSelect { get; set; }
        public bool AdditiveSelect { get; set; }

        public void ChangeSelection(List<bool> selection)
        {
            SelectedItems.Clear();
            for (int i = 0; i < selection.Count && i < Items.Count; i++)
                if (selection[i])
                    SelectedItems.Add(Items[i]);
            ItemsSelected?.Invoke(this);
        }
        public int VisibleRowsCount
        {
            get => m_visibleRowsCount;
            set
            {
                m_visibleRowsCount = Math.Max(1, value);
                Size = new Vector2(Size.X, ItemSize.Y * m_visibleRowsCount);
            }
        }

        public event Action<MyGuiControlListbox> ItemClicked;
        public event Action<MyGuiControlListbox> ItemDoubleClicked;
        public event Action<MyGuiControlListbox> ItemsSelected;

        public void Add(Item item, int? position = null)
        {
            if (position.HasValue)
                Items.Insert(position.Value, item);
            else
                Items.Add(item);
        }

        public void Remove(Predicate<Item> match)
        {
            Items.RemoveAll(match);
            SelectedItems.RemoveAll(match);
        }

        public void ClearItems()
        {
            Items.Clear();
            SelectedItems.Clear();
        }

        public void SelectSingleItem(Item item)
        {
            SelectedItems.Clear();
            if (item != null)
                SelectedItems.Add(item);
            ItemsSelected?.Invoke(this);
        }
    }

    public class MyGuiControlGrid : MyGuiControlBase
    {
        public MyGuiControlGrid()
            : base(null, null, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
        }
    }

    public class MyGuiControlPanel : MyGuiControlBase
    {
        public MyGuiControlPanel(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, string texture = null,
            string toolTip = null, MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, size, backgroundColor, toolTip, texture == null ? null : new MyGuiCompositeTexture(texture), false, false, false, MyGuiControlHighlightType.NEVER, originAlign)
        {
        }
    }

    public class MyGuiControlProgressBar : MyGuiControlBase
    {
        public MyGuiControlProgressBar(Vector2? position = null, Vector2? size = null, Color? colorMask = null,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiCompositeTexture backgroundTexture = null)
            : base(position, size, colorMask?.ToVector4(), null, backgroundTexture, false, false, false, MyGuiControlHighlightType.NEVER, originAlign)
        {
        }

        public float Value { get; set; }

        public void SetValue(float value) => Value = MathHelper.Clamp(value, 0f, 1f);

        public void SetValue(float value, bool highlighted) => SetValue(value);
    }

    public class MyGuiControlRotatingWheel : MyGuiControlBase
    {
        public MyGuiControlRotatingWheel(Vector2? position = null, Vector4? colorMask = null, float scale = 0.36f,
            MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, string texture = null, bool drawAlphaMask = true,
            bool multipleSpinningWheels = true, Vector2? textureResolution = null, float backgroundRotationSpeed = 0f)
            : base(position, null, colorMask, null, null, false, false, false, MyGuiControlHighlightType.NEVER, align)
        {
            Texture = texture;
        }

        public string Texture { get; set; }
    }

    public class MyGuiControlCountdownWheel : MyGuiControlBase
    {
        public MyGuiControlCountdownWheel(Vector2? position, string texture, Vector2? size, float countdownTime, float startAngle = 0f, float scale = 1f)
            : base(position, size, null, null, null, false, false, false, MyGuiControlHighlightType.NEVER, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Texture = texture;
            CountdownTime = countdownTime;
        }

        public string Texture { get; }
        public float CountdownTime { get; }
    }

    public class MyGuiControlScrollablePanel : MyGuiControlBase, IMyGuiControlsParent
    {
        public MyGuiControlScrollablePanel(MyGuiControlBase scrolledControl)
            : base(null, null, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Controls = new MyGuiControls(this);
            ScrolledControl = scrolledControl;
        }

        private MyGuiControlBase m_scrolledControl;

        public MyGuiControls Controls { get; }

        public MyGuiControlBase ScrolledControl
        {
            get => m_scrolledControl;
            set
            {
                if (m_scrolledControl != null)
                    Controls.Remove(m_scrolledControl);
                m_scrolledControl = value;
                if (value != null)
                    Controls.Add(value);
            }
        }

        public override MyGuiControlBase HandleInput()
        {
            foreach (var control in Controls.GetVisibleControls())
                if (control.HandleInput() is MyGuiControlBase handled)
                    return handled;
            return base.HandleInput();
        }

        public bool ScrollbarVEnabled { get; set; }
        public bool ScrollbarHEnabled { get; set; }
        public bool ScrollbarVWheel { get; set; }
        public bool ScrollbarHWheel { get; set; }
        public float ScrollbarVPosition { get; set; }
        public float ScrollbarHPosition { get; set; }
        public float ScrollbarVSizeX => 0.02f;
        public Color? ScrollbarColor { get; set; }
        public Vector2 ScrollBarOffset { get; set; }
        public Vector2 ScrolledAreaSize => Size;

        public void RefreshInternals() { }

        /// <summary>
        /// An empty body in this stub, so ScrollbarVPosition stays as it was. The engine's panel
        /// scrolls its content to the end.
        /// </summary>
        public void ScrollToBottom() { }

        /// <summary>
        /// An empty body in this stub. The engine's panel scrolls its content back to the start.
        /// </summary>
        public void ScrollToTop() { }

        public void ApplyScrollbarVStyle(MyStringId thumb, MyStringId thumbHighlight, MyStringId background) { }

        public void ApplyScrollbarVStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background) { }

        public void ApplyScrollbarHStyle(MyStringId thumb, MyStringId thumbHighlight, MyStringId background) { }

        public void ApplyScrollbarStyleVertical(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }
    }

    public class MyGuiControlMultilineText : MyGuiControlBase
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public MyGuiControlMultilineText(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, MyStringHash? font = null,
            StringBuilder contents = null, float textScale = 1f, MyGuiDrawAlignEnum textAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
            string toolTip = null, bool selectable = false, MyGuiDrawAlignEnum textBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP)
            : base(position, size, backgroundColor, toolTip, null, true, selectable, false, MyGuiControlHighlightType.NEVER, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Font = font ?? MyGuiConstants.DEFAULT_FONT;
            TextScale = textScale;
            TextAlign = textAlign;
            TextBoxAlign = textBoxAlign;
            Selectable = selectable;
            if (contents != null)
                m_text.Append(contents);
        }

        /// <summary>
        /// In this stub, drawBackground, visibleLinesCount, showTextShadow, backgroundTexture and
        /// scrollbarMargin are dropped, and canEdit is passed on as selectable. The engine's
        /// control uses these for drawing, for instance drawing a background only when asked.
        /// </summary>
        public MyGuiControlMultilineText(Vector2? position, Vector2? size, Vector4? backgroundColor, MyStringHash? font, StringBuilder contents,
            float textScale, MyGuiDrawAlignEnum textAlign, string toolTip, bool drawBackground, MyGuiDrawAlignEnum textBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
            int? visibleLinesCount = null, bool canEdit = false, bool showTextShadow = false, string backgroundTexture = null, MyGuiBorderThickness? scrollbarMargin = null)
            : this(position, size, backgroundColor, font, contents, textScale, textAlign, toolTip, canEdit, textBoxAlign)
        {
        }

        public MyStringHash Font { get; set; }
        public float TextScale { get; set; }
        public MyGuiDrawAlignEnum TextAlign { get; set; }
        public MyGuiDrawAlignEnum TextBoxAlign { get; set; }
        public Vector4 TextColor { get; set; } = Vector4.One;
        public bool Selectable { get; set; }
        public Vector2 ScrollbarPositionOffset { get; set; }
        public Vector2 ScrollbarSizeChange { get; set; }

        public virtual StringBuilder Text
        {
            get => m_text;
            set
            {
                m_text.Clear();
                if (value != null)
                    m_text.Append(value);
            }
        }

        public event Action<MyGuiControlBase, string> OnLinkClicked;

        public MyGuiControlMultilineText AppendText(string text)
        {
            m_text.Append(text);
            return this;
        }

        /// <summary>
        /// The style is ignored in this stub, so only the plain text is appended. The engine's
        /// control formats the appended text with that style.
        /// </summary>
        public MyGuiControlMultilineText AppendText(string text, MyStringId style)
        {
            m_text.Append(text);
            return this;
        }

        /// <summary>
        /// The font, scale and color are ignored in this stub, so only the characters are kept. The
        /// engine's control appends the text in the given font, scale and color.
        /// </summary>
        public MyGuiControlMultilineText AppendText(StringBuilder text, MyStringHash font = default, float scale = 1f, Vector4 color = default)
        {
            m_text.Append(text);
            return this;
        }

        public MyGuiControlMultilineText AppendLine()
        {
            m_text.AppendLine();
            return this;
        }

        public override void Clear() => m_text.Clear();

        /// <summary>
        /// An empty body in this stub, so Font and TextColor are left unchanged. The engine's
        /// control takes its font from the style.
        /// </summary>
        public void ApplyFontStyle(MyFontStyle style) { }

        public void ApplyFontStyle(MyStringId style) { }

        public void ApplyScrollbarStyle(MyStringId thumb, MyStringId thumbHighlight, MyStringId background, Color? color = null) { }

        public void ApplyScrollbarStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }

        /// <summary>
        /// An empty body in this stub. The engine's control scrolls its text to the first line.
        /// </summary>
        public void ScrollToTop() { }

        /// <summary>
        /// An empty body in this stub. The engine's control scrolls its text to the last line.
        /// </summary>
        public void ScrollToBottom() { }
    }

    public class MyGuiControlMultilineEditableText : MyGuiControlMultilineText
    {
        public MyGuiControlMultilineEditableText(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, MyStringHash? font = null,
            string toolTip = null)
            : base(position, size, backgroundColor, font, null, 1f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, toolTip, true, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP)
        {
            MyGuiControlTextbox.TakeKeysWhileFocused(this, m_inputContext);
        }

        private readonly VRage.Game.Input.MyInputContext m_inputContext = new VRage.Game.Input.MyInputContext("Textbox");

        // Raised by typed text, not by Text set from code.
        public event Action<MyGuiControlMultilineEditableText, StringBuilder> TextChanged;

        // Focused (its context pushed over its screen's), it takes a new press of Enter (a new line), Backspace (deletes the last
        // character) and the characters typed, as an edit of its text.
        public override MyGuiControlBase HandleInput()
        {
            base.HandleInput();
            if (!HasFocus)
                return null;
            m_inputContext.Push();
            var input = VRage.Input.MyInput.Static;
            var text = Text.ToString();
            var edited = text;
            if (input.IsNewKeyPressed(VRage.Input.Devices.Keyboard.MyKeys.Enter))
            {
                input.TakeKey(VRage.Input.Devices.Keyboard.MyKeys.Enter);
                edited += '\n';
            }
            edited = MyGuiControlTextbox.Typed(edited, _ => true);
            if (edited == text)
                return null;
            Text.Clear().Append(edited);
            TextChanged?.Invoke(this, Text);
            return this;
        }

        public void RefreshText(bool useEnum = false) { }
    }

    public class MyGuiControlParentWithTitle : MyGuiControlParent
    {
        public MyGuiControlParentWithTitle(Vector2? position = null, Vector2? size = null, string title = null, Vector4? backgroundColor = null,
            string toolTip = null, string titleToolTip = null)
            : base(position, size, backgroundColor, toolTip)
        {
            Title = title;
        }

        public string Title { get; set; }
        public MyGuiCompositeTexture TitleBackgroundTexture { get; set; }
        public MyGuiControlLabel.MyTextVerticalAlignment TitleAlignment { get; set; }
        public float TitleHeight { get; set; } = 0.04f;
        public void ApplyLabelStyle(StyleDefinition style) { }

        public void ApplyLabelStyle(MyStringId style) { }
    }

    public enum MyDropHandleType
    {
        MouseRelease,
        MouseClick,
        HandleDrag,
    }

    public class MyDragAndDropInfo
    {
        public Sandbox.Gui.Controls.MyGrid Grid;
        public int? ItemIndex;
    }

    public class MyDragAndDropEventArgs
    {
        public MyDragAndDropInfo DragFrom;
        public MyDragAndDropInfo DropTo;
        public Sandbox.Gui.Controls.MyGrid.Item Item;
        public int ItemIndex;
        public MyStringHash DragAction;
        public MyStringHash Action;
    }

    public class MyGuiControlGridDragAndDrop : MyGuiControlBase
    {
        public MyGuiControlGridDragAndDrop(Vector4 backgroundColor, Vector2 textOffset, bool gameIcons)
            : base(null, null, backgroundColor, null, null, false, false, false, MyGuiControlHighlightType.NEVER, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
        }

        public bool DrawBackgroundTexture { get; set; }
        public MyFontStyle FontStyle { get; set; }
        public string Text { get; set; }
        public bool IsActive { get; private set; }

        public event Action<object, MyDragAndDropEventArgs> ItemDropped;

        public void StartDragging(MyDropHandleType dropHandleType, MyStringHash action, Sandbox.Gui.Controls.MyGrid.Item item, MyDragAndDropInfo draggingFrom)
        {
            IsActive = true;
            m_dragFrom = draggingFrom;
            m_dragAction = action;
            m_item = item;
        }

        private MyStringHash m_dragAction;

        private MyDragAndDropInfo m_dragFrom;

        private Sandbox.Gui.Controls.MyGrid.Item m_item;

        // Dragging, the button it was dragged with let go drops the item on the slot under the cursor of the visible grid there on
        // its screen (on no slot of a grid that is, or is in, a disabled control), or on no grid where none is.
        public override MyGuiControlBase HandleInput()
        {
            var button = m_dragAction == MyGuiConstants.ACTION_SECONDARY_CLICK ? VRage.Input.Devices.Mouse.MyMouseButtons.Right : VRage.Input.Devices.Mouse.MyMouseButtons.Left;
            if (!IsActive || VRage.Input.MyInput.Static.IsMouseDown(button))
                return null;
            var cursor = MyGuiManager.MouseCursorPosition;
            var grid = GridAt(GetTopMostOwnerScreen()?.Controls ?? Enumerable.Empty<MyGuiControlBase>(), cursor);
            IsActive = false;
            ItemDropped?.Invoke(this, new MyDragAndDropEventArgs { DragFrom = m_dragFrom, DropTo = new MyDragAndDropInfo { Grid = grid, ItemIndex = Takes(grid) ? grid?.SlotAt(cursor) : null }, Item = m_item, DragAction = m_dragAction });
            return this;
        }

        private static bool Takes(MyGuiControlBase control) => control == null || control.Enabled && Takes(control.Parent);

        // The grid under the cursor among the visible controls and their children, the last drawn (on top) first.
        private static Sandbox.Gui.Controls.MyGrid GridAt(IEnumerable<MyGuiControlBase> controls, Vector2 cursor)
        {
            foreach (var control in controls.Where(c => c.Visible).Reverse())
                if ((control is Sandbox.Gui.Controls.MyGrid grid && grid.SlotAt(cursor) >= 0 ? grid : GridAt(control.Children, cursor)) is { } found)
                    return found;
            return null;
        }
    }
}
