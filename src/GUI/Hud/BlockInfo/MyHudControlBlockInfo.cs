using Medieval.Definitions.Block;
using Medieval.Entities.Components.Grid;
using Medieval.Entities.Inventory;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRageMath;
using VRage.Scene;
using VRage.Utils;

namespace Medieval.GUI.Hud.BlockInfo
{
    /// <summary>
    /// Control that displays general info about a block, such as name, damage stats, grid size, etc.
    /// </summary>
    public class MyHudControlBlockInfo : MyDecoratedPanel
    {
        /// <summary>
        /// Display header containing details about the block in question.
        /// </summary>
        private MyHudControlBlockInfoHeader m_blockHeader;

        /// <summary>
        /// Component parent containing the components title header.
        /// </summary>
        private MyHorizontalAnchoredControlParent m_componentsHeader;

        /// <summary>
        /// Component parent containing blueprint title header.
        /// </summary>
        private MyHorizontalAnchoredControlParent m_blueprintHeader;

        /// <summary>
        /// Component parent containing the blueprint progress.
        /// </summary>
        private MyHorizontalAnchoredControlParent m_blueprintProgress;

        /// <summary>
        /// Displays the number of blocks still missing from the blueprint.
        /// </summary>
        private MyGuiControlLabel m_blueprintMissingBlocksLabel;

        /// <summary>
        /// Collection of blueprint items to be attached.
        /// </summary>
        private MyGuiControlParent m_blueprintItems;

        /// <summary>
        /// Collection of controls that display required components.
        /// </summary>
        private List<MyHudControlBlockInfoRequiredComponent> m_requirements = new List<MyHudControlBlockInfoRequiredComponent>();

