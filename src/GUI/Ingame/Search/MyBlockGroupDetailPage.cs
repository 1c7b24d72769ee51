/*
 * Shows a search detail page for a buildable block, or for a group of block variants with one
 * panel per variant holding its icon, name and a grid of summed component requirements.
 * SetDisplayedDefinition picks the case. A single buildable block clears any variant panels and
 * goes to the base page. A variants group builds one MySingleBlockInfoControl per buildable entry
 * and hooks its grid's double-click. RefreshInternals then measures and stacks the description and
 * the panels top-down, hiding or tinting panels for blocks research does not allow.
 * Double-clicking a requirement opens that item's page on the parent index page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Sandbox;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using Sandbox.Graphics.GUI;
using Sandbox.Gui;
using VRage;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
    public static class MyDefinitionExtensions
    {
        /// <summary>
        /// Merges a block's component list into one count per resolved item or tag definition, e.g.
        /// entries A×2, B×1, A×3 give {A:5, B:1}. Returns null for a null block or an empty
        /// component list. Entries whose id resolves to null are skipped, so the result can be
        /// empty but not null.
        /// </summary>
        public static Dictionary<MyVisualDefinitionBase, int> GetUnifiedComponentCounts(this MyBuildableBlockDefinition block)
        {
            if (block == null || block.Components == null || block.Components.Length == 0)
                return null;

            var result = new Dictionary<MyVisualDefinitionBase, int>();
            foreach(var component in block.Components)
            {
                // The id may name an item or a tag; keying on the resolved definition merges
                // repeated entries that resolve to the same one.
                var definition = MyInventoryItemDefinition.GetItemOrTagDefinition(component.Id);
                if (definition != null)
                {
                    int totalCount = 0;
                    // TryGetValue leaves totalCount at 0 for a definition seen for the first time, so the
                    // add below works for new and repeated keys alike.
                    result.TryGetValue(definition, out totalCount);
                    totalCount += component.Count;
                    result[definition] = totalCount;
                }
            }
            return result;
        }
    }

    public class MyBlockGroupDetailPage : MySearchDetailPage
    {
        /// <summary>
        /// Variant panels currently in m_list; ClearBlockInfos must unhook and remove them before a
        /// rebuild, otherwise old panels stay listed and subscribed.
        /// </summary>
        private List<MySingleBlockInfoControl> m_blockInfos = new List<MySingleBlockInfoControl>();
        /// <summary>
        /// In the variants case this holds the first buildable variant, not the group definition.
        /// </summary>
        protected MyBuildableBlockDefinition m_displayedDefinition;

        public MyBuildableBlockDefinition Definition => m_displayedDefinition;

        public MyBlockGroupDetailPage(MySearchIndexPage parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Works in two passes because positions are measured from the list's top-left corner,
        /// which depends on the final list size. The first pass sums heights and the second stacks
        /// controls. Example: with the description visible and two shown panels of PreferredHeight
        /// 0.15, height = 0.03 + 0.2 + 0.02 + 2 × (0.15 + 0.02) + 0.01 = 0.60.
        /// </summary>
        protected override void RefreshInternals()
        {
            // Leaves room for the vertical scrollbar plus a 0.005 margin.
            var listContentWidth = Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
            float listContentHeight = 0f;

            if (m_descriptionHeader.Visible)
            {
                // Update description if we want to preview the description
                m_descriptionHeader.Size = new Vector2(listContentWidth, 0.03f);
                listContentHeight += m_descriptionHeader.Size.Y;

                m_descriptionMessage.Size = new Vector2(listContentWidth, 0.2f);
                listContentHeight += m_descriptionMessage.Size.Y + 0.02f;
            }

            foreach (var blockInfo in m_blockInfos)
            {
                // This test must match the one in the positioning loop below, or the measured
                // height would not fit the controls actually placed.
                if(m_parent.Research.CanUse(blockInfo.m_definition.Id) || !m_parent.Settings.ShowAvailableOnly)
                {
                    blockInfo.Size = new Vector2(listContentWidth, blockInfo.PreferredHeight);
                    listContentHeight += blockInfo.Size.Y + 0.02f;
                }
            }

            // Bottom padding below the last control.
            listContentHeight += 0.010f;
            m_list.Size = new Vector2(listContentWidth, listContentHeight);

            MyGuiControlBase lastControl = null;
            if (m_descriptionHeader.Visible)
            {
                // -Size/2 on both axes is the list's top-left corner, matching the left-top origin
                // alignment of the controls.
                m_descriptionHeader.Position = new Vector2(-m_list.Size.X / 2f, -m_list.Size.Y / 2f);
                lastControl = m_descriptionHeader;

                m_descriptionMessage.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y);
                lastControl = m_descriptionMessage;
            }

            foreach(var blockInfo in m_blockInfos)
            {
                bool canUse = m_parent.Research.CanUse(blockInfo.m_definition.Id);
                if (canUse || !m_parent.Settings.ShowAvailableOnly)
                {
                    // The first shown panel goes to the top-left corner when there is no
                    // description; each later one sits 0.02 below the previous control.
                    if(lastControl != null)
                        blockInfo.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y + 0.02f);
                    else
                        blockInfo.Position = new Vector2(-m_list.Size.X / 2f, -m_list.Size.Y / 2f);

                    // Unusable blocks only reach this point when ShowAvailableOnly is off, and
                    // they are drawn with the disabled tint.
                    blockInfo.ColorMask = canUse ? Color.White : MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER;
                    lastControl = blockInfo;
                }
            }

            // Places the button at the bottom edge of the page; the list panel gets the height
            // left after the title, the button and a 0.03 gap.
            m_interactButton.Position = new Vector2(0, Size.Y / 2f);
            m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);

            m_listPanel.RefreshInternals();
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();

            // Resets the scroll position so a reopened page starts at the top.
            m_listPanel.ScrollToTop();
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();
        }

        /// <summary>
        /// A single buildable block clears the variant panels and is left to the base page without
        /// a refresh here. A variants group with at least one entry is rebuilt and laid out. Any
        /// other definition, or an empty group, returns early with the old panels still listed,
        /// though m_displayedDefinition has already been overwritten by the cast.
        /// </summary>
        public override void SetDisplayedDefinition(MyVisualDefinitionBase definition)
        {
            m_listPanel.ScrollToTop();

            m_displayedDefinition = definition as MyBuildableBlockDefinition;
            
            if(m_displayedDefinition != null)  //Basic case = only one block
            {
                ClearBlockInfos();
                base.SetDisplayedDefinition(definition);
                return;
            }

            MyBlockVariantsDefinition blocksDefinition = (definition as MyBlockVariantsDefinition);
            if (blocksDefinition == null || blocksDefinition.Blocks.Count == 0)
                return;

            // The first entry is handled on its own and the loop below starts at index 1. If this
            // cast fails, no control is created for it.
            m_displayedDefinition = blocksDefinition.Blocks[0] as MyBuildableBlockDefinition;

            // Clearing first keeps panels from the previous group from piling up in the list.
            ClearBlockInfos();

            if (m_displayedDefinition != null)
            {
                MySingleBlockInfoControl blockInfoControl = new MySingleBlockInfoControl(m_displayedDefinition, m_background, m_parent.Settings.ShowAdvancedTooltips);
                blockInfoControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                // ClearBlockInfos removes this subscription again when the panel is discarded.
                blockInfoControl.Grid.ItemDoubleClicked += OnRequirementsDoubleClicked;

                m_blockInfos.Add(blockInfoControl);
                m_list.Controls.Add(blockInfoControl);
            }

            for (int i=1; i< blocksDefinition.Blocks.Count;++i)
            {
                var definitionVariant = blocksDefinition.Blocks[i] as MyBuildableBlockDefinition;
                if(definitionVariant!=null)
                {
                    var variantBlockInfo = new MySingleBlockInfoControl(definitionVariant, m_background, m_parent.Settings.ShowAdvancedTooltips);
                    variantBlockInfo.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                    variantBlockInfo.Grid.ItemDoubleClicked += OnRequirementsDoubleClicked;
                    m_blockInfos.Add(variantBlockInfo);
                    m_list.Controls.Add(variantBlockInfo);
                }
            }
            // Runs after the panels are added so that RefreshInternals lays out the new set.
            base.SetDisplayedDefinition(definition);
            RefreshInternals();
        }

        /// <summary>
        /// Unhooks each grid's double-click before removing its panel, then empties the list so the
        /// next build starts fresh.
        /// </summary>
        private void ClearBlockInfos()
        {
            foreach (var blockInfo in m_blockInfos)
            {
                blockInfo.Grid.ItemDoubleClicked -= OnRequirementsDoubleClicked;
                m_list.Controls.Remove(blockInfo, true);
            }
            m_blockInfos.Clear();
        }
    
        /// <summary>
        /// Returns null for a negative index or an empty slot; otherwise returns the definition
        /// that the grid item's UserData was filled with.
        /// </summary>
        private MyVisualDefinitionBase GetSelectedDefinition(MyGrid controlGrid, MyGrid.EventArgs args)
        {
            if (args.ItemIndex < 0 || controlGrid.GetItemAt(args.ItemIndex) == null)
                return null;

            return controlGrid.GetItemAt(args.ItemIndex).UserData as MyVisualDefinitionBase;
        }

        /// <summary>
        /// Navigates to the double-clicked requirement's own detail page; clicks that resolve to
        /// nothing are ignored.
        /// </summary>
        private void OnRequirementsDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            if (m_parent == null)
                return;

            MyVisualDefinitionBase definition = GetSelectedDefinition(grid, args);
            if (definition != null)
                m_parent.OpenPage(definition, false, false);
        }

        // One control per block in group
        private class MySingleBlockInfoControl : MyGuiControlParent
        {
            /// <summary>
            /// The parent page reads this for its research checks in RefreshInternals.
            /// </summary>
            internal MyBlockDefinition m_definition;

            private MyGuiControlImage m_blockIcons;
            private MyGuiControlLabel m_blockNamelabel;
            private MyGuiControlLabel m_requirementsHeader;
            private MyGuiControlParent m_requirementsParent;
            private MyGrid m_requirementsGrid;

            public MyGrid Grid => m_requirementsGrid;

            /// <summary>
            /// Set once in the constructor; the parent page uses it as this panel's height.
            /// </summary>
            public float PreferredHeight { get; private set; }

            /// <summary>
            /// Builds the icon with a name and description tooltip, the name label, and a panel
            /// holding a 6-column grid with one item per merged component, sorted by display name.
            /// Height = 0.06 icon + grid height + 0.03.
            /// </summary>
            public MySingleBlockInfoControl(MyBuildableBlockDefinition definition, MyGuiCompositeTexture gridBackground, bool advanced = false)
            {
                // Basic block info are handled by parent control
                // Requirements list is handled here.

                m_definition = definition;

                // Compute control height
                float height = 0f;

                MyTooltip blockIconsTooltip = new MyTooltip();
                blockIconsTooltip.AddTitle(m_definition.DisplayNameText);
                if (m_definition.DescriptionText != null)
                {
                    blockIconsTooltip.AddLine("");
                    blockIconsTooltip.AddLine(m_definition.DescriptionText);
                }

                m_blockIcons = new MyGuiControlImage();
                m_blockIcons.Size = new Vector2(0.045f, 0.06f);
                m_blockIcons.SetTextures(definition.Icons);
                m_blockIcons.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                m_blockIcons.SetToolTip(blockIconsTooltip);
                Controls.Add(m_blockIcons);
                height += m_blockIcons.Size.Y;

                m_blockNamelabel = new MyGuiControlLabel();
                m_blockNamelabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
                m_blockNamelabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
                m_blockNamelabel.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
                m_blockNamelabel.Text = m_definition != null ? m_definition.DisplayNameText : "N/A";
                // Size.X is the width at construction time; OnSizeChanged sets the real label
                // width later.
                m_blockNamelabel.Size = new Vector2(Size.X, 0.02f);
                m_blockNamelabel.Visible = true;
                Controls.Add(m_blockNamelabel);


                m_requirementsParent = new MyGuiControlParent();
                m_requirementsParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                m_requirementsParent.Visible = true;
                m_requirementsParent.BackgroundTexture = gridBackground;
                Controls.Add(m_requirementsParent);

                m_requirementsGrid = new MyGrid();
                m_requirementsGrid.ApplyStyle(MyStringId.GetOrCompute("ResearchGrid"));
                m_requirementsGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
                m_requirementsGrid.ColumnsCount = 6;
                m_requirementsGrid.RowsCount = 1;
                // Sizes the grid for the empty 6×1 layout; the row count and size are computed
                // again once items are added.
                m_requirementsGrid.SizeToFit();
                m_requirementsGrid.Renderer = new MyGridItemRendererBase();
                m_requirementsGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.NONE;
                m_requirementsParent.Controls.Add(m_requirementsGrid);

                var componentCounts = definition.GetUnifiedComponentCounts();
                if(componentCounts != null) //null can only happen if definition is null, but being safe doesn't hurt
                {
                    // Sorting by display name keeps the order stable whatever order the definition
                    // lists its components in.
                    foreach (var reqInfo in componentCounts.Keys.OrderBy(e => e.DisplayNameText))
                    {
                        // Text shows the merged count, e.g. "5x". UserData is what
                        // GetSelectedDefinition reads back on double-click.
                        var item = new MyGrid.Item
                        {
                            Icons = reqInfo.Icons,
                            Text = string.Format("{0}x", componentCounts[reqInfo]),
                            UserData = reqInfo,
                            Tooltip = CreateTooltip(reqInfo, advanced, true)
                        };
                        m_requirementsGrid.Add(item);
                    }
                }

                // Ready and compute final height.
                m_requirementsGrid.RecalculateRowsCount();
                // SizeToFit after RecalculateRowsCount makes the grid's Size.Y match the rows
                // actually used, which the height below depends on.
                m_requirementsGrid.SizeToFit();

                // The 0.03 covers the 0.02 padding that OnSizeChanged gives the requirements
                // panel, leaving 0.01 below it.
                height += m_requirementsGrid.Size.Y + 0.03f;
                PreferredHeight = height;
            }

            /// <summary>
            /// Lays out from the panel's top-left corner. The icon sits at the corner, the label
            /// sits 0.005 to its right centred on the icon's middle height, and the requirements
            /// panel spans the full width directly below the icon.
            /// </summary>
            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                var contentWidth = Size.X;

                m_blockIcons.Size = new Vector2(0.045f, 0.06f);
                m_blockNamelabel.Size = new Vector2(contentWidth - m_blockIcons.Size.X - 0.005f, 0.02f);
                m_requirementsParent.Size = new Vector2(contentWidth, m_requirementsGrid.Size.Y + 0.02f);

                MyGuiControlBase lastControl = null;
                m_blockIcons.Position = -Size / 2f;
                lastControl = m_blockIcons;

                m_blockNamelabel.Position = lastControl.Position + new Vector2(m_blockIcons.Size.X + 0.005f, m_blockIcons.Size.Y / 2);

                m_requirementsParent.Position = new Vector2(lastControl.Position.X, lastControl.Position.Y + lastControl.Size.Y);
                lastControl = m_requirementsParent;
            }

            /// <summary>
            /// Hides the base member, so only assignments through this type reach the children. The
            /// parent does this through m_blockInfos.
            /// </summary>
            public new Color ColorMask
            {
                get
                {
                    return base.ColorMask;
                }
                set
                {
                    base.ColorMask = value;
                    if (m_blockIcons != null)
                        m_blockIcons.ColorMask = value;

                    if (m_blockNamelabel != null)
                    {
                        // Keeps the label's own RGB, so DEFAULT_TEXT_COLOR survives, and only
                        // takes the alpha from the new mask.
                        m_blockNamelabel.ColorMask = new Color(((Color)m_blockNamelabel.ColorMask).R, ((Color)m_blockNamelabel.ColorMask).G, ((Color)m_blockNamelabel.ColorMask).B, value.A);
                    }

                    if (m_requirementsHeader != null)
                        m_requirementsHeader.ColorMask = value;

                    if (m_requirementsParent != null)
                        m_requirementsParent.ColorMask = value;

                    if (m_requirementsGrid != null)
                        m_requirementsGrid.ColorMask = value;
                }
            }

        }
    }
}
