/*
 * Shows a search detail page for an item tag, listing under an equivalents header a grid of the
 * items the tag covers. The header, the background panel and the grid are built once, hidden, and
 * reused for every tag. SetDisplayedDefinition refills and shows them for a tag definition, and
 * hides them for anything else before passing on to the base page. RefreshInternals measures the
 * description, header and grid panel, then stacks them top-down. Double-clicking an item opens
 * that item's page on the parent index page.
 */
using System;
using Medieval.Definitions.Block;
using Sandbox;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using Sandbox.Graphics.GUI;
using Medieval.GUI;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;
using VRage.Utils;

namespace Medieval.GUI.Ingame.Search
{
    public class MyItemTagDetailPage : MySearchDetailPage
    {
        protected MyItemTagDefinition m_displayedDefinition;
        private MyGuiControlLabel m_requirementsHeader;
        private MyGuiControlParent m_requirementsParent;
        private MyGrid m_requirementsGrid;

        public MyItemTagDefinition Definition => m_displayedDefinition;

        public MyItemTagDetailPage(MySearchIndexPage parent)
            : base(parent)
        {
            m_requirementsHeader = new MyGuiControlLabel();
            m_requirementsHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_requirementsHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
            m_requirementsHeader.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
            m_requirementsHeader.Text = MyTexts.GetString(MyMedievalTexts.ItemTagTooltip_Equivalents);
            m_requirementsHeader.Visible = false;
            m_list.Controls.Add(m_requirementsHeader);

            m_requirementsParent = new MyGuiControlParent();
            m_requirementsParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_requirementsParent.Visible = false;
            m_requirementsParent.BackgroundTexture = m_background;
            m_list.Controls.Add(m_requirementsParent);

            m_requirementsGrid = new MyGrid();
            m_requirementsGrid.ApplyStyle(MyStringId.GetOrCompute("ResearchGrid"));
            m_requirementsGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
            m_requirementsGrid.ColumnsCount = 6;
            m_requirementsGrid.RowsCount = 1;
            m_requirementsGrid.SizeToFit();
            m_requirementsGrid.Renderer = new MyGridItemRendererBase();
            m_requirementsGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.NONE;
            // Subscribed once for the page's lifetime, since the same grid is refilled for every
            // tag.
            m_requirementsGrid.ItemDoubleClicked += OnRequirementsDoubleClicked;
            m_requirementsParent.Controls.Add(m_requirementsGrid);
        }

        /// <summary>
        /// Measures first and positions second, because positions start from the list's top-left
        /// corner, which depends on its final size. Example: with the description visible and a
        /// grid 0.1 high, height = 0.03 + 0.2 + 0.01 + 0.03 + (0.1 + 0.02) + 0.01 + 0.01 = 0.41.
        /// </summary>
        protected override void RefreshInternals()
        {
			var listContentWidth = Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
            float listContentHeight = 0f;

            if (m_descriptionHeader.Visible)
            {
                m_descriptionHeader.Size = new Vector2(listContentWidth, 0.03f);
                listContentHeight += m_descriptionHeader.Size.Y;

                m_descriptionMessage.Size = new Vector2(listContentWidth, 0.2f);
                listContentHeight += m_descriptionMessage.Size.Y + 0.01f;
            }

            m_requirementsHeader.Size = new Vector2(listContentWidth, 0.03f);
            // Pads the grid panel 0.02 above the grid's height, which the last refill set through
            // SizeToFit.
            m_requirementsParent.Size = new Vector2(listContentWidth, m_requirementsGrid.Size.Y + 0.02f);

            listContentHeight += m_requirementsHeader.Size.Y + m_requirementsParent.Size.Y + 0.01f;

            listContentHeight += 0.010f;
            m_list.Size = new Vector2(listContentWidth, listContentHeight);

            MyGuiControlBase lastControl = null;
            if (m_descriptionHeader.Visible)
            {
                m_descriptionHeader.Position = new Vector2(-m_list.Size.X / 2f, -m_list.Size.Y / 2f);
                lastControl = m_descriptionHeader;

                m_descriptionMessage.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y);
                lastControl = m_descriptionMessage;
            }

            // The header sits 0.01 below the description, or at the list's top-left corner when
            // the description is hidden.
            if (lastControl != null)
                m_requirementsHeader.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y + 0.01f);
            else
                m_requirementsHeader.Position = new Vector2(-m_list.Size.X / 2f, -m_list.Size.Y / 2f);
            lastControl = m_requirementsHeader;

            m_requirementsParent.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y);
            lastControl = m_requirementsParent;

            m_interactButton.Position = new Vector2(0, Size.Y / 2f);
            m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);

            m_listPanel.RefreshInternals();
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();
        }

        /// <summary>
        /// Any non-tag definition hides the equivalents controls and goes to the base page without
        /// a refresh. A tag refills the grid with one item per covered item, with no count text,
        /// then shows the controls and lays them out.
        /// </summary>
        public override void SetDisplayedDefinition(MyVisualDefinitionBase definition)
        {
            m_displayedDefinition = definition as MyItemTagDefinition;
            if(m_displayedDefinition == null)
            {
                m_requirementsHeader.Visible = false;
                m_requirementsParent.Visible = false;
                base.SetDisplayedDefinition(definition);
                return;
            }

            // The grid is reused, so it must be emptied or the previous tag's items would remain.
            m_requirementsGrid.Clear();
            if (m_displayedDefinition.Items != null && m_displayedDefinition.Items.Count > 0)
            {
                foreach (var reqInfo in m_displayedDefinition.Items)
                {
                    MyGrid.Item item = new MyGrid.Item
                    {
                        Icons = reqInfo.Icons,
                        UserData = reqInfo,
                        Tooltip = CreateTooltip(reqInfo, m_parent.Settings.ShowAdvancedTooltips, true)
                    };
                    m_requirementsGrid.Add(item);
                }
            }
            // Runs even with no items, so the grid shrinks to match an empty tag before
            // RefreshInternals reads its height.
            m_requirementsGrid.RecalculateRowsCount();
            m_requirementsGrid.SizeToFit();

            m_requirementsHeader.Visible = true;
            m_requirementsParent.Visible = true;
            base.SetDisplayedDefinition(definition);
            RefreshInternals();
        }

        /// <summary>
        /// Returns null for a negative index or an empty slot; otherwise returns the definition
        /// stored as the item's UserData.
        /// </summary>
        private MyVisualDefinitionBase GetSelectedDefinition(MyGrid controlGrid, MyGrid.EventArgs args)
        {
            if (args.ItemIndex < 0 || controlGrid.GetItemAt(args.ItemIndex) == null)
                return null;

            return controlGrid.GetItemAt(args.ItemIndex).UserData as MyVisualDefinitionBase;
        }

        /// <summary>
        /// Opens the double-clicked item's own detail page; clicks that resolve to nothing are
        /// ignored.
        /// </summary>
        private void OnRequirementsDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            if (m_parent == null)
                return;

            MyVisualDefinitionBase definition = GetSelectedDefinition(grid, args);
            if (definition != null)
                m_parent.OpenPage(definition, false, false);
        }
    }
}