        /// <summary>
        /// Initializes a new instance of <see cref="MyHudControlBlockInfo"/>.
        /// </summary>
        public MyHudControlBlockInfo() : base(PanelStyle.WoodenBackground)
        {
            // vertical layout
            Layout = new MyVerticalLayoutBehavior( horizontalAlign: MyHorizontalAlignment.CENTER, padding: Padding, spacing: 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            // initialize all subcontrols
            CreateControls();
        }

        /// <summary>
        /// Defines and creates all controls for the panel.
        /// </summary>
        private void CreateControls()
        {
            // block header
            m_blockHeader = new MyHudControlBlockInfoHeader();
            m_blockHeader.Size = new Vector2(300f, 110f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Insert(m_blockHeader);

            // components header
            m_componentsHeader = new MyHorizontalAnchoredControlParent();
            m_componentsHeader.BackgroundTexture = MyGuiConstants.TEXTURE_GUI_BLANK;
            m_componentsHeader.ColorMask = new Color(0.3f, 0.3f, 0.3f, 0.5f);
            m_componentsHeader.Padding = new MyGuiBorderThickness(0.01f, 0);
            m_componentsHeader.LayoutStyle = MyGuiControlLayoutStyle.HORIZONTAL_LABEL_AND_CONTROL;
            m_componentsHeader.Size = new Vector2(300f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_componentsHeader.LeftControl = new MyGuiControlLabel() { Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_ComponentHeader_Requirements) };
            m_componentsHeader.RightControl = new MyGuiControlLabel() { Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_ComponentHeader_Missing) };

            // blueprints header
            m_blueprintHeader = new MyHorizontalAnchoredControlParent();
            m_blueprintHeader.BackgroundTexture = MyGuiConstants.TEXTURE_GUI_BLANK;
            m_blueprintHeader.ColorMask = new Color(0.3f, 0.3f, 0.3f, 0.5f);
            m_blueprintHeader.Padding = new MyGuiBorderThickness(0.01f, 0);
            m_blueprintHeader.LayoutStyle = MyGuiControlLayoutStyle.HORIZONTAL_LABEL_AND_CONTROL;
            m_blueprintHeader.Size = new Vector2(300f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            MyGuiControlLabel blueprintDetailsLabel = new MyGuiControlLabel();
            blueprintDetailsLabel.ApplyStyle("BlockInfo_Component_LabelThinA");
            blueprintDetailsLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_BlueprintHeader_BlueprintDetails);
            m_blueprintHeader.LeftControl = blueprintDetailsLabel;
            m_blueprintHeader.RightControl = new MyGuiControlLabel() { Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_ComponentHeader_Missing) };

            // blueprints progress
            m_blueprintProgress = new MyHorizontalAnchoredControlParent();
            m_blueprintProgress.LayoutStyle = MyGuiControlLayoutStyle.HORIZONTAL_LABEL_AND_CONTROL;
            m_blueprintProgress.Size = new Vector2(300f, 30f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            MyGuiControlLabel progressLabel = new MyGuiControlLabel();
            progressLabel.ApplyStyle("BlockInfo_Component_LabelThinB");
            progressLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_BlueprintHeader_Progress);
            m_blueprintProgress.LeftControl = progressLabel;
            MyGuiControlParent missingBlocksParent = new MyGuiControlParent()
            {
                Size = new Vector2(100f, 30f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
            };
            m_blueprintProgress.RightControl = missingBlocksParent;

            // blueprints progress missing blocks value
            m_blueprintMissingBlocksLabel = new MyGuiControlLabel();
            m_blueprintMissingBlocksLabel.ApplyStyle("BlockInfo_Component_Label");
            m_blueprintMissingBlocksLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_BlueprintHeader_Progress_Blocks, 0);
            missingBlocksParent.Controls.Add(m_blueprintMissingBlocksLabel);

            // blueprint items
            m_blueprintItems = new MyGuiControlParent();
            m_blueprintItems.Size = new Vector2(300f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_blueprintItems.Layout = new MyHorizontalLayoutBehavior( verticalAlign: MyVerticalAlignment.CENTER, spacing: 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
        }

        /// <summary>
        /// Called when the size of the control changes.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // adjust the divider position
            TitleFixedWidth = Size.X * 0.7f;
        }

        /// <summary>
        /// Displays general information about the block.
        /// </summary>
        public void DisplayBlock(MyEntity grid, BlockId blockId)
        {
            // When the grid, its data component or the block is missing, the method returns early.
            // The panel then keeps showing whatever it displayed last.
            if (grid == null)
            {
                return;
            }

            //Test null
            var cubeComponent = grid.Get<MyGridDataComponent>();
            if (cubeComponent == null)
            {
                return;
            }

            // get grid block
            var gridBlock = cubeComponent.GetBlock(blockId);
            if (gridBlock == null)
            {
                return;
            }

            // hide all components from the old view...
            //Remove the header
            if (Controls.Contains(m_componentsHeader))
            {
                // Removing with false only detaches the control, so the same instances can be
                // inserted again on the next call. This sequence has to run before anything is
                // inserted, or sections from the previously shown block would remain.
                Controls.Remove(m_componentsHeader, false);
            }

            foreach (MyHudControlBlockInfoRequiredComponent requiredComponent in m_requirements)
            {
                //Remove the components.
                Controls.Remove(requiredComponent, false);
            }

            //Remove the header
            if (Controls.Contains(m_blueprintHeader))
            {
                Controls.Remove(m_blueprintHeader, false);
            }

            //Remove the progress report.
            if (Controls.Contains(m_blueprintProgress))
            {
                Controls.Remove(m_blueprintProgress, false);
            }

            //Remove the blueprint icons.
            if (Controls.Contains(m_blueprintItems))
            {
                Controls.Remove(m_blueprintItems, false);
            }

            // display new components

            // header
            Title = gridBlock.Definition.DisplayNameText;

            // info
            m_blockHeader.DisplayBlock(grid, blockId);

            MyBuildableBlockDefinition def = gridBlock.Definition as MyBuildableBlockDefinition;
            // This is null when the grid has no building component. In that case nothing counts as
            // used, and every component shows as fully missing.
            MyBlockStructuralState state = grid.Get<MyGridBuildingComponent>()?.GetBlockState(blockId);
            IEnumerable<Sandbox.Game.MyInventory> inventories = Sandbox.Game.World.MySession.Static.LocalCharacter?.Components?.GetComponents<Sandbox.Game.MyInventory>();
            MyAreaInventory localInv = Sandbox.Game.World.MySession.Static.LocalCharacter?.Get<MyAreaInventory>();

            //Required resources are only shown for buildable blocks on large grids.
            if (def != null && grid.HasTag(MyGridFamilyDefinition.LargeGridTag))
            {
                //The component descriptors are fetched statically from the block definition.

                //Flatten the buildstack, which is ordered correctly
                List<MyBuildableBlockDefinition.BlockComponent> flattenedBuildStack = def.GetFlattenedBuildStack();

                //This number of resources were used for this block, so we don't count those.
                int usedResources = 0;
                if (state != null)
                {
                    // The build stack is treated as spent in proportion to integrity over the
                    // critical integrity, not over the full maximum. Example: 10 entries,
                    // integrity 30 of max 100 with ratio 0.5 gives ceil(10 * 30 / 50) = 6 used. At
                    // or above critical integrity the result reaches or exceeds the stack count,
                    // so every descriptor below shows as fully built.
                    usedResources =
                        (int) Math.Ceiling(flattenedBuildStack.Count * ((float) state.ActualIntegrity / (state.MaxIntegrity * def.CriticalIntegrityRatio)));
                }

                //Calculate the total number of required resources.
                //For each component descriptor, figure out how many are left to build
                int totalResourceCount = 0;

                foreach (MyBuildableBlockDefinition.BlockComponent blockComponent in def.Components)
                {
                    totalResourceCount += blockComponent.Count;
                }

                //Insert the header
                if (!Controls.Contains(m_componentsHeader))
                {
                    Insert(m_componentsHeader);
                }

                //Determine where to put the local component display so it is fully nested in the parent
                int baseDecorationLayer = DecorationLayer;

                //Iterate over all components in this block state
                for (int i = 0; i < def.Components.Length; i++)
                {
                    MyBuildableBlockDefinition.BlockComponent blockComponent = def.Components[i];
                    MyVisualDefinitionBase component = MyDefinitionManager.Get<MyVisualDefinitionBase>(blockComponent.Id);
                    if (component == null)
                    {
                        // Falls back to the inventory item definition when no visual definition
                        // exists. If both lookups fail, the row gets null icons and a null name.
                        component = MyDefinitionManager.Get<MyInventoryItemDefinition>(blockComponent.Id);
                    }

                    //Create a new control for representing the required component...
                    if (i >= m_requirements.Count)
                    {
                        MyHudControlBlockInfoRequiredComponent newRequirement = new MyHudControlBlockInfoRequiredComponent();
                        m_requirements.Add(newRequirement);
                    }

                    //Determine how many of the missing components have been built

                    int amountBuilt = 0;
                    int amountMissing = blockComponent.Count;

                    // The used count is spent on the descriptors in definition order, so earlier
                    // descriptors fill up before later ones start. Example: counts 4 and 5 with 6
                    // used gives 4 built and 0 missing for the first, then 2 built and 3 missing
                    // for the second.
                    if (blockComponent.Count <= usedResources)
                    {
                        //This descriptor is done...
                        amountBuilt = blockComponent.Count;

                        usedResources -= blockComponent.Count;
                        amountMissing = 0;
                    }
                    else
                    {
                        //Not done yet...
                        amountBuilt = usedResources;
                        // Once the used count runs out partway through a descriptor, it is set to
                        // zero, so every later descriptor shows as entirely missing.
                        amountMissing -= usedResources;

                        usedResources = 0;
                    }

                    //Calculate data
                    int localInvAmount = 0;
                    if (inventories != null)
                    {
                        foreach (Sandbox.Game.MyInventory inventory in inventories)
                        {
                            // Amounts from every inventory component on the local character are
                            // added up, while the area inventory is counted separately. Both
                            // counts are zero when there is no local character.
                            localInvAmount += inventory.GetItemAmountFuzzy(blockComponent.Id);
                        }
                    }

                    int localAreaInvAmount = 0;
                    if (localInv != null)
                    {
                        localAreaInvAmount = localInv.GetItemAmountFuzzy(blockComponent.Id);
                    }

                    //Insert the UI element
                    m_requirements[i].SetData(component?.Icons, component?.DisplayNameText, amountBuilt, amountMissing, localInvAmount, localAreaInvAmount);
                    // Each requirement row is inserted at the same decoration layer index, so
                    // later rows go in ahead of earlier ones. Rows for this block are removed at
                    // the top of the method, so they are never inserted twice.
                    Controls.Insert(baseDecorationLayer, m_requirements[i]);
                }
            }

            //Get the blueprint component.
            MySurvivalBlueprintBuildingComponent blueprintComponent = grid.Get<MySurvivalBlueprintBuildingComponent>();
            if (blueprintComponent == null)
            {
                //Try to get the assigned blueprint component from a potential assigned grid.
                MyGridBlockSourcesComponent sourceComponent = grid.Get<MyGridBlockSourcesComponent>();
                MyAbsoluteBlockId absoluteBlockIdSource;
                if (sourceComponent != null && sourceComponent.TryGetBlockSource(blockId, out absoluteBlockIdSource))
                {
                    blueprintComponent = absoluteBlockIdSource.GetGrid(grid.Scene)?.Get<MySurvivalBlueprintBuildingComponent>();
                }
            }

            //If the blueprint is null, this component was not grouped into a blueprint.
            if (blueprintComponent != null)
            {
                //Insert the blueprint header
                Insert(m_blueprintHeader);

                //Retrieve the local group
                MySurvivalBlueprintBuildingGroup buildingGroup = blueprintComponent?.GetGroup<MySurvivalBlueprintBuildingGroup>();

                //Check if the node group has a potential control block
                if (buildingGroup != null)
                {
                    //Update cached progress
                    if (buildingGroup.BlueprintControlBlock != null)
                    {
                        // The control block is re-pointed at this group before anything reads its
                        // progress.
                        if (buildingGroup.BlueprintControlBlock.Group != buildingGroup)
                        {
                            buildingGroup.BlueprintControlBlock.Group = buildingGroup;
                        }

                        // The read of Progress is kept as an access to the property; its value
                        // itself is never used here.
                        var progress = buildingGroup.BlueprintControlBlock.Progress;
                    }

                    //Retrieve a part of the blueprint that needs to be completed
                    List<MyAbsoluteBlockId> buildingList = PoolManager.Get<List<MyAbsoluteBlockId>>();
                    buildingList.AddRange(buildingGroup.CurrentUnfinishedBlocks);

                    // The right control is assigned back to itself after resizing, presumably so
                    // the parent applies the new size.
                    m_blueprintProgress.RightControl.Size = new Vector2(145f, 30f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                    // Self-assignment of the right control, following the resize above.
                    m_blueprintProgress.RightControl = m_blueprintProgress.RightControl;

                    //Update report
                    m_blueprintMissingBlocksLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_BlueprintHeader_Progress_Blocks, buildingList.Count);
                    Insert(m_blueprintProgress);

                    //Retrieve a list of missing components for the local blueprint.
                    PoolManager.Get(out Dictionary<MyDefinitionId, int> outMissingResources);

                    //Get missing resources
                    buildingGroup.TryGetCurrentRequiredResources(outMissingResources,out bool isFinished);

                    //Unfinished large grid blueprints list the missing blocks, otherwise the missing resources are listed.
                    if (!isFinished && buildingGroup.Descriptor.GridSize == "LargeGrid")
                    {
                        Dictionary<MyBlockDefinition, int> sortedBlockDefinitionList = PoolManager.Get<Dictionary<MyBlockDefinition, int>>();

                        //Gather all blocks that are not finished and gather them in a sorted dictionary.
                        foreach (MyAbsoluteBlockId absoluteBlockId in buildingList)
                        {
                            // This block is resolved through the session scene rather than through
                            // grid.Scene. Blocks that do not resolve are skipped from the counts.
                            MyBlock localBlock = absoluteBlockId.GetBlock(MySession.Static.Scene);
                            if (localBlock != null)
                            {
                                if (!sortedBlockDefinitionList.ContainsKey(localBlock.Definition))
                                {
                                    sortedBlockDefinitionList[localBlock.Definition] = 1;
                                }
                                else
                                {
                                    sortedBlockDefinitionList[localBlock.Definition] += 1;
                                }
                            }
                        }

                        //Process all missing component definitions if there is a valid list of any type.
                        if (sortedBlockDefinitionList.Count > 0)
                        {
                            //Clear the controls
                            m_blueprintItems.Controls.Clear(true);

                            int count = 0;
                            // The ordering is ascending by count, so the seven shown are the least
                            // numerous block types. The resource branch below sorts in descending
                            // order instead.
                            foreach (KeyValuePair<MyBlockDefinition, int> keyValuePair in sortedBlockDefinitionList.OrderBy(x => x.Value))
                            {
                                //Only take the top 7.
                                if (count >= 7)
                                {
                                    break;
                                }

                                //Create a container for the icon and amount
                                MyGuiControlParent button = new MyGuiControlParent();
                                // Width is height divided by 4/3, which gives a 3:4 portrait slot.
                                // Example: a height of 60 gives a width of 45 in the same units.
                                button.Size = new Vector2(m_blueprintItems.Size.Y / 1.3333334f, m_blueprintItems.Size.Y);
                                m_blueprintItems.Controls.Add(button);

                                //Create the visual image.
                                MyGuiControlImage guiImage = new MyGuiControlImage();
                                guiImage.Size = button.Size;

                                //Since we know the size, we can set the texture.
                                guiImage.SetTextures(keyValuePair.Key.Icons);

                                //Add the icon to the container
                                button.Controls.Add(guiImage);

                                //Create the amount label
                                MyGuiControlLabel label = new MyGuiControlLabel();
                                label.ApplyStyle("BlockInfo_Component_Amount");
                                label.Text = $"{keyValuePair.Value}x";
                                label.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;

                                // The anchor is the bottom-left corner, offset by half the size,
                                // so the label sits in the icon's lower-left corner.
                                label.Position = new Vector2(-(0.50f * button.Size.X), 0.5f * button.Size.Y);
                                button.Controls.Add(label);

                                //Increase count
                                count++;
                            }

                            //Update immediately to get the correct control size.
                            m_blueprintItems.Size = (m_blueprintItems.Layout.ComputedSize + m_blueprintItems.Layout.Padding.SizeChange);

                            //Insert and refresh. 
                            Insert(m_blueprintItems);
                        }

                        // The pooled dictionary is returned on both branches, whether or not
                        // anything was displayed.
                        PoolManager.Return(ref sortedBlockDefinitionList);
                    }
                    else if (outMissingResources.Count > 0)
                    {
                        //Sort it by value with the key as a key value pair.
                        List<KeyValuePair<MyDefinitionId, int>> list = outMissingResources.ToList();
                        // The comparison is reversed to sort in descending order, so the largest
                        // missing amounts come first.
                        list.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

                        //Clear the controls
                        m_blueprintItems.Controls.Clear(true);

                        //Iterates across the integers in the range and takes 7 out of our sorted pairs
                        for (int j = 0; j < 7 && j < list.Count; j++)
                        {
                            KeyValuePair<MyDefinitionId, int> pair = list[j];
                            MyVisualDefinitionBase missingVisualDefinitionBase = MyInventoryItemDefinition.GetItemOrTagDefinition(pair.Key);

                            //If the item definition was found...
                            if (missingVisualDefinitionBase != null)
                            {
                                //Create a container for the icon and amount
                                MyGuiControlParent button = new MyGuiControlParent();
                                button.Size = new Vector2(m_blueprintItems.Size.Y / 1.3333334f, m_blueprintItems.Size.Y);
                                m_blueprintItems.Controls.Add(button);

                                //Create the visual image.
                                MyGuiControlImage guiImage = new MyGuiControlImage();
                                guiImage.Size = button.Size;

                                //Since we know the size, we can set the texture.
                                guiImage.SetTextures(missingVisualDefinitionBase.Icons);

                                //Add the icon to the container
                                button.Controls.Add(guiImage);

                                //Create the amount label
                                MyGuiControlLabel label = new MyGuiControlLabel();
                                label.ApplyStyle("BlockInfo_Component_Amount");
                                label.Text = $"{pair.Value}x";
                                label.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;

                                label.Position = new Vector2(-(0.50f * button.Size.X), 0.5f * button.Size.Y);
                                button.Controls.Add(label);
                            }
                        }

                        //Update immediately to get the correct control size.
                        m_blueprintItems.Size = (m_blueprintItems.Layout.ComputedSize + m_blueprintItems.Layout.Padding.SizeChange);

                        //Insert and refresh. 
                        Insert(m_blueprintItems);
                    }

                    PoolManager.Return(ref outMissingResources);
                    PoolManager.Return(ref buildingList);
                }
            }

            // The width is fixed at 470 units and the height follows the current layout, so the
            // panel shrinks or grows with the sections inserted above.
            Size = new Vector2(470f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, Layout.ComputedSize.Y) + Padding.SizeChange;
        }
    }
}
