/*
 * Fills a single table from rows that subclasses produce. RefreshContents clears the table, asks
 * GetRowAtIndex for each index below GetNumberOfRows and skips null rows, then sorts and scrolls
 * to the top. Opening the page recomputes how many rows fit before refreshing. Resizing lays the
 * table out beneath the title when one was added.
 */
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Common
{
    public abstract class MyBookTablePage : MyBookPage
    {
        protected MyGuiControlTable Table { get; private set; }

        public MyBookTablePage(int columnCount = 1, bool addTitleLabel = true) :
            base(addTitleLabel)
        {
            Table = new MyGuiControlTable()
            {
                Position = Vector2.Zero,
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
                VisibleRowsCount = 19,
                ColumnsCount = columnCount
            };

            // The lambdas forward to virtual handlers, so subclass overrides receive the table's
            // selection and double-click events.
            Table.ItemSelected += (sender, eventArgs) => OnTableItemSelected(sender, eventArgs);
            Table.ItemDoubleClicked += (sender, eventArgs) => OnTableItemDoubleClicked(sender, eventArgs);
            Controls.Add(Table);
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();
            // The number of rows that fit is truncated to a whole number, and a visible header
            // takes one row of height. For example, a height of 0.5 with RowHeight 0.04 and no
            // header gives 12.5, stored as 12; this replaces the constructor's 19.
            if (Table.HeaderVisible)
                Table.VisibleRowsCount = (int)((GetTableHeight() - Table.RowHeight) / Table.RowHeight);
            else
                Table.VisibleRowsCount = (int)(GetTableHeight() / Table.RowHeight);

            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            RefreshContents();
        }

        private float GetTableHeight()
        {
            // Tests membership in Controls rather than the label's Visible flag, so a page built
            // with a title label reserves its space even while the title text is empty.
            if(IsTitleVisible)
                return Size.Y - m_titleLabel.Size.Y - 0.02f;
            return Size.Y;
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            Table.Size = new Vector2(Size.X, GetTableHeight());
            if (Controls.Contains(m_titleLabel))
                Table.Position = new Vector2(0, -Size.Y / 2 + m_titleLabel.Size.Y + 0.02f);
            else
                Table.Position = new Vector2(0, -Size.Y / 2);
        }

        protected virtual void RefreshContents()
        {
            Table.Clear();
            int rowCount = GetNumberOfRows();
            for (int i = 0; i < rowCount; i++)
            {
                var row = GetRowAtIndex(i);
                if (row != null)
                    Table.Add(row);
            }
            Table.Sort(false);
            Table.ScrollToTop();
        }

        protected abstract int GetNumberOfRows();

        protected abstract MyGuiControlTable.Row GetRowAtIndex(int index);

        protected virtual void OnTableItemDoubleClicked(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
        {

        }

        protected virtual void OnTableItemSelected(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
        {

        }
    }
}
