/*
 * Drives a hand-held mining tool on voxel maps: it decides whether the tool may be used, reacts to
 * hits, and shows crosshair icons and hints. Init caches the mining distance, the ore mining
 * definition and the combat component; Activate fetches the holder's main inventory, which
 * CollectAmount fills and Deactivate clears. Hit reads the voxel material at the target, takes
 * durability and, for the local character, sends a cut request to the server. While a voxel is
 * targeted, ValidateVoxel repeatedly refreshes the target and a validity state, which
 * GetIconsStates and GetHintTexts turn into an icon and a hint.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Definitions;
using Sandbox.Definitions.Equipment;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Definitions;
using VRage.Definitions.Engine;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Voxels;
using VRage.GUI.Crosshair;
using VRage.Input.Devices.Mouse;
using VRage.Library;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems;
using VRage.Voxels;
using VRageMath;
using VRage.Utils;
using Medieval.Constants;
using Medieval.Definitions.Tools;
using Sandbox.Engine.Voxels.Shape;
using Medieval.Entities.Components.Combat;

namespace Medieval.GameSystems.Tools
{
    /// <summary>
    /// <see cref="MyToolBehaviorBase"/> implementation for miner tool.
    /// </summary>
    [MyHandItemBehavior(typeof(MyObjectBuilder_MinerToolBehaviorDefinition))]
    [StaticEventOwner]
    public partial class MyMinerToolBehavior : MyToolBehaviorBase
    {
        /// <summary>
        /// Tool behavior definition as <see cref="MyMinerToolBehaviorDefinition"/>.
        /// </summary>
        protected new MyMinerToolBehaviorDefinition Definition => base.Definition as MyMinerToolBehaviorDefinition;

        /// <summary>
        /// Maps voxel material indices to mining entries; Hit and ValidateVoxel use it to decide
        /// whether a material can be mined, and CollectAmount uses it to pay out items.
        /// </summary>
        protected MyVoxelMiningDefinition m_oreMiningDefinition;
        /// <summary>
        /// Set on Activate and null after Deactivate; ore from server cuts is added here.
        /// </summary>
        protected MyInventoryBase m_holdersInventory;

        private MyCombatComponent m_combatComponent;
        private MyPlanet m_targetPlanet;
        /// <summary>
        /// Kept squared so GetVoxelMaterial can compare squared distances without a square root.
        /// </summary>
        private float m_miningDistanceSquared;
        private TimeSpan m_lastMiningTime;
        private int m_hitCount;
        /// <summary>
        /// Vector3D.MaxValue marks that no hit has been recorded yet; GetVoxelMaterial replaces it
        /// with the first position it sees.
        /// </summary>
        private Vector3D m_lastHitPosition = Vector3D.MaxValue;
        public static MyHudNotification MiningDeniedNotification;
        public static MyHudNotification MiningWrongToolNotification;

        public MyMinerToolBehavior()
        {
            // Both notifications are static but recreated by every new instance, so the most
            // recently constructed behavior's objects are the ones shown.
            MiningDeniedNotification = new MyHudNotification(MyMedievalTexts.NotificationMiningDenied,
                2500, null, (Vector4)MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
            MiningWrongToolNotification = new MyHudNotification(MyMedievalTexts.NotificationMiningWrongTool,
                2500, null, (Vector4)MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
        }

        public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            base.Init(holder, item, definition);

            var def = (MyMinerToolBehaviorDefinition)definition;
            m_miningDistanceSquared = def.MiningDistance * def.MiningDistance;
            m_oreMiningDefinition = MyDefinitionManager.Get<MyVoxelMiningDefinition>(def.Mining);
            // Null for a holder without combat; both validation methods then skip the combat rule.
            m_combatComponent = Holder.Get<MyCombatComponent>();
        }

        protected override bool ValidateTarget()
        {
            var validTarget = Target.Entity is MyVoxelBase;

            // Miner Tool behaviour is being used in combat mode, return false or exit it
            if (m_combatComponent != null)
            {
                // A swing under way blocks the tool. If combat mode is only wanted and the target
                // is a voxel, the pending swing is interrupted and mining proceeds; with a
                // non-voxel target the tool is refused.
                if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
                {
                    // Miner hand tool actions are always of miner type so interrupt swinging only if we hit a voxel
                    if (!m_combatComponent.IsSwinging && validTarget)
                    {
                        m_combatComponent.InterruptSwing();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return validTarget;
        }

        protected override bool CanUseTool()
        {
            var validTarget = Target.Entity is MyVoxelBase;

            // Miner Tool behaviour is being used in combat mode, return false or exit it
            if (m_combatComponent != null)
            {
                // Same combat rule as ValidateTarget; because GetIconsInternal and GetHintTexts
                // also call this, querying icons or hints can interrupt a pending swing.
                if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
                {
                    if (!m_combatComponent.IsSwinging && validTarget)
                    {
                        m_combatComponent.InterruptSwing();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Reached only when combat does not block; the base class decides the rest.
            return base.CanUseTool();
        }

        /// <summary>
        /// Tertiary is never handled by this tool. Other actions need a target and a controlling
        /// player, and the permission check may show the denied notification.
        /// </summary>
        protected override bool Start(MyHandItemActionEnum action)
        {
            if (action == MyHandItemActionEnum.Tertiary)
                return false;

            // Target may be null locally: for example, Miner Behavior tick was requested by netcode (Hit on Server),
            // but crosshair target hadn't been updated in time on the Client? If targeting is inconsistent this can
            // by achieved by pressing 'Voxel dig' icon on the top of the targeting bar.
            if (Target.Entity == null)
                return false;

            var controllingPlayer = MyPlayers.Static.GetControllingPlayer(Holder);
            if (controllingPlayer == null)
                return false;

            return DetermineMinePermission(controllingPlayer);
        }

        protected override void Hit()
        {
            // A hit can arrive after the target or equipment changed, so each precondition is
            // checked again and the hit is silently dropped if any fails.
            if (Target.Entity == null || !(Target.Entity is MyVoxelBase))
                return;

            if (Holder.MarkedForClose)
                return;

            // Only if this behavior is still equipped
            var handItems = Holder.Components.Get<MyCharacterHandItemsComponent>();
            if (handItems == null)
                return;

            // The item must still be in one of the holder's hands.
            if (handItems.MainHand != Item && handItems.OffHand != Item)
                return;

            ProfilerShort.Begin("MyMinerTool::Hit");
            try
            {
                // Material lookup and the cut request use the root voxel, which is what
                // DoOperationServer compares against.
                MyVoxelBase rootVoxel = (MyVoxelBase)Target.Entity;
                rootVoxel = rootVoxel.RootVoxel;
                if (rootVoxel.MarkedForClose)
                    return;

                // Screen shaking for local character only.
                if (Holder == MySession.Static.LocalCharacter && MyCameraComponent.ActiveCamera != null)
                {
                    MyCameraComponent.ActiveCamera.Shake.Start(0.1, 0.025, Holder.WorldMatrix.Up);
                }

                // Check if still pointing at voxel map and not something else (check should be irrelevant because of code above)
                MyVoxelMaterialDefinition voxelMaterial = GetVoxelMaterial(rootVoxel, Target.Position);

                // Permission check happen in TryStart. No need to perform them here.
                MyVoxelMiningDefinition.MiningEntry miningEntry;
                // A material with no entry in the ore mining definition counts as the wrong tool
                // and produces no cut.
                if (voxelMaterial != null && m_oreMiningDefinition.MiningEntries.TryGetValue((int)voxelMaterial.Index, out miningEntry))
                {
                    m_lastHitPosition = Target.Position;
                    ++m_hitCount;

                    // Tool takes durability damage
                    MyPhysicalMaterialDefinition toolMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(Item.GetDefinition().PhysicalMaterial, throwOnNotFound: false);
                    // Durability drops by the loss for this tool material against this voxel
                    // material; the material lookup is told not to throw when it is missing.
                    UpdateDurability(-MyDurabilityHelper.GetDurabilityLoss(toolMaterial, voxelMaterial));

                    // Send mine call
                    if (Holder == MySession.Static.LocalCharacter)
                    {
                        // Only the local character sends the request, so one hit yields one server
                        // request; the visible cut comes from the server's broadcast.
                        CalculateCoords(rootVoxel, Target.Position, out var localPos);

                        // The primary action collects ore; any other action cuts without
                        // collecting.
                        MyMultiplayer.RaiseStaticEvent<OperationServer>(x => DoOperationServer, OperationServer.CreateCut(
                            Holder.EntityId,
                            rootVoxel.EntityId,
                            localPos,
                            ActiveAction == MyHandItemActionEnum.Primary));
                    }

                    m_hitCount = 0;
                }
                else
                {
                    if (Holder == MySession.Static.LocalCharacter)
                    {
                        MyHandItemDefinition itemDefinition = Item.GetDefinition();
                        // Falls back to a literal name when the item has no definition.
                        MiningWrongToolNotification.SetTextFormatArguments(itemDefinition != null ? itemDefinition.DisplayNameText : "UNKNOWN");
                        MyHud.Notifications.Add(MiningWrongToolNotification);
                    }
                }
            }
            finally
            {
                ProfilerShort.End();
            }
        }

        /// <summary>
        /// Converts a world hit into map-local space and adds half the map size, so the result is
        /// measured from the map's minimum corner; DoOperationServer reverses this with
        /// WorldMatrix.
        /// </summary>
        private static void CalculateCoords(MyVoxelBase target, Vector3D targetPosition, out Vector3 localPos)
        {
            // Move to the center of voxel map
            MatrixD matrix = target.PositionComp.WorldMatrixInvScaled;
            Vector3D localCenterD;
            Vector3D.TransformNoProjection(ref targetPosition, ref matrix, out localCenterD);
            localPos = (Vector3)(localCenterD + target.SizeInMetresHalf);
        }

        /// <summary>
        /// Also tracks hits: the first call seeds m_lastHitPosition, and a hit farther than
        /// MiningDistance from the last recorded one resets m_hitCount.
        /// </summary>
        private MyVoxelMaterialDefinition GetVoxelMaterial(MyVoxelBase voxelBase, Vector3D hitPos)
        {
            if (m_lastHitPosition == Vector3D.MaxValue)
            {
                m_lastHitPosition = hitPos;
            }

            if ((hitPos - m_lastHitPosition).LengthSquared() > m_miningDistanceSquared)
            {
                m_hitCount = 0;
            }

            Vector3D localCoord;
            MatrixD entityMatrix = voxelBase.PositionComp.WorldMatrixInvScaled;
            Vector3D.TransformNoProjection(ref hitPos, ref entityMatrix, out localCoord);
            // Local coordinates are centred on the map, so adding half the size (Size >> 1) and
            // StorageMin gives the storage voxel index. Example: Size 64, StorageMin 0 and local
            // (3, -2, 0) give (35, 30, 32).
            Vector3I voxelCoord = voxelBase.StorageMin + new Vector3I(localCoord) + (voxelBase.Size >> 1);

            StorageData.Resize(Vector3I.One);
            // Reads only that single voxel's material at LOD 0 into the shared buffer, overwriting
            // its previous contents.
            voxelBase.Storage.ReadRange(StorageData, MyStorageDataTypeFlags.Material, 0, ref voxelCoord, ref voxelCoord);

            byte material = StorageData.Material(0);
            // Callers treat a null result as not minable.
            var mat = MyVoxelMaterialDefinition.Get(material);
            return mat;
        }

        /// <summary>
        /// Used by DoOperationServer at the server-computed world position. With no area permission
        /// system every position is allowed; with no controlling player or identity it is denied.
        /// </summary>
        private bool HasMinePermissionAt(Vector3D worldPosition)
        {
            if (MyAreaPermissionSystem.Static == null)
                return true;

            var player = MyPlayers.Static.GetControllingPlayer(Holder);
            if (player == null || player.Identity == null)
                return false;

            return MyAreaPermissionSystem.Static.HasPermission(player.Identity.Id, worldPosition, MyPermissionsConstants.Mining);
        }

        /// <summary>
        /// Same rule as HasMinePermissionAt but checked at Target.Position, and a denial shows the
        /// HUD notification for the local character.
        /// </summary>
        private bool DetermineMinePermission(MyPlayer player)
        {
            // Logic for checking area permission only if AreaPermissionSystem usage is turned on.
            if (MyAreaPermissionSystem.Static == null)
                return true;

            if (player == null || player.Identity == null)
                return false;

            // Check for area ownership based mining permission.
            if (!MyAreaPermissionSystem.Static.HasPermission(player.Identity.Id, Target.Position, MyPermissionsConstants.Mining))
            {
                // Show hud notification that miner tool can't be used here for local player
                if (Holder == MySession.Static.LocalCharacter)
                {
                     MyHud.Notifications.Add(MiningDeniedNotification);
                }
                return false;
            }
            return true;
        }

        public override void Activate()
        {
            base.Activate();

            m_targetPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(Holder.PositionComp.GetPosition());

            if (Holder != null)
            {
                // CollectAmount relies on this being set before a collecting cut reaches the
                // server behavior.
                m_holdersInventory = Holder.GetInventory(MyCharacterConstants.MainInventory);
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            m_holdersInventory = null;
            m_targetValidIcon = false;
            // Stops the repeated target validation and hides the mining icon once the tool is put
            // away.
            MyUpdateComponent.Static.RemoveFromUpdate(ValidateVoxel);
        }

        /// <summary>
        /// A voxel target turns on the mining icon and schedules ValidateVoxel; any other target
        /// turns both off.
        /// </summary>
        protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
        {
            if (myEntityProps.Entity is MyVoxelBase)
            {
                m_targetValidIcon = true;
                MyUpdateComponent.Static.AddForUpdate(ValidateVoxel, 100);
            }
            else
            {
                m_targetValidIcon = false;
                MyUpdateComponent.Static.RemoveFromUpdate(ValidateVoxel);
            }
        }

        [Update(20, true)]
        void ValidateVoxel(long time)
        {
            if (!m_targetValidIcon)
                return;

            Target = TargetingComponent.Detected;

            var targetEntity = Target.Entity as MyVoxelBase;

            if (targetEntity == null)
                return;

            // Starts as Ok and is downgraded: Invalid with no controlling player, NoPermission
            // when the area denies mining, and Invalid when the material has no mining entry.
            m_targetTypeValidIcon = TargetValidityType.Ok;

            var controllingPlayer = MyPlayers.Static.GetControllingPlayer(Holder);

            if (controllingPlayer == null)
            {
                m_targetTypeValidIcon = TargetValidityType.Invalid;
                return;
            }

            // When mining is denied, DetermineMinePermission adds the denied notification for the
            // local character on each run.
            if (!DetermineMinePermission(controllingPlayer))
            {
                m_targetTypeValidIcon = TargetValidityType.NoPermission;
                return;
            }

            // This call also updates the hit tracking that Hit uses.
            var voxelMaterial = GetVoxelMaterial(targetEntity, Target.Position);

            // Permission check happen in TryStart. No need to perform them here.
            if (voxelMaterial == null || !m_oreMiningDefinition.MiningEntries.ContainsKey((int)voxelMaterial.Index))
            {
                m_targetTypeValidIcon = TargetValidityType.Invalid;
            }
        }

        /// <summary>
        /// While a voxel is targeted, the mining icons replace the base icons.
        /// </summary>
        public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            if (m_targetValidIcon)
                return GetIconsInternal();

            return base.GetIconsStates();
        }

        /// <summary>
        /// Icon names hashed once; the validity state picks one of the three.
        /// </summary>
        private readonly MyStringHash MineIcon = MyStringHash.GetOrCompute("Mining");
        private readonly MyStringHash MineDeniedIcon = MyStringHash.GetOrCompute("Mining_denied");
        private readonly MyStringHash MineNoPermissionIcon = MyStringHash.GetOrCompute("Mining_no_permission");

        enum TargetValidityType
        {
            Ok,
            NoPermission,
            Invalid
        }

        /// <summary>
        /// Written by ValidateVoxel and read by GetIconsInternal and GetHintTexts.
        /// </summary>
        TargetValidityType m_targetTypeValidIcon;

        /// <summary>
        /// True while a voxel is targeted; set in OnTargetEntityChanged and cleared on Deactivate.
        /// </summary>
        bool m_targetValidIcon;

        /// <summary>
        /// Yields nothing when the tool cannot be used, otherwise exactly one icon; Invalid falls
        /// through to the denied icon.
        /// </summary>
        private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
        {
            if (!CanUseTool())
                yield break;

            switch (m_targetTypeValidIcon)
            {
                case TargetValidityType.Ok:
                    yield return new MyCrosshairIconInfo(MineIcon, MyCrosshairIconInfo.IconPosition.Bottom);
                    break;

                case TargetValidityType.NoPermission:
                    yield return new MyCrosshairIconInfo(MineNoPermissionIcon, MyCrosshairIconInfo.IconPosition.Bottom);
                    break;

                default:
                    yield return new MyCrosshairIconInfo(MineDeniedIcon, MyCrosshairIconInfo.IconPosition.Bottom);
                    break;
            }
        }

        /// <summary>
        /// Mirrors GetIconsInternal with the same state-to-text mapping, but checks
        /// m_targetValidIcon itself.
        /// </summary>
        public override IEnumerable<string> GetHintTexts()
        {
            if (!CanUseTool())
                yield break;

            if (!m_targetValidIcon)
                yield break;

            switch (m_targetTypeValidIcon)
            {
                case TargetValidityType.Ok:
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_MinerToolBehavior_OK);
                    break;

                case TargetValidityType.NoPermission:
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_MinerToolBehavior_NoPermission);
                    break;

                default:
                    yield return MyTexts.GetString(MyMedievalTexts.Notification_MinerToolBehavior_Default);
                    break;
            }
        }
    }
}
