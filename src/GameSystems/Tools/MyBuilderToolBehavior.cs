/*
 * Runs a hand-held building tool: the primary action adds integrity to a targeted grid block and
 * uses components from the holder's inventories, and the secondary action removes integrity and
 * gives components back. When the detected target changes, OnTargetEntityChanged resolves it into
 * m_targetBlock and registers a fixed update that keeps the HUD block info and the
 * m_buildingReason flags current. Those flags feed the crosshair icons and hint texts.
 * ValidateTarget, CanUseTool and Start gate an action against combat state, area permissions,
 * claim-block rules and resources. Hit then runs on every peer for feedback and hardness checks,
 * but only the server applies the change, through ComputeIntegrityChange followed by
 * UpdateBlockIntegrity.
 */
using ObjectBuilders.Definitions.Tools;
using Sandbox.Game;
using Sandbox.Definitions.Equipment;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.Constants;
using Medieval.Definitions.Block;
using Medieval.Definitions.Tools;
using Medieval.Entities.Block;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Combat;
using Medieval.Entities.Components.Grid;
using Medieval.Entities.Components.Planet;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Definitions.Equipment;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Scene;
using VRage.Systems;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Tools
{
    /// <summary>
    /// Tool behavior bound to the builder tool definition type. It keeps the resolved target block
    /// and the last computed validity flags as per-instance state. The HUD notifications and the
    /// completion event are static and shared by all instances.
    /// </summary>
    [MyHandItemBehavior(typeof(MyObjectBuilder_BuilderToolBehaviorDefinition))]
    [StaticEventOwner]
    public class MyBuilderToolBehavior : MyToolBehaviorBase
    {
        /// <summary>
        /// Crosshair icon hashes, computed once per instance. GetIconsInternal places construct
        /// icons at LeftUp and deconstruct icons at RightUp.
        /// </summary>
        private readonly MyStringHash ConstructIcon = MyStringHash.GetOrCompute("Constructing");
        private readonly MyStringHash DeconstructIcon = MyStringHash.GetOrCompute("Deconstruction");
        private readonly MyStringHash ConstructNoPermissionIcon = MyStringHash.GetOrCompute("Construction_NoPermission");
        private readonly MyStringHash DeconstructNoPermissionIcon = MyStringHash.GetOrCompute("Deconstruction_NoPermission");

        /// <summary>
        /// Shown in place of ConstructIcon when the Construct flag is combined with NoResources.
        /// </summary>
        private readonly MyStringHash ConstructDeniedIcon = MyStringHash.GetOrCompute("Construction_Denied");

        // We cache the block to prevent extra calls to the detected entites etc etc.
        private GridBlockTuple m_targetBlock;

        /// <summary>
        /// The holder's combat component, or null if the holder has none. Every use is
        /// null-checked, so the tool also works on holders without combat.
        /// </summary>
        private MyCombatComponent m_combatComponent;

        /// <summary>
        /// True only while OnTargetEntityChanged has resolved a valid block. OnTargetEntityChanged
        /// and Deactivate clear it, and GetIconsStates and GetHintTexts return nothing while it is
        /// false.
        /// </summary>
        private bool m_targetValid;

        /// <summary>
        /// Rebuilt from None on each CalcConstructionReason call, which runs every fixed update
        /// while a target is held. GetIconsInternal and GetHintTexts read it when they are
        /// enumerated.
        /// </summary>
        private BuildingValidityReason m_buildingReason;

        /// <summary>
        /// Deconstruction multiplier for players without the QuickDeconstruct permission. For
        /// example, efficiency 30 becomes -30 * 1/3 = -10 integrity per hit.
        /// </summary>
        private const float SLOW_DECONSTRUCT_MULTI = 1f / 3f;

        /// <summary>
        /// Bit flags, so several reasons can be set at once. NoPermission is the union of two bits,
        /// so HasFlag(NoPermission) is true only when both are set. A claim-block denial sets only
        /// NoConstructPermission and therefore does not take the early exit in the icon and hint
        /// enumerations.
        /// </summary>
        private enum BuildingValidityReason
        {
            None = 0,
            Construct = 1,
            Deconstruct = 2,
            NoConstructPermission = 4,
            NoDeconstructPermission = 8,
            /// <summary>
            /// Set only when building requires resources and ComputeIntegrityChange predicts no
            /// integrity gain for the next hit.
            /// </summary>
            NoResources = 16,
            NoPermission = NoConstructPermission | NoDeconstructPermission
        }

        public delegate void FinishedBuildingDelegate(MyPlayer buildingPlayer, MyDefinitionId blockDefinitionId);

        /// <summary>
        /// Raised on the server from UpdateBlockIntegrity when a single hit brings build integrity
        /// up to MaxIntegrity from below. It is static, so subscribers hear about completions from
        /// every tool instance.
        /// </summary>
        public static event FinishedBuildingDelegate OnFinishedBuilding;

        /// <summary>
        /// Static notifications shared by all instances. Every constructor call replaces them, and
        /// the static network handler SendBuildResultToPlayer_Impl reads
        /// NotEnoughBuildComponentsNotification from here.
        /// </summary>
        public static MyHudNotification DeconstructNotification;
        public static MyHudNotification RepairNotification;
        public static MyHudNotification CannotBuildClaimBlockNotification;
        public static MyHudNotification NotEnoughBuildComponentsNotification;

        /// <summary>
        /// Creates the four denial notifications. They share the same duration, error color,
        /// centered alignment and level, and differ only in text.
        /// </summary>
        public MyBuilderToolBehavior()
        {
            DeconstructNotification = new MyHudNotification(MyMedievalTexts.NotificationDeconstructDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
            RepairNotification = new MyHudNotification(MyMedievalTexts.NotificationBuildDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
            CannotBuildClaimBlockNotification = new MyHudNotification(MyMedievalTexts.NotificationCannotBuildMultipleClaimblocks, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
            NotEnoughBuildComponentsNotification = new MyHudNotification(MyMedievalTexts.NotificationNotEnoughConstructComponents, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
        }

        /// <summary>
        /// Caches the holder's combat component after base initialization has set Holder.
        /// </summary>
        public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            base.Init(holder, item, definition);

            m_combatComponent = Holder.Get<MyCombatComponent>();
        }

        /// <summary>
        /// Resolves the current Target into m_targetBlock, then applies the combat gate. A swing in
        /// progress always rejects the target. A pending wish for combat mode is cancelled in
        /// favour of building only when a valid block is aimed at, and rejects the target
        /// otherwise.
        /// </summary>
        protected override bool ValidateTarget()
        {
            m_targetBlock = GetValidBlock(Target);

            if (m_combatComponent != null)
            {
                if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
                {
                    // Example: IsSwinging false, WantsCombatMode true, valid block. InterruptSwing
                    // is called and validation continues. With IsSwinging true the method returns
                    // false whatever the target is.
                    if (!m_combatComponent.IsSwinging && m_targetBlock.IsValid)
                        m_combatComponent.InterruptSwing();
                    else
                        return false;
                }
            }

            if (!m_targetBlock.IsValid)
                return false;

            return true;
        }

        /// <summary>
        /// Applies the same combat gate as ValidateTarget, using the cached m_targetBlock, before
        /// deferring to the base tool checks. GetIconsStates and GetHintTexts also call it, so the
        /// combat state hides icons and hints.
        /// </summary>
        protected override bool CanUseTool()
        {
            GetValidBlock(Target);

            if (m_combatComponent != null)
            {
                if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
                {
                    if (!m_combatComponent.IsSwinging && m_targetBlock.IsValid)
                        m_combatComponent.InterruptSwing();
                    else
                        return false;
                }
            }

            return base.CanUseTool();
        }

        /// <summary>
        /// Decides whether an action may begin, and returning false cancels it. Both actions need a
        /// valid target, at least one holder inventory and a controlling player. Primary also
        /// checks permission and the claim-block rule, and outside blueprint grids it needs an
        /// incomplete or damaged block and an affordable integrity gain. Secondary is refused on
        /// blueprint grids and without permission.
        /// </summary>
        protected override bool Start(MyHandItemActionEnum action)
        {
            if (!m_targetBlock.IsValid)
                return false;

            IEnumerable<MyInventoryBase> holdersInventories = Holder.Components.GetComponents<MyInventoryBase>();
            if (holdersInventories == null || !holdersInventories.Any())
                return false;

            MyPlayer player = MyPlayers.Static.GetControllingPlayer(Holder);
            if (player == null)
                return false;

            switch (ActiveAction)
            {
                case MyHandItemActionEnum.ActionPrimary:
                    if (!HasPermission(player))
                    {
                        // Denial notifications are added only when the holder is the local
                        // character, so other peers running this check show nothing.
                        if (Holder == MySession.Static.LocalCharacter)
                            MyHud.Notifications.Add(RepairNotification);
                        return false;
                    }
                    if (!CanBuildClaimBlock(m_targetBlock, player))
                    {
                        if (Holder == MySession.Static.LocalCharacter)
                            MyHud.Notifications.Add(CannotBuildClaimBlockNotification);
                        return false;
                    }
                    // Blueprint grids skip the block-state and resource checks here; PrimaryAction
                    // passes the work to the blueprint building group, which reports missing
                    // resources itself.
                    if (IsBlueprintBlock(m_targetBlock))
                        return true;
                    var blockState = m_targetBlock.GridData.Entity.Get<MyGridBuildingComponent>().GetBlockState(m_targetBlock.Block.Id);
                    // A null state means the grid building component has no record for the block.
                    // A fully built, undamaged block leaves nothing for the primary action to do.
                    if (blockState == null || (blockState.IsFullyBuilt && !blockState.HasDamage))
                        return false;

                    Dictionary<MyDefinitionId, int> unneededComponentsForBuild = new Dictionary<MyDefinitionId, int>();
                    // Only the predicted integrity change matters here. Zero means the next hit
                    // would add nothing, for example when the first missing component is not in
                    // any inventory, and this is reported as missing components.
                    if(ComputeIntegrityChange(m_targetBlock, (int)Definition.Efficiency, unneededComponentsForBuild) == 0f)
                    {
                        if (Holder == MySession.Static.LocalCharacter)
                            MyHud.Notifications.Add(NotEnoughBuildComponentsNotification);
                        return false;
                    }
                    break;
                // Deconstruction is refused on blueprint grids before the permission check, so
                // those grids never show the deconstruct denial.
                case MyHandItemActionEnum.ActionSecondary:
                    if (IsBlueprintBlock(m_targetBlock))
                        return false;
                    if (!HasPermission(player))
                    {
                        if (Holder == MySession.Static.LocalCharacter)
                            MyHud.Notifications.Add(DeconstructNotification);
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Admin mode bypasses the area check. Otherwise the Deconstruct area permission at the
        /// cached m_targetBlock position decides, for both building and deconstructing. Callers
        /// must have set m_targetBlock to the block in question first.
        /// </summary>
        private bool HasPermission(MyPlayer player)
        {
            if (MySession.Static.IsAdminModeEnabled(player.Identity.Id))
                return true;
            return MyAreaPermissionSystem.Static.HasPermission(player.Identity.Id, m_targetBlock.BlockWorldPosition, MyPermissionsConstants.Deconstruct);
        }

        /// <summary>
        /// Allows the action unless every condition holds: the target has its own entity, that
        /// entity carries a claim block component, the area at the block's position is known and
        /// claimed, and the ownership system reports no existing claimant for this component.
        /// </summary>
        private bool CanBuildClaimBlock(GridBlockTuple targetBlock, MyPlayer player)
        {
            MyEntity entityOut = null;
            // Blocks without their own entity cannot carry a claim block component, so they are
            // always allowed.
            if (!targetBlock.TryGetBlockEntity(out entityOut))
                return true;

            MyClaimBlockComponent claimblockComponent = entityOut.Get<MyClaimBlockComponent>();
            if (claimblockComponent == null)
                return true;

            MyAreaOwnershipSystem ownershipSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();

            Vector3D blockWorldPostion = targetBlock.GridData.GetBlockWorldMatrix(targetBlock.Block).Translation;
            MyPlanetAreaOwnershipComponent.AreaInfo areaInfo = ownershipSystem.GetAreaInfo(blockWorldPostion);
            // No area info, or an unclaimed area, never restricts construction.
            if (areaInfo == null)
                return true;
            if (areaInfo.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.UnClaimed)
                return true;

            if (!ownershipSystem.ClaimantExists(blockWorldPostion, claimblockComponent))
                return false;

            return true;
        }


        /// <summary>
        /// Runs on every peer. For the local holder it shakes the camera, vertically for primary
        /// and sideways for secondary. When the definition is hardness-limited and the hit material
        /// is harder than the tool, the hit only costs durability, plays an effect and shows a
        /// debug notice. Otherwise only the server continues to change integrity.
        /// </summary>
        protected override void Hit()
        {
            if (!m_targetBlock.IsValid)
                return;

            if (Holder == MySession.Static.LocalCharacter && MyCameraComponent.ActiveCamera != null)
            {
                MyCameraComponent.ActiveCamera.Shake.Start(0.1, 0.025,
                    ActiveAction == MyHandItemActionEnum.ActionPrimary ? Holder.WorldMatrix.Up : Holder.WorldMatrix.Right);
            }
            MyPlayer player = MyPlayers.Static.GetControllingPlayer(Holder);
            if (player == null)
                return;

            // def is the builder tool definition registered through the attribute on this class;
            // it is dereferenced below without a check.
            var def = Definition as MyBuilderToolBehaviorDefinition;

            //check if tool is strong enough
            if (def.HardnessLimited)
            {
                // A hit material with no physical material definition skips the hardness check, so
                // the hit proceeds.
                if (MyDefinitionManager.TryGet<MyPhysicalMaterialDefinition>(Target.HitMaterial, out MyPhysicalMaterialDefinition targetMaterialDef))
                {
                    // Uses the toolhead material when the definition sets one, and otherwise the
                    // item's own physical material.
                    MyPhysicalMaterialDefinition toolMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(Definition.ToolheadMaterial.GetValueOrDefault(Item.GetDefinition().PhysicalMaterial));

                    if (targetMaterialDef.Hardness > toolMaterial.Hardness)
                    {
                        // Durability is changed only on the server. The effect and the debug
                        // notice happen on each peer.
                        if (Sync.IsServer)
                            UpdateDurability(-1);
                        MyDestructionEffectsComponent.PlayEffect(Item.GetDefinition().PhysicalMaterial, Target.HitMaterial, Target.Position, Target.Normal);

                        string blockName = Target.Entity.DisplayNameText;
                        if (Target.Block?.Definition != null)
                        {
                            blockName = Target.Block.Definition.DisplayNameText;
                        }
                        if (Holder == MySession.Static.ControlledEntity)
                            MyHud.Notifications.Add(new MyHudNotificationDebug(string.Format(MyTexts.GetString(MyMedievalTexts.Notification_BuilderTool_HammerTooWeak), blockName), level: MyNotificationLevel.Debug));
                        return;
                    }
                }
            }


            // Integrity changes are server-authoritative; clients stop after the feedback above.
            if (!Sync.IsServer)
                return;

            switch (ActiveAction)
            {
                case MyHandItemActionEnum.ActionPrimary:
                    PrimaryAction(def, player);
                    break;
                case MyHandItemActionEnum.ActionSecondary:
                    SecondaryAction(def, player);
                    break;
            }
        }

        /// <summary>
        /// Blueprint grids hand the hit to the grid's survival blueprint group, which builds with
        /// the tool efficiency, and only a MissingResources result is sent back to the player.
        /// Ordinary blocks are permission-checked again on the server, then the integrity delta and
        /// component list are computed and applied.
        /// </summary>
        private void PrimaryAction(MyBuilderToolBehaviorDefinition def, MyPlayer player)
        {
            if (!m_targetBlock.IsValid)
                return;
            // Blocks whose definition is not buildable are ignored by both actions.
            if (!(m_targetBlock.Block.Definition is MyBuildableBlockDefinition blockDef))
                return;
            if (IsBlueprintBlock(m_targetBlock))
            {
                var blueprintBuildingSystem = m_targetBlock.GridData.Entity.Get<MySurvivalBlueprintBuildingComponent>();
                var blueprintGroup = blueprintBuildingSystem?.GetGroup<MySurvivalBlueprintBuildingGroup>();
                if (blueprintGroup != null)
                {
                    var buildResult = blueprintGroup.Build(Holder, def.Efficiency);
                    if (player != null && buildResult == MySurvivalBlueprintBuildingGroup.BlockBuildingResult.MissingResources)
                    {
                        SendBuildResultToPlayer(buildResult, player);
                    }
                }
                return;
            }

            if (!HasPermission(player))
                return;

            Dictionary<MyDefinitionId, int> requiredComponents = new Dictionary<MyDefinitionId, int>();
            int integrityChange = ComputeIntegrityChange(m_targetBlock, (int)def.Efficiency, requiredComponents);
            UpdateBlockIntegrity(player, m_targetBlock, integrityChange, requiredComponents);
            // Durability drops by one for every server-side hit on an ordinary block, whatever
            // UpdateBlockIntegrity did.
            UpdateDurability(-1);
        }

        /// <summary>
        /// Turns the tool efficiency into a negative delta and applies it. ComputeIntegrityChange
        /// clamps the delta so build integrity stays at or above zero and lists the components to
        /// give back.
        /// </summary>
        private void SecondaryAction(MyBuilderToolBehaviorDefinition builderToolBehaviorDefinition, MyPlayer player)
        {
            if (!m_targetBlock.IsValid)
                return;
            if (!(m_targetBlock.Block.Definition is MyBuildableBlockDefinition blockDef))
                return;
            if (!HasPermission(player))
                return;

            // Example: efficiency 10 without QuickDeconstruct gives -10 * 1/3 = -3.33, which the
            // int cast below truncates to -3.
            float blockIntegrityChange = -builderToolBehaviorDefinition.Efficiency;
            if (!MyAreaPermissionSystem.Static.HasPermission(player.Identity.Id, m_targetBlock.BlockWorldPosition, MyPermissionsConstants.QuickDeconstruct))
                blockIntegrityChange *= SLOW_DECONSTRUCT_MULTI;
            Dictionary<MyDefinitionId, int> returnedComponents = new Dictionary<MyDefinitionId, int>();

            int integrityChange = ComputeIntegrityChange(m_targetBlock, (int)blockIntegrityChange, returnedComponents);
            UpdateBlockIntegrity(player, m_targetBlock, integrityChange, returnedComponents);
            UpdateDurability(-1);
        }

        /// <summary>
        /// Applies an integrity delta on the server. A positive delta first takes the listed
        /// components from the holder when resources are required, then raises actual and build
        /// integrity. A negative delta returns the components and lowers build integrity.
        /// Afterwards, a block at zero build integrity is removed, and threshold crossings fire the
        /// completion or deconstruction events.
        /// </summary>
        private void UpdateBlockIntegrity(MyPlayer buildingPlayer, GridBlockTuple block, int integrityChange, Dictionary<MyDefinitionId, int> items)
        {
            var buildingComponent = block.GridData.Entity.Get<MyGridBuildingComponent>();
            var state = buildingComponent.GetBlockState(block.Block.Id);

            if (state == null)
                return;

            // Snapshot taken before the change; the end of the method compares it with the new
            // value to detect finishing or fully deconstructing the block.
            uint oldIntegrity = state.BuildIntegrity;

            if(integrityChange > 0)
            {
                var typedConfig = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
                bool removeItems = typedConfig.BuildingRequiresResources;
                if (removeItems)
                {
                    IEnumerable<MyInventoryBase> holdersInventories = Holder.Components.GetComponents<MyInventoryBase>();

                    // Checked again because inventories can change between Start and the hit. On
                    // failure nothing changes.
                    if (!HasItems(items, holdersInventories))
                    {
                        if (Holder == MySession.Static.LocalCharacter)
                            MyHud.Notifications.Add(NotEnoughBuildComponentsNotification);
                        return;
                    }

                    // Removes each item across inventories in order. Example: 5 needed, inventory
                    // A holds 3 and B holds 4. A is not above 5, so all 3 are removed and 2
                    // remain. B holds more than 2, so 2 are removed and the loop stops.
                    foreach (var item in items)
                    {
                        int amountToRemove = item.Value;
                        foreach (var inventory in holdersInventories)
                        {
                            var itemAmount = inventory.GetItemAmountFuzzy(item.Key);

                            if (itemAmount > amountToRemove)
                            {
                                var amountRemoved = inventory.RemoveItemsFuzzy(item.Key, amountToRemove);

                                if (!amountRemoved)
                                    continue;
                                amountToRemove = 0;
                                break;
                            }

                            else
                            {
                                var amountRemoved = inventory.RemoveItemsFuzzy(item.Key, itemAmount);
                                if (amountRemoved)
                                    amountToRemove -= itemAmount;
                            }
                        }
                    }
                }
                // Functional state before the change, used to detect the block becoming
                // functional.
                bool isFunctional = state.IsFunctional;

                // Raises actual integrity up to the maximum and never lowers build integrity.
                // Example: build 100/100, actual 40 after damage, delta 30. Actual becomes 70 and
                // build stays 100.
                uint actualIntegrity = (uint)Math.Min(state.ActualIntegrity + integrityChange, state.MaxIntegrity);
                uint newIntegrity = Math.Max(state.BuildIntegrity, actualIntegrity);

                buildingComponent.SetBuildProgressIntegrity(block.Block.Id, newIntegrity, actualIntegrity);

                // When a non-generated block has just become functional, its additional generated
                // blocks are regenerated.
                if(!(block.Block is MyGeneratedBlock) && !isFunctional && state.IsFunctional)
                {
                    var generatorComponent = block.GridData.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
                    if (generatorComponent != null)
                        generatorComponent.Regenerate(block.Block, remove: false);
                }
            }
            else if (integrityChange < 0)
            {
                // Pooled dictionary that collects the components that did not fit into the main
                // inventory; it goes back to the pool after the bag is spawned.
                var notAddedItems = PoolManager.Get<Dictionary<MyDefinitionId, int>>();
                MyInventoryBase holderInventory = Holder.GetInventory(MyCharacterConstants.MainInventory);
                foreach (var item in items)
                {
                    // With no main inventory, every returned component goes to the leftovers.
                    if (holderInventory == null || !holderInventory.AddItemsFuzzy(item.Key, item.Value))
                    {
                        if (notAddedItems.ContainsKey(item.Key))
                            notAddedItems[item.Key] += item.Value;
                        else
                            notAddedItems[item.Key] = item.Value;
                    }
                }
                if (notAddedItems.Count > 0)
                {
                    // Searches for a free spot near the centre of the holder's bounds. If none is
                    // found, no bag is spawned for the leftovers.
                    Vector3D? position = MyEntities.FindFreePlace(Holder.PositionComp.WorldAABB.Center, 0.5f);
                    if(position != null)
                        SpawnLootbag(position.Value, notAddedItems);
                }
                PoolManager.Return<Dictionary<MyDefinitionId, int>>(ref notAddedItems);

                bool isFunctional = state.IsFunctional;

                // Example: build 50, delta -10, new build 40. The floor at zero keeps the uint
                // from going negative.
                uint newIntegrity = (uint)Math.Max(0, state.BuildIntegrity + integrityChange);

                buildingComponent.SetBuildIntegrity(block.Block.Id, newIntegrity);

                // When a non-generated block has just stopped being functional, its generated
                // blocks are removed.
                if (!(block.Block is MyGeneratedBlock) && isFunctional && !state.IsFunctional)
                {
                    var generatorComponent = block.GridData.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
                    if (generatorComponent != null)
                        generatorComponent.Regenerate(block.Block, remove: true);
                }
            }

            // At zero build integrity the block's entity is looked up before RemoveBlock and
            // closed after it.
            if (state.BuildIntegrity == 0)
            {
                MyEntity entityOut = null;
                block.TryGetBlockEntity(out entityOut);

                block.GridData.RemoveBlock(block.Block, close: true);
                entityOut?.Close();
            }

            // Fires only on the hit that brings the block up to maximum. The event name is looked
            // up by the hit material first, then under the NullOrEmpty key as a default. With
            // neither, the method returns and no item event fires.
            if(oldIntegrity < state.BuildIntegrity && state.BuildIntegrity == state.MaxIntegrity)
            {
                OnFinishedBuilding?.Invoke(buildingPlayer, block.Block.DefinitionId);
                if(Definition is MyBuilderToolBehaviorDefinition typedDefinition)
                {
                    if (!typedDefinition.ConstructionEvents.TryGetValue(Target.HitMaterial, out var eventName) &&
                    !typedDefinition.ConstructionEvents.TryGetValue(MyStringHash.NullOrEmpty, out eventName))
                    {
                        return;
                    }
                    GetItemEntity()?.Get<MyComponentEventBus>()?.Invoke(eventName);
                }
                
            }
            else if(oldIntegrity > 0 && state.BuildIntegrity <= 0)
            {

                // Fires when this hit took build integrity from positive to zero, using the same
                // lookup as the construction events.
                if (Definition is MyBuilderToolBehaviorDefinition typedDefinition)
                {
                    if (!typedDefinition.DeconstructionEvents.TryGetValue(Target.HitMaterial, out var eventName) &&
                   !typedDefinition.DeconstructionEvents.TryGetValue(MyStringHash.NullOrEmpty, out eventName))
                    {
                        return;
                    }
                    GetItemEntity()?.Get<MyComponentEventBus>()?.Invoke(eventName);
                }
            }

        }

        /// <summary>
        /// Creates a loot bag from its container definition, fills its inventory with the given
        /// components, places it at position with a default orientation and activates it. If the
        /// definition is missing or the created entity is not a MyEntity, nothing is spawned.
        /// </summary>
        private void SpawnLootbag(Vector3D position, Dictionary<MyDefinitionId, int> remainingItems)
        {
            
            if (!MyDefinitionManager.TryGet<MyContainerDefinition>(MyInventoryItemExtensions.LootBagDefinition, out MyContainerDefinition lootBagDefinition))
                return;
            var bagEntity = Scene.CreateEntity(lootBagDefinition.Id) as MyEntity;

            if (bagEntity == null)
                return;

            MyInventory myInventory = bagEntity.Get<MyInventory>() as MyInventory;

            foreach (var item in remainingItems)
            {
                myInventory.AddItemsFuzzy(item.Key, item.Value);
            }

            MatrixD worldMatrix = MatrixD.CreateWorld(position);
            bagEntity.PositionComp.SetWorldMatrix(worldMatrix);

            Scene.ActivateEntity(bagEntity);
        }

        /// <summary>
        /// Decided by the grid, not the block: every block on a grid that carries a survival
        /// blueprint building component counts.
        /// </summary>
        private static bool IsBlueprintBlock(GridBlockTuple gridBlock)
        {
            return gridBlock.GridData.Entity.Get<MySurvivalBlueprintBuildingComponent>() != null;
        }

        /// <summary>
        /// Turns tool efficiency into the integrity change for one hit and fills items with the
        /// components it costs or returns. The flattened build stack gives each component an equal
        /// slice of integrity up to the critical point, buildPercent. Whole slices reached or left
        /// decide the components. Reaching a slice means installing its component, so construction
        /// stops at the first component the holder cannot afford.
        /// </summary>
        private int ComputeIntegrityChange(GridBlockTuple gridBlockPair, int toolEfiiciency, Dictionary<MyDefinitionId, int> items)
        {
            MyBuildableBlockDefinition blockDef = gridBlockPair.Block.Definition as MyBuildableBlockDefinition;

            // Example: efficiency 20 and BuildMultiplier 1.5 give 30. A negative efficiency keeps
            // its sign.
            int integrityChange = (int)(toolEfiiciency * blockDef.BuildMultiplier);

            var buildStack = blockDef.GetFlattenedBuildStack();
            // Share of the critical integrity covered by each single component in the stack.
            float missingComponentRatio = 1.0f / buildStack.Count;

            var state = gridBlockPair.GridData.Entity.Get<MyGridBuildingComponent>().GetBlockState(gridBlockPair.Block.Id);

            if (state == null)
                return 0;

            uint newIntegrity = 0;

            // Integrity at which every component in the stack is installed. Example: max 100 and
            // ratio 0.9 give 90. Integrity above it needs no components.
            float buildPercent = state.MaxIntegrity * blockDef.CriticalIntegrityRatio;

            // Deconstruction branch. Components whose slices the new build integrity leaves are
            // returned.
            if(integrityChange < 0)
            {
                // Take out items required until the state.BuildIntegrity is below
                newIntegrity = (uint)Math.Max(0, Math.Min(state.BuildIntegrity, state.BuildIntegrity + integrityChange));

                if(items != null)
                {
                    // Example with 3 components and buildPercent 90: build 90 gives ceil(3) = 3
                    // slots and new 50 gives ceil(1.67) = 2, so stack[2] is returned. The uint
                    // difference cast to int gives -40.
                    int newCountRequired = (int)Math.Ceiling(newIntegrity * buildStack.Count / buildPercent);
                    int prevCountRequired = (int)Math.Ceiling(state.BuildIntegrity * buildStack.Count / buildPercent);
                    if (prevCountRequired > buildStack.Count)
                    {
                        prevCountRequired = buildStack.Count;
                    }

                    if (newCountRequired < prevCountRequired)
                    {
                        for (int i = newCountRequired; i < prevCountRequired; i++)
                        {
                            var component = buildStack[i];

                            // A component can name a different item to return than the one it
                            // consumes.
                            MyDefinitionId id = component.ReturnedItem.HasValue ? component.ReturnedItem.Value : component.Id;
                            if (!items.ContainsKey(id))
                                items[id] = 1;
                            else
                                items[id] += 1;
                        }
                    }
                }

                return (int)(newIntegrity - state.BuildIntegrity);
            }
            else
            {
                // Construction branch, measured from actual integrity so that repairs count. The
                // delta is clipped so actual integrity does not pass the maximum.
                newIntegrity = (uint)Math.Min(state.MaxIntegrity, state.ActualIntegrity + integrityChange);

                integrityChange = (int)Math.Min(integrityChange, newIntegrity - state.ActualIntegrity);

                var holderInventories = Holder.Components.GetComponents<MyInventoryBase>();

                if(items != null)
                {
                    int newCountRequired = (int)Math.Ceiling(newIntegrity * buildStack.Count / buildPercent);
                    // Example with 3 components and buildPercent 90: actual 90 and new 100 give
                    // ceil(3.33) = 4, which is clamped to 3. prev is also 3, so finishing above
                    // the critical point needs no components and items stay untouched.
                    int prevCountRequired = (int)Math.Ceiling(state.ActualIntegrity * buildStack.Count / buildPercent);
                    if (newCountRequired > buildStack.Count)
                    {
                        newCountRequired = buildStack.Count;
                    }

                    if (prevCountRequired < newCountRequired)
                    {
                        int lastIndex = prevCountRequired;
                        // Cleared so the dictionary holds only this hit's components. It is added
                        // to one slot at a time, and HasItems checks the running totals so
                        // repeated ids are counted together.
                        items.Clear();

                        for (int i = prevCountRequired; i < newCountRequired; i++)
                        {
                            var id = buildStack[i].Id;
                            if (!items.ContainsKey(id))
                            {
                                items[id] = 1;

                                if(!HasItems(items, holderInventories))
                                {
                                    items.Remove(id);
                                    lastIndex = i - 1;
                                    break;
                                }
                            }
                            else
                            {
                                items[id] += 1;

                                if (!HasItems(items, holderInventories))
                                {
                                    items[id] -= 1;
                                    lastIndex = i - 1;
                                    break;
                                }
                            }
                            lastIndex = i;
                        }

                        // Used when the loop stopped before the end of the stack. Example with 3
                        // components and buildPercent 90: actual 0 and delta 40 need slots 0 and
                        // 1. If slot 1 is unaffordable, lastIndex is 0, so the new integrity is 1
                        // * (1/3) * 90 = 30 and the change is 30. If slot 0 is also unaffordable,
                        // lastIndex is -1 and the change is 0.
                        if (lastIndex + 1 < buildStack.Count)
                        {
                            // 1 = 0.33 = maxInt * 0.33 / maxInt * 0.9
                            //2 =  0.66 = maxInt * 0.66 / maxInt * 0.9
                            //3 = 0.9 = maxInt * 0.9 / maxInt * 0.9
                            newIntegrity = (uint)((lastIndex + 1.0f) * missingComponentRatio * buildPercent);
                            integrityChange = (int)(newIntegrity - state.ActualIntegrity);
                        }
                    }

                }

                return integrityChange;
            }
        }

        /// <summary>
        /// Always true when the session does not require resources. Otherwise each item's count
        /// must be covered by the sum over all inventories. Example: 5 needed, A holds 3 and B
        /// holds 4. 5 - 3 = 2, then 2 - 4 = -2, so the item is covered.
        /// </summary>
        private bool HasItems(Dictionary<MyDefinitionId, int> items, IEnumerable<MyInventoryBase> inventories)
        {
            var typedConfig = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
            bool removeItems = typedConfig.BuildingRequiresResources;
            if (!removeItems)
                return true;
            foreach (var item in items)
            {
                int amountToRemove = item.Value;
                foreach (var inventory in inventories)
                {
                    var itemAmount = inventory.GetItemAmountFuzzy(item.Key);
                    amountToRemove -= itemAmount;
                    if (amountToRemove <= 0)
                        break;
                }

                if (amountToRemove > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves a detection into a grid and block. An entity with a block component yields that
        /// component's grid and block. A grid entity yields its grid and the detected block, with
        /// generated blocks mapped to their parent so the tool acts on the parent. Anything else
        /// yields GridBlockTuple.Null.
        /// </summary>
        private GridBlockTuple GetValidBlock(MyDetectedEntityProperties detectedEntProps)
        {
            if (detectedEntProps.Entity == null)
                return GridBlockTuple.Null;

            var blockComponent = detectedEntProps.Entity.Get<MyBlockComponent>();
            if (blockComponent != null)
                return new GridBlockTuple(blockComponent.GridData, blockComponent.Block);

            var gridComponent = detectedEntProps.Entity.Get<MyGridDataComponent>();
            if (gridComponent == null)
                return GridBlockTuple.Null;

            if (detectedEntProps.Block == null)
                return GridBlockTuple.Null;

            MyBlock block = detectedEntProps.Block;
            if (detectedEntProps.Block is MyGeneratedBlock generatedBlock)
            {
                block = gridComponent.GetBlock(generatedBlock.ParentBlock);
            }

            return new GridBlockTuple(gridComponent, block);
        }

        /// <summary>
        /// Mirrors the invalid-target branch of OnTargetEntityChanged: it hides the HUD block info,
        /// clears the flag and stops the fixed update.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            MyHud.BlockInfo.Visible = false;
            m_targetValid = false;
            MyUpdateComponent.Static.RemoveFixedUpdate(UpdateRealTimeData);
        }

        /// <summary>
        /// Registered as a fixed update only while a valid target is held. It refreshes the HUD
        /// from the cached block each tick, so integrity and inventory counts stay current while
        /// aiming.
        /// </summary>
        [Update(false)]
        private void UpdateRealTimeData()
        {
            UpdateConstructionInfo(m_targetBlock);
        }

        /// <summary>
        /// Compares the old and new target validity so the fixed update is added only when going
        /// from invalid to valid and removed when going from valid to invalid. This keeps the
        /// update from being registered twice while moving between blocks.
        /// </summary>
        protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
        {
            base.OnTargetEntityChanged(myEntityProps);

            bool hasTargettedBlock = m_targetBlock.IsValid;

            var targettedBlock = GetValidBlock(myEntityProps);

            m_targetBlock = targettedBlock;

            if (!targettedBlock.IsValid)
            {
                MyHud.BlockInfo.Visible = false;
                m_targetValid = false;
                MyUpdateComponent.Static.RemoveFixedUpdate(UpdateRealTimeData);
                return;
            }

            if (!hasTargettedBlock)
            {
                MyUpdateComponent.Static.AddFixedUpdate(UpdateRealTimeData);
            }

            m_targetValid = true;
            MyHud.BlockInfo.Visible = true;
            MyHud.BlockInfo.TargetGrid = targettedBlock.GridData.Entity;
            MyHud.BlockInfo.TargetBlock = targettedBlock.Block.Id;

            UpdateConstructionInfo(targettedBlock);
        }

        /// <summary>
        /// Fills the HUD block info with the name, icons, integrity fraction and per-component
        /// mounted and available counts, then recomputes the validity flags. Both callers pass the
        /// value held in m_targetBlock, so reading the definition from the field matches the
        /// parameter.
        /// </summary>
        private void UpdateConstructionInfo(GridBlockTuple targetBlock)
        {
            if (!targetBlock.IsValid)
                return;
            MyBuildableBlockDefinition blockDef = m_targetBlock.Block.Definition as MyBuildableBlockDefinition;
            if (blockDef == null)
            {
                MyHud.BlockInfo.Visible = false;
                return;
            }
            var buildingComponent = targetBlock.GridData.Entity.Get<MyGridBuildingComponent>();

            MyBlockStructuralState blockStructuralState = buildingComponent.GetBlockState(targetBlock.Block.Id);
            if (blockStructuralState == null)
                return;

            IEnumerable<MyInventoryBase> holdersInventories = Holder.Components.GetComponents<MyInventoryBase>();
            // A holder without inventories leaves the HUD and the flags as they were.
            if (!holdersInventories.Any())
                return;

            MyPlayer player = MyPlayers.Static.GetControllingPlayer(Holder);
            if (player == null)
                return;

            MyHud.BlockInfo.Visible = true;
            MyHud.BlockInfo.TargetGrid = targetBlock.GridData.Entity;
            MyHud.BlockInfo.TargetBlock = targetBlock.Block.Id;
            MyHud.BlockInfo.MissingComponentIndex = -1;
            MyHud.BlockInfo.BlockName = targetBlock.Block.Definition.DisplayNameText;
            MyHud.BlockInfo.BlockIcons = targetBlock.Block.Definition.Icons;
            // Actual integrity as a fraction of the maximum, compared below against the critical
            // ratio.
            MyHud.BlockInfo.BlockIntegrity = blockStructuralState.ActualIntegrity / (float)blockStructuralState.MaxIntegrity;

            MyHud.BlockInfo.CriticalIntegrity = blockDef.CriticalIntegrityRatio;

            if (blockDef.Components == null)
                return;

            // Counts entries of Components, not flattened units. Example: 4 entries with ratio 0.9
            // give index 3.
            MyHud.BlockInfo.CriticalComponentIndex = (int)(blockDef.Components.Length * blockDef.CriticalIntegrityRatio);

            var buildStack = blockDef.GetFlattenedBuildStack();
            float normalizedState = blockStructuralState.ActualIntegrity / (blockStructuralState.MaxIntegrity * blockDef.CriticalIntegrityRatio);
            // Example with 6 flattened units, buildPercent 90 and actual 45: the normalized state
            // is 0.5, so 3 units count as mounted.
            int componentsTotalCount = (int)Math.Ceiling(buildStack.Count * normalizedState);

            MyHud.BlockInfo.Components.Clear();
            foreach (var component in blockDef.Components)
            {
                MyVisualDefinitionBase itemDefinition = VRage.Definitions.Inventory.MyInventoryItemDefinition.GetItemOrTagDefinition(component.Id);

                if (itemDefinition != null)
                {
                    MyHudBlockInfo.ComponentInfo info = default(MyHudBlockInfo.ComponentInfo);
                    info.DefinitionId = component.Id;
                    info.ComponentName = itemDefinition.DisplayNameText;
                    info.Icons = itemDefinition.Icons;
                    info.TotalCount = component.Count;
                    // Mounted units fill entries in Components order. Example: with 3 mounted
                    // units, entries A(4) and B(2) show A 3 of 4 and B 0 of 2.
                    if (componentsTotalCount < component.Count)
                    {
                        info.MountedCount = componentsTotalCount;
                        componentsTotalCount = 0;
                    }
                    else
                    {
                        info.MountedCount = component.Count;
                        componentsTotalCount -= component.Count;
                    }
                    if (holdersInventories != null)
                    {
                        info.AvailableAmount = holdersInventories.GetItemAmountCombined(component.Id);
                    }
                    MyHud.BlockInfo.Components.Add(info);
                }
            }

            CalcConstructionReason(targetBlock, holdersInventories);
            // Marks the block fractured when actual integrity is below both the critical ratio and
            // the build fraction. Example: build 100/100, actual 50 and ratio 0.9 give 0.5 < 0.9,
            // so it is fractured. A block under construction with build and actual both at 50 is
            // not.
            if (MyHud.BlockInfo.BlockIntegrity < MathHelper.Min(MyHud.BlockInfo.CriticalIntegrity, (float)blockStructuralState.BuildIntegrity / blockStructuralState.MaxIntegrity))
            {
                string fracturedTranslation = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_FracturedName);
                MyHud.BlockInfo.BlockName = string.Format(fracturedTranslation, MyHud.BlockInfo.BlockName);
            }
        }

        /// <summary>
        /// Rebuilds m_buildingReason for the icons and hints. Its callers have already checked that
        /// the block state exists. Without a controlling player the flags stay None, so no icons or
        /// hints appear.
        /// </summary>
        private void CalcConstructionReason(GridBlockTuple targetBlock, IEnumerable<MyInventoryBase> holdersInventories)
        {
            var targetState = targetBlock.GridData.Entity.Get<MyGridBuildingComponent>().GetBlockState(targetBlock.Block.Id);
            m_buildingReason = BuildingValidityReason.None;

            MyPlayer player = MyPlayers.Static.GetControllingPlayer(Holder);
            if (player == null)
                return;
            // Any build integrity at all makes deconstruction possible.
            if (targetState.BuildIntegrity > 0)
                m_buildingReason |= BuildingValidityReason.Deconstruct;
            if (targetState.BuildIntegrity < targetState.MaxIntegrity || targetState.HasDamage)
            {
                m_buildingReason |= BuildingValidityReason.Construct;

                var typedConfig = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
                bool removeItems = typedConfig.BuildingRequiresResources;


                if (removeItems)
                {
                    Dictionary<MyDefinitionId, int> requiredComponents = new Dictionary<MyDefinitionId, int>();

                    // Uses the same prediction as Start, so the denied icon matches what a primary
                    // action would be refused for.
                    if (ComputeIntegrityChange(targetBlock, (int)Definition.Efficiency, requiredComponents) == 0)
                        m_buildingReason |= BuildingValidityReason.NoResources;
                }

                if(!CanBuildClaimBlock(targetBlock, player))
                {
                    m_buildingReason |= BuildingValidityReason.NoConstructPermission;
                }

            }
            if (!HasPermission(player))
                m_buildingReason |= BuildingValidityReason.NoPermission;

            if (IsBlueprintBlock(targetBlock))
            {
                // Blueprint grids always offer construction and never deconstruction, matching
                // Start.
                m_buildingReason &= ~(BuildingValidityReason.Deconstruct);
                m_buildingReason |= BuildingValidityReason.Construct;
            }
        }

        /// <summary>
        /// Returns null while the tool cannot be used or no valid target is held.
        /// </summary>
        public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            if (!CanUseTool())
                return null;
            if (!m_targetValid)
                return null;

            return GetIconsInternal();
        }

        /// <summary>
        /// Lazy iterator, so the flags are read when the caller enumerates. Full denial shows both
        /// no-permission icons and stops. Otherwise it may yield a per-side denial together with
        /// the normal construct or deconstruct icons.
        /// </summary>
        private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
        {
            if (m_buildingReason != BuildingValidityReason.None)
            {
                if(m_buildingReason.HasFlag(BuildingValidityReason.NoPermission))
                {
                    yield return new MyCrosshairIconInfo(ConstructNoPermissionIcon, MyCrosshairIconInfo.IconPosition.LeftUp);
                    yield return new MyCrosshairIconInfo(DeconstructNoPermissionIcon, MyCrosshairIconInfo.IconPosition.RightUp);
                    yield break;
                }
                if (m_buildingReason.HasFlag(BuildingValidityReason.NoConstructPermission))
                {
                    yield return new MyCrosshairIconInfo(ConstructNoPermissionIcon, MyCrosshairIconInfo.IconPosition.LeftUp);
                }
                if (m_buildingReason.HasFlag(BuildingValidityReason.NoDeconstructPermission))
                {
                    yield return new MyCrosshairIconInfo(DeconstructNoPermissionIcon, MyCrosshairIconInfo.IconPosition.RightUp);
                }
                if (m_buildingReason.HasFlag(BuildingValidityReason.Construct))
                {
                    if (m_buildingReason.HasFlag(BuildingValidityReason.NoResources))
                        yield return new MyCrosshairIconInfo(ConstructDeniedIcon, MyCrosshairIconInfo.IconPosition.LeftUp);
                    else
                        yield return new MyCrosshairIconInfo(ConstructIcon, MyCrosshairIconInfo.IconPosition.LeftUp);
                }
                    
                if (m_buildingReason.HasFlag(BuildingValidityReason.Deconstruct))
                    yield return new MyCrosshairIconInfo(DeconstructIcon, MyCrosshairIconInfo.IconPosition.RightUp);
            }
        }

        /// <summary>
        /// Text counterpart of GetIconsStates: the same gates and flag checks, in the same order,
        /// yield localized hints instead of icons.
        /// </summary>
        public override IEnumerable<string> GetHintTexts()
        {
            if (!CanUseTool())
                yield break;
            if (!m_targetValid)
                yield break;

            if (m_buildingReason != BuildingValidityReason.None)
            {
                if (m_buildingReason.HasFlag(BuildingValidityReason.NoPermission))
                {
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_NoPermission);
                    yield break;
                }
                if (m_buildingReason.HasFlag(BuildingValidityReason.NoConstructPermission))
                {
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_NoConstructPermission);
                }
                if (m_buildingReason.HasFlag(BuildingValidityReason.NoDeconstructPermission))
                {
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_NoDeconstructPermission);

                }
                if(m_buildingReason.HasFlag(BuildingValidityReason.Construct))
                {
                    if (m_buildingReason.HasFlag(BuildingValidityReason.NoResources))
                        yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_ConstructNoResources);
                    else
                        yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_Construct);
                }
                    
                if (m_buildingReason.HasFlag(BuildingValidityReason.Deconstruct))
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_BuilderToolBehavior_Deconstruct);

            }
        }

        /// <summary>
        /// Send information about failed building validation to player
        /// </summary>
        private void SendBuildResultToPlayer(MySurvivalBlueprintBuildingGroup.BlockBuildingResult buildResult, MyPlayer player)
        {
            // Sends only if the player has a known network client; the event is addressed to that
            // client's endpoint.
            Sandbox.Engine.Multiplayer.MyNetworkClient client;
            if (Sync.Clients.TryGetClient(player, out client))
            {
                MyMultiplayer.RaiseStaticEvent(x => SendBuildResultToPlayer_Impl, buildResult, client.Endpoint);
            }
        }

        /// <summary>
        /// Run this on client who is building to show missing resources.
        /// </summary>
        [Event, Reliable, Client]
        private static void SendBuildResultToPlayer_Impl(MySurvivalBlueprintBuildingGroup.BlockBuildingResult buildResult)
        {
            // Results other than MissingResources are ignored on the client.
            if (buildResult == MySurvivalBlueprintBuildingGroup.BlockBuildingResult.MissingResources)
            {
                MyHud.Notifications.Add(NotEnoughBuildComponentsNotification);
            }
        }
    }
}
