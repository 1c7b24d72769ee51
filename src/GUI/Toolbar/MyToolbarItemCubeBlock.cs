/*
 * Toolbar item that selects a block type for placement. Init resolves the block definition. While
 * the item sits on a toolbar it listens to MyGridPlacer activation events to keep its Active state
 * in step with the placer. Activate clears the character's hands first, if needed, and then starts
 * the placer for this block. Update counts the block in the local inventory, applies resource and
 * research rules to enable or disable the item, marks it selected when the placer uses it, and
 * stops the placer when the item becomes disabled.
 */
using Medieval.ObjectBuilders.GUI.Toolbar;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Entities.Components;
using VRage;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Session;
using VRage.Utils;
using Medieval.GameSystems.Building;

namespace Medieval.GUI.Toolbar
{
    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemCubeBlock))]
    public class MyToolbarItemCubeBlock : MyToolbarItemDefinition
    {
        /// <summary>
        /// Count of this block in the local character's inventory. Update changes it only for
        /// small-grid blocks.
        /// </summary>
        public MyFixedPoint Amount { get; private set; } = 0;

        public override bool Init(MyObjectBuilder_ToolbarItem data)
        {
            DefinitionId = ((MyObjectBuilder_ToolbarItemDefinition)data).DefinitionId;

            var block = MyDefinitionManager.Get<MyBlockDefinition>(DefinitionId);
            // Definition is assigned before the null check, so a failed lookup leaves it null.
            Definition = block;
            if (block == null)
                return false;

            // Non-public blocks are rejected unless the MyFakes switch enables them.
            if (!block.Public && !MyFakes.ENABLE_NON_PUBLIC_BLOCKS)
                return false;

            DisplayName = block.DisplayNameText;
            Icons = Definition.Icons;
            return true;
        }

        protected override void OnAddedToToolbar()
        {
            base.OnAddedToToolbar();

            // These subscriptions are removed in OnBeforeRemovedFromToolbar, before the base
            // removal runs, so a removed item stops reacting to placer events.
            MyGridPlacer.OnPlacerActivated += MyCubeBuilder_OnBuilderActivated;
            MyGridPlacer.OnPlacerDeactivated += MyCubeBuilder_OnBuilderDeactivated;
        }

        protected override void OnBeforeRemovedFromToolbar()
        {
            MyGridPlacer.OnPlacerActivated -= MyCubeBuilder_OnBuilderActivated;
            MyGridPlacer.OnPlacerDeactivated -= MyCubeBuilder_OnBuilderDeactivated;

            base.OnBeforeRemovedFromToolbar();
        }

        /// <summary>
        /// Activating any other block clears this item, but refreshes the toolbar only if the item
        /// was active, which avoids redundant refreshes.
        /// </summary>
        void MyCubeBuilder_OnBuilderActivated(MyDefinitionId blockId)
        {
            if (blockId == DefinitionId)
            {
                Active = true;
                OwningToolbar.RefreshItemActivation(this);
            }
            else
            {
                if (Active)
                {
                    Active = false;
                    OwningToolbar.RefreshItemActivation(this);
                }
            }
        }

        /// <summary>
        /// Deactivation only matters for this item's own block. Other blocks' deactivation is
        /// ignored.
        /// </summary>
        void MyCubeBuilder_OnBuilderDeactivated(MyDefinitionId blockId)
        {
            if (blockId == DefinitionId)
            {
                Active = false;
                OwningToolbar.RefreshItemActivation(this);
            }
        }

        /// <summary>
        /// One static array is shared by every instance and overwritten on each get, so callers all
        /// receive the same array.
        /// </summary>
        private static readonly MyStringHash[] m_usedEquipmentSlots = new MyStringHash[1];
        public override MyStringHash[] EquipmentSlots
        {
            get
            {
                // Returns null whenever there is no local character, no hand-items component, or
                // no hand definition.
                if (MySession.Static == null || MySession.Static.LocalCharacter == null)
                    return null;

                MyCharacterHandItemsComponent handItems = MySession.Static.LocalCharacter.Components.Get<MyCharacterHandItemsComponent>();
                if (handItems == null)
                    return null;

                var def = handItems.Definition;
                if (def == null)
                    return null;

                m_usedEquipmentSlots[0] = def.MainHand;
                return m_usedEquipmentSlots;
            }
        }

        public override bool Activate()
        {
            MyGridPlacer gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();
            if (gridPlacer == null)
                return false;

            MyEntity entity = OwningToolbar.Entity;
            if (entity != null && Definition != null)
            {
                MyEntityEquipmentComponent equipmentComponent = OwningToolbar.Entity.Get<MyEntityEquipmentComponent>();
                MyCharacterHandItemsComponent handItems = OwningToolbar.Entity.Get<MyCharacterHandItemsComponent>();
                if (equipmentComponent != null && handItems != null)
                {
                    // If a main-hand item is held, or an off-hand item handles input, this asks
                    // for unequipping and passes Activate as the callback to retry. The placer is
                    // not started on this pass.
                    if (handItems.MainHand != null || (handItems.OffHand != null && handItems.OffHand.HandlesInput))
                    {
                        return RequestUnequipping(() => this.Activate());
                    }
                }
            }

            // A dedicated server has no local builder, so it skips placer activation but still
            // counts the item as activated.
            if (!MySession.Static.IsDedicated)
                gridPlacer.Activate(((MyBlockDefinition)Definition).Id);

            // entity may be null here, in which case no animation is triggered.
            var animController = entity?.Components.Get<MyAnimationControllerComponent>();
            if (animController != null)
                animController.TriggerActionSynced("building");

            return true;
        }

        public override bool Deactivate()
        {
            MyGridPlacer gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();
            if (gridPlacer == null)
                return false;

            // This stops the shared placer, whatever block it is currently placing.
            gridPlacer.Deactivate();
            return true;
        }

        public override MyToolbarItem.UpdateResult Update(MyToolbar toolbar)
        {
            MyToolbarItem.UpdateResult result = MyToolbarItem.UpdateResult.None;

            bool isEnabled = true;
            var gridFamilyBlock = MyDefinitionManager.Get<MyGridFamilyDefinition>(((MyBlockDefinition)Definition).GridDataDefinitionId);

            // Inventory counting and the resource rule apply only to small-grid blocks, and only
            // while a local character exists.
            if (gridFamilyBlock != null && gridFamilyBlock.SizeTag == MyGridFamilyDefinition.SmallGridTag && MySession.Static.LocalCharacter != null)
            {
                var inventory = MySession.Static.LocalCharacter.GetInventory();
                // A missing inventory counts as zero. Example: 0 blocks while building needs
                // resources leaves isEnabled false.
                var amount = inventory?.GetItemAmount(Definition.Id) ?? 0;
                if (Amount != amount)
                {
                    Amount = amount;
                    result |= MyToolbarItem.UpdateResult.Refresh;
                }

                if ((MySession.Static.Settings as ObjectBuilders.MyObjectBuilder_MedievalSessionSettings).BuildingRequiresResources)
                {
                    isEnabled &= Amount > 0;
                }
                else
                {
                    // Without the resource rule the item is enabled here. The final ChangeEnabled
                    // below uses isEnabled, which can still be cleared by the research check.
                    result |= ChangeEnabled(true);
                }

            }
            
            MyResearchComponent research = MySession.Static?.LocalCharacter?.Get<MyResearchComponent>();
            // Research gating applies only to large-grid blocks, and only when the character has a
            // research component.
            if(research != null && gridFamilyBlock != null && gridFamilyBlock.SizeTag == MyGridFamilyDefinition.LargeGridTag)
            {
            isEnabled &= research.CanUse(Definition.Id);
            }


            MyGridPlacer gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();
            // Selection is updated only while the placer is active, so deactivating the placer
            // leaves the last selection state unchanged here.
            if (gridPlacer != null && gridPlacer.IsActive)
            {
                result |= ChangeSelection(gridPlacer.ActiveDefinitionId.HasValue && gridPlacer.ActiveDefinitionId.Value == this.DefinitionId);
            }

            result |= ChangeEnabled(isEnabled);
            // When this update reports Disabled and the item is now disabled, the placer is
            // stopped so the item cannot go on placing.
            if (result.HasFlag(MyToolbarItem.UpdateResult.Disabled))
            {
                if (!Enabled)
                    Deactivate();
            }

            return result;
        }
    }
}
