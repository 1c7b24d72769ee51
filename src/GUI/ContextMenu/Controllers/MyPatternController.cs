/*
 * Shows banner layer patterns in a paged grid, with an icon and a description tooltip for each
 * pattern. It keeps the grid's page and highlighted cell in step with the data source's selected
 * index. Each icon path comes from the pattern's mod folder when that file exists, and otherwise
 * from the game's content folder.
 */
using System.IO;
using Medieval.Definitions;
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI.Controllers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_PatternController))]
    public class MyPatternController : MyGridController<MyBannerPatternsDefinition.LayerPatternDefinition>
    {
        /// <summary>
        /// This is null when the data source is not a MyPatternDataSource, and in that case
        /// selection changes are not followed.
        /// </summary>
        private MyPatternDataSource m_patterns;
        
        public override MyGuiControlParent CreateControl()
        {
            var controlParent = base.CreateControl();

            m_patterns = this.DataSource as MyPatternDataSource;
            if (m_patterns != null)
            {
                m_patterns.SelectionChanged += PatternOnSelectionChanged;
            }

            return controlParent;
        }
        
        private void PatternOnSelectionChanged()
        {
            // The page is the index divided by the cells per page, and the cell is the remainder.
            // For example, index 27 with 12 cells per page gives page 2, cell 3. A null index
            // shows the first page with nothing selected.
            var index = DataSource.SelectedIndex;
            if (index != null)
            {
                LoadPage((int)index / m_grid.MaxItemCount, false);
                m_grid.SelectedIndex = index % m_grid.MaxItemCount;
            }
            else
            {
                LoadPage(0, false);
                m_grid.SelectedIndex = null;
            }
        }
        
        protected override MyGrid.Item CreateGridItem(int index)
        {
            if (this.DataSource == null)
                return base.CreateGridItem(index);

            var item = this.DataSource.GetData(index);

            string file = null;
            var modId = item.ModId;
            // A pattern from a mod is looked up under its mod's folder first. A missing file falls
            // back to the content path.
            if (modId != MyStringId.NullOrEmpty)
            {
                file = Path.Combine(MyFileSystem.ModsPath, modId.String, item.Path.String);
                if (!MyFileSystem.FileExists(file))
                    file = null;
            }

            if (file == null)
            {
                file = Path.Combine(MyFileSystem.ContentPath, item.Path.String);
            }
            
            return new MyGrid.Item {Icons = new[] { file }, Tooltip = new MyTooltip(MyTexts.GetString(item.Description))};
        }
    }
}
