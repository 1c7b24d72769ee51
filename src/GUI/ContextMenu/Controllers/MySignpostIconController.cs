/*
 * Shows signpost icons as a paged grid in a context menu and keeps the grid's page and highlighted
 * cell matched to the data source's selection. CreateControl subscribes to SelectionChanged when
 * the data source is a MySignpostIconDataSource. AfterRemovedFromMenu unsubscribes the same
 * handler, so a removed menu stops reacting to selection changes. Every icon is built enabled,
 * with its display name as the tooltip.
 */
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.ObjectBuilders.GUI.Controllers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;

namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_SignpostIconController), true)]
    public class MySignpostIconController : MyGridController<MySignpostIconDataSource.SignpostIconData>
    {
        private MySignpostIconDataSource m_icons;

        public override MyGuiControlParent CreateControl()
        {
            var parent = base.CreateControl();

            // Cells past the last icon cannot be selected.
            m_grid.EnableSelectEmptyCell = false;
            m_icons = DataSource as MySignpostIconDataSource;

            if (m_icons != null)
            {
                m_icons.SelectionChanged += IconOnSelectionChanged;
            }

            return parent;
        }

        public override void AfterRemovedFromMenu(MyContextMenu menu)
        {
            base.AfterRemovedFromMenu(menu);

            if (m_icons != null)
            {
                m_icons.SelectionChanged -= IconOnSelectionChanged;
            }
        }

        private void IconOnSelectionChanged()
        {

            if (DataSource.SelectedIndex.HasValue)
            {
                // Index 25 with 12 cells per page loads page 2 and highlights cell 1; a cleared
                // selection falls back to page 0 with nothing highlighted.
                LoadPage(DataSource.SelectedIndex.Value / m_grid.MaxItemCount);
                m_grid.SelectedIndex = DataSource.SelectedIndex.Value % m_grid.MaxItemCount;
            }
            else
            {
                LoadPage(0);
                m_grid.SelectedIndex = null;
            }
        }

        protected override MyGrid.Item CreateGridItem(int index)
        {
            if (DataSource == null)
                return base.CreateGridItem(index);
            var data = DataSource.GetData(index);
            return new MyGrid.Item
            {
                Icons = data.Icons,
                Tooltip = new MyTooltip(data.DisplayName),
                Enabled = true,
            };
        }
    }
}
