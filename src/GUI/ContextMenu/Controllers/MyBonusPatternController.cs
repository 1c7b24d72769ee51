/*
 * Shows bonus pattern definitions as a paged grid of icons in a context menu and keeps the visible
 * page in step with the data source's selection. CreateControl builds the grid through the base
 * class and subscribes to SelectionChanged when the data source is a MyBonusPatternDataSource.
 * Each selection change moves the grid to the page holding the selected entry. CreateGridItem
 * turns each definition into an icon with a localized tooltip, greyed out unless it is unlocked
 * for the local identity.
 */
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI.Controllers;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using static Medieval.GameSystems.MyBannerComponent;
using VRage;

namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_BonusPatternController), true)]
    public class MyBonusPatternController : MyGridController<BonusPatternDefinition>
    {
        private MyBonusPatternDataSource m_patterns;

        public override MyGuiControlParent CreateControl()
        {
            var parent = base.CreateControl();

            m_grid.EnableSelectEmptyCell = false;
            m_patterns = DataSource as MyBonusPatternDataSource;

            if (m_patterns != null)
            {
                m_patterns.SelectionChanged += PatternOnSelectionChanged;
            }

            return parent;
        }

        private void PatternOnSelectionChanged()
        {
            if (DataSource.SelectedIndex.HasValue)
            {
                // Splits the flat index into a page and a cell: with 10 cells per page, index 13
                // loads page 1 and selects cell 3.
                LoadPage(DataSource.SelectedIndex.Value / m_grid.MaxItemCount);
                m_grid.SelectedIndex = DataSource.SelectedIndex.Value % m_grid.MaxItemCount;
            }
            else
            {
                // With no selection the grid returns to the first page with no cell highlighted.
                LoadPage(0);
                m_grid.SelectedIndex = null;
            }
        }

        protected override MyGrid.Item CreateGridItem(int index)
        {
            if (DataSource == null)
                return base.CreateGridItem(index);
            var data = DataSource.GetData(index);
            var item = new MyGrid.Item();
            
            item.Icons = new []{data.Icon};
            item.Tooltip = new MyTooltip(MyTexts.GetString(data.Description));
            item.Enabled = data.IsUnlocked(MySession.Static.LocalIdentityId);

            return item;
        }
    }
}
