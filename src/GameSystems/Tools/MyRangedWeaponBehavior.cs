/*
 * Runs a held ranged weapon: it loads a projectile from the holder's main inventory, charges stat
 * costs for reloading, aims from the local character's head and fires through networked events.
 * Primary input calls Shoot, which plays client animations and schedules ShootProjectile after
 * ShootTime. ShootProjectile computes the aim and raises InvokeShoot_Server, which checks the
 * loaded projectile, adds movement spread, spawns the projectile, consumes ammo and durability,
 * mirrors the shot with InvokeShoot_Clients and schedules the next TryStartReload. Reloading runs
 * only on the server: TryStartReload schedules Reload, and ReloadFinished mirrors the result to
 * clients. The shared ReloadState records whether a projectile is loaded, whether a reload is
 * pending and why the last attempt failed.
 */
using System;
using System.Collections.Generic;
using Sandbox.Engine.Physics;
using Sandbox.Entities.Components;
using Sandbox.Definitions.Equipment;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics.GUI;
using Medieval.Entities.Components.Combat;
using Medieval.GameSystems.Combat;
using Medieval.Definitions.Inventory;
using VRage.Components.Entity.Camera;
using VRage.Components.Physics;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Utils;
using VRage;
using VRage.Engine;
using VRage.Entities.Gravity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.ModAPI;
using VRage.GUI.Crosshair;
using VRage.Library.Collections;
using Sandbox.Game.GameSystems;
using Medieval.Constants;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.World;
using VRage.Entities;
using VRage.Serialization;
using VRage.Collections;
using VRage.Components;
using VRage.Voxels;
using VRageMath;
using VRageRender;
using VRage.Scene;
using Sandbox.Game.EntityComponents;
using VRage.Systems;
using Medieval.Inventory;
using Medieval.Definitions.Combat;
using VRage.Game.Models;
using Sandbox.Game.SessionComponents;

namespace Medieval.GameSystems.Tools
{
    /// <summary>
    /// The static network events below reach the instance through GetEquippedRangedWeaponBehavior,
    /// using the holder's entity id rather than a reference to this object.
    /// </summary>
    [MyHandItemBehavior(typeof(global::ObjectBuilders.Definitions.Tools.MyObjectBuilder_RangedWeaponBehaviorDefinition), runsServerSide: true)]
    [StaticEventOwner] // See TryStartReload
    public class MyRangedWeaponBehavior : MyHandItemBehaviorBase
    {
        #region Fields

        /// <summary>
        /// These notifications are built once in Init. Only the local character's HUD shows them,
        /// from Shoot and ReloadFinished.
        /// </summary>
        private MyHudNotification m_noRunningError, m_noAmmoError, m_outOfStamina;

        /// <summary>
        /// Ammo comes from the holder's main inventory. Its ContentsChanged event is subscribed
        /// only between Activate and Deactivate.
        /// </summary>
        private MyInventoryBase m_inventory;
        /// <summary>
        /// This is null when Init receives a definition of another type. CanAffordReload and Shoot
        /// check for that; the other paths assume it is set.
        /// </summary>
        private MyRangedWeaponBehaviorDefinition m_definition;
        private MyCharacterSoundComponent m_soundComponent;
        private MyEntityEquipmentComponent m_equipment;

        MyCharacterMovementComponent m_movementComp;

        /// <summary>
        /// The raycast buffer is created lazily in UpdateLogicalPosition and cleared before each
        /// cast, so aiming reuses one list.
        /// </summary>
        private List<MyPhysicsSandbox.HitInfo> m_raycastList;

        MyCombatComponent m_combat;

        /// <summary>
        /// Toggled by the TARGET action. m_oldCamera holds the camera to restore when the ironsight
        /// is turned off.
        /// </summary>
        private bool m_ironsightEnabled = false;
        private MyCameraComponent m_oldCamera;

        /// <summary>
        /// ReloadState is a class, so its fields can be assigned through this readonly field, and
        /// the static event handlers change the same object.
        /// </summary>
        private readonly ReloadState m_reloadState = new ReloadState();
        /// <summary>
        /// Movement tracking for spread. PositionComp_OnPositionChanged updates m_lastPos on every
        /// move; it updates m_lastMovement and m_currentDeviationRatio only when a step exceeds
        /// 0.02.
        /// </summary>
        private VRageMath.Vector3D m_lastPos;
        private TimeSpan m_lastMovement;
        private float m_currentDeviationRatio;

        /// <summary>
        /// TryStartReload refuses while this is false, so retries scheduled before Deactivate do
        /// nothing afterwards.
        /// </summary>
        private bool m_behaviorIsActive;

        MyStringHash STR_ID_FOV_IRONSIGHT = MyStringHash.GetOrCompute("FOV_Ironsight");

        #endregion

        #region Init

        public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            base.Init(holder, item, definition);

            m_definition = definition as MyRangedWeaponBehaviorDefinition;

            m_soundComponent = Holder.Components.Get<MyCharacterSoundComponent>();
            m_equipment = Holder.Components.Get<MyEntityEquipmentComponent>();

            m_movementComp = Holder.Get<MyCharacterMovementComponent>();

            m_combat = Holder.Get<MyCombatComponent>();

            m_inventory = Holder.GetInventory(MyCharacterConstants.MainInventory);

            m_noRunningError = new MyHudNotification(MyMedievalTexts.Crossbow_NoRunning, 2500, MyGuiConstants.DEFAULT_FONT, MyGuiConstants.NOTIFICATION_COLOR_ERROR, level: MyNotificationLevel.Normal);

            m_noAmmoError = new MyHudNotification(MyCommonTexts.OutOfAmmo, 2500, MyGuiConstants.DEFAULT_FONT, MyGuiConstants.NOTIFICATION_COLOR_ERROR, level: MyNotificationLevel.Normal);
            // The item's display name fills the out-of-ammo text.
            m_noAmmoError.SetTextFormatArguments(item.GetDefinition().DisplayNameText);

            m_outOfStamina = new MyHudNotification(MyMedievalTexts.NotificationNoStaminaToReload, 2500, MyGuiConstants.DEFAULT_FONT, MyGuiConstants.NOTIFICATION_COLOR_ERROR, level: MyNotificationLevel.Normal);
            // The default stamina stat name fills the no-stamina message.
            m_outOfStamina.SetTextFormatArguments(MyEntityStaminaExtensions.DefaultStatStamina);

            // Init resets the reload state, so the weapon always starts unloaded with no failure
            // reason pending.
            m_reloadState.IsReloading = false;
            m_reloadState.LoadedProjectile = null;
            m_reloadState.ReloadSituation = ReloadSituation.Ok;
        }

        #endregion

        /// <summary>
        /// Returning false rejects any secondary item alongside this weapon.
        /// </summary>
        public override bool SetSecondary(MyHandItem secondaryItem, MyHandItemBehaviorDefinition secondaryDefinition)
        {
            return false;
        }

        public override bool SetTarget()
        {
            return true;
        }

        #region Start, End, Activate, Deactivate

        /// <summary>
        /// PRIMARY fires and TARGET toggles the ironsight. Every other action is ignored, and the
        /// response is always the default.
        /// </summary>
        public override StartActionResponse StartAction(MyHandItemActionEnum action)
        {
            if (action == MyHandItemActionEnum.PRIMARY)
                Shoot();
            else if (action == MyHandItemActionEnum.TARGET)
                SetIronsight(!m_ironsightEnabled);

            return default(StartActionResponse);
        }

        public override void EndAction(MyHandItemActionEnum action)
        {

        }

        public override void Activate()
        {
            m_behaviorIsActive = true;

            // Only the local character's weapon drives the HUD crosshair through GetIconsStates.
            if (Holder == MySession.Static.LocalCharacter)
                MyHud.Crosshair.AddForUpdate(this, false);

            m_inventory.ContentsChanged += OnInventoryContentsChanged;
            if (MyHitReportingComponent.Static != null)
                MyHitReportingComponent.Static.HitReportingSound = Definition.HitReportingSound;

            // Subscribing to each reload-cost stat lets OnStatChanged retry a reload that failed
            // for lack of stamina once the stat changes.
            if (m_statComponent != null)
            {
                // Only start reload events if stat gets better again.
                foreach (MyActionCost actionCost in m_definition.ReloadCost)
                {
                    MyEntityStat stat = null;
                    if (m_statComponent.TryGetStat(actionCost.Stat, out stat) && stat != null)
                        stat.OnValueChanged += OnStatChanged;
                }
            }
            // This must come after m_behaviorIsActive is set above, or TryStartReload returns
            // false at once.
            TryStartReload();

            // Position changes feed the movement spread used by ComputeDeviationRatio.
            Holder.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;
            if (Holder == MySession.Static.LocalCharacter)
                MyUpdateComponent.Static.AddFixedUpdate(DrawTargetingInformation);

            if (m_movementComp != null)
                m_movementComp.OnMovementStateChanged += OnMovementStateChanged;
        }

        /// <summary>
        /// Deactivate undoes the subscriptions made in Activate and cancels any pending reload, so
        /// a later Activate starts cleanly.
        /// </summary>
        public override void Deactivate()
        {
            MyUpdateComponent.Static.RemoveFixedUpdate(DrawTargetingInformation);
            if (Holder.PositionComp != null)
                Holder.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;

            // Turning the ironsight off removes its stat effect and restores the saved camera for
            // the player entity.
            SetIronsight(false);
            if (m_statComponent != null)
            {
                // Removes the reload effect in case the weapon is put away mid-reload, when Reload
                // would never remove it.
                if (m_definition.ReloadEffect.HasValue)
                    m_statComponent.RemoveEffect(m_definition.ReloadEffect.Value);

                // Only start reload events if stat gets better again.
                foreach (MyActionCost actionCost in m_definition.ReloadCost)
                {
                    MyEntityStat stat = null;
                    if (m_statComponent.TryGetStat(actionCost.Stat, out stat) && stat != null)
                        stat.OnValueChanged -= OnStatChanged;
                }

                // After this, every stat check in this class treats the holder as having no stat
                // component until the field is assigned again.
                m_statComponent = null;
            }
            if (Holder == MySession.Static.LocalCharacter)
                MyHud.Crosshair.ResetToDefault();
            if (m_reloadState.IsReloading)
            {
                MySession.Static.GameUpdateScheduler.RemoveScheduledUpdate(Reload);
                m_reloadState.IsReloading = false;
            }
            m_inventory.ContentsChanged -= OnInventoryContentsChanged;
            if (MyHitReportingComponent.Static != null)
                MyHitReportingComponent.Static.HitReportingSound = MyStringHash.NullOrEmpty;

            if (m_movementComp != null)
                m_movementComp.OnMovementStateChanged -= OnMovementStateChanged;

            m_behaviorIsActive = false;
        }

        #endregion

        /// <summary>
        /// Debug drawing runs only while a projectile is loaded and
        /// MyCombatComponent.DebugDrawRayHit is on. It steps the flight in 1/60 s increments for up
        /// to 15 simulated seconds (about 900 steps), drawing red segments. It stops at the first
        /// hit on anything but the holder and marks that hit with a sphere.
        /// </summary>
        [FixedUpdate(false)]
        private void DrawTargetingInformation()
        {
            if (m_reloadState.LoadedProjectile == null || !MyCombatComponent.DebugDrawRayHit)
                return;

            MyProjectileItemDefinition ammoDefinition = m_reloadState.LoadedProjectile.GetDefinition();
            float shootVelocity = m_definition.ShootVelocity;
            float startVelocity = ammoDefinition.Ammo.DesiredSpeed;
            float velocityMutliplier = ammoDefinition.Ammo.DragMultiplier;

            float deltaTime = 1f / 60f;
            VRageMath.Vector3D startPos, direction;
            if (UpdateLogicalPosition(out startPos, out direction))
            {
                VRageMath.Vector3D position = startPos;
                MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
                VRageMath.Vector3D gravity = closestPlanet != null ? closestPlanet.GetPosition() : Vector3D.Zero;
                VRageMath.Vector3D shotVelocity = direction * shootVelocity;
                // The start speed adds the weapon's ShootVelocity to the ammo's DesiredSpeed. For
                // example, 50 and 10 give 60 units per second along the aim.
                VRageMath.Vector3D projectileVelocity = shotVelocity + direction * startVelocity;

                for (float i = 0; i < 15f; i += deltaTime)
                {
                    VRageMath.Vector3D oldPos = position;
                    position += projectileVelocity * deltaTime;
                    // Each step multiplies the velocity by DragMultiplier. Gravity at the new
                    // point, scaled by GravityMultiplier, is added only when that multiplier is
                    // non-zero.
                    projectileVelocity *= velocityMutliplier;

                    if (ammoDefinition.Ammo.GravityMultiplier != 0f)
                    {
                        VRageMath.Vector3 newVelocity = MyGravityProviderSystem.CalculateTotalGravityInPoint(position);
                        projectileVelocity += newVelocity * ammoDefinition.Ammo.GravityMultiplier;
                    }

                    MyRenderProxy.DebugDrawLine3D(oldPos, position, Color.Red, Color.Red, depthRead: true);
                    VRageMath.Vector3D intersectionDirection = position - oldPos;
                    // The ray reaches three step lengths past the new position, so a surface just
                    // ahead of the segment still counts as a hit.
                    MyPhysicsSandbox.HitInfo? raycast = MyPhysicsSandbox.CastRay(oldPos, (position + intersectionDirection * 3), raycastCollisionFilterLayer: 0);
                    if (raycast != null && raycast.Value.HkHitInfo.GetHitEntity() != Holder)
                    {
                        MyRenderProxy.DebugDrawSphere(raycast.Value.Position, 1f, Color.Red, 1f, depthRead: true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first inventory item whose definition id is listed in Projectiles. If that
        /// item is not a MyProjectileItem, the cast gives null and the search stops there.
        /// </summary>
        private MyProjectileItem GetAvailableAmmo()
        {
            if (m_inventory == null)
                return null;

            foreach (var item in m_inventory.Items)
                if (m_definition.Projectiles.Contains(item.DefinitionId))
                    return item as MyProjectileItem;

            return null;
        }

        /// <summary>
        /// This is false without a definition and true without a stat component. Otherwise every
        /// cost stat the holder has must hold at least its cost; stats the holder lacks are
        /// skipped. For example, stamina 8 against a cost of 10 gives false.
        /// </summary>
        private bool CanAffordReload()
        {
            if (m_definition == null)
                return false;

            if (m_statComponent == null)
                return true;

            if (m_definition.ReloadCost != null)
            {
                foreach (var actionCost in m_definition.ReloadCost)
                {
                    MyEntityStat stat = null;
                    if (m_statComponent.TryGetStat(actionCost.Stat, out stat) && stat != null)
                        if (stat.Current < actionCost.Cost)
                            return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any change to a cost stat, rising or falling, retries the reload while the weapon is
        /// empty and the costs can be paid.
        /// </summary>
        private void OnStatChanged(MyEntityStat stat, float oldValue, float newValue)
        {
            if (m_reloadState.LoadedProjectile != null || !CanAffordReload())
                return;

            TryStartReload();
        }

        /// <summary>
        /// Server only. TryStartReload returns true whenever a projectile is already loaded or a
        /// reload is pending or started, and then the loaded state is kept. Any false result
        /// unloads here and on every client, including a result where the holder was not standing
        /// and only a retry was scheduled.
        /// </summary>
        private void OnInventoryContentsChanged(MyInventoryBase inventory)
        {
            if (!Sync.IsServer)
                return;

            if (TryStartReload())
                return;

            Unload();

            MyMultiplayer.RaiseStaticEvent(x => Unload_Clients, Holder.EntityId);
        }

        /// <summary>
        /// Runs on every machine except the server that raised it, so clients clear their mirrored
        /// reload state.
        /// </summary>
        [Event, Reliable, BroadcastExcept]
        private static void Unload_Clients(long holderEntityId)
        {
            var rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
                return;

            rangedWeapon.Unload();
        }

        /// <summary>
        /// Unload sets NoAmmo, so the next empty Shoot by the local holder shows the out-of-ammo
        /// message.
        /// </summary>
        private void Unload()
        {
            m_reloadState.ReloadSituation = ReloadSituation.NoAmmo;
            m_reloadState.LoadedProjectile = null;
            m_reloadState.IsReloading = false;
        }

        #region IronSight

        /// <summary>
        /// The ironsight stat effect is added or removed on every instance that has a stat
        /// component. The camera switch happens only for the session's player entity.
        /// </summary>
        private void SetIronsight(bool state)
        {
            m_ironsightEnabled = state;
            if (m_statComponent != null)
            {
                if (m_ironsightEnabled)
                {
                    if (m_definition.IronsightEffect != null)
                        m_statComponent.AddEffect(m_definition.IronsightEffect.Value, Holder.EntityId);
                }
                else
                {
                    if (m_definition.IronsightEffect != null)
                        m_statComponent.RemoveEffect(m_definition.IronsightEffect.Value);
                }
            }

            if (VRage.Session.MySession.Static.PlayerEntity != Holder)
                return;

            if (m_ironsightEnabled)
            {
                // The current camera is saved before the first-person camera replaces it.
                m_oldCamera = MyCameraComponent.ActiveCamera;
                MyCameraComponent.ActiveCamera = Holder.Components.Get<MyFirstPersonCameraComponent>();
            }
            else
            {
                // If no camera was ever saved, turning the ironsight off leaves the active camera
                // alone.
                if (m_oldCamera != null)
                {
                    MyCameraComponent.ActiveCamera = m_oldCamera;
                }
            }
        }

        #endregion

        #region Raycast

        /// <summary>
        /// Works only for the local character; other instances get zero vectors and false. The
        /// muzzle point is the head position moved 0.2 forward, 0.1 right and 0.1 down. The
        /// direction then points from the muzzle at whatever the raw head ray hits, so the shot
        /// converges on the crosshair target rather than running parallel to the view.
        /// </summary>
        private bool UpdateLogicalPosition(out VRageMath.Vector3D outPosition, out VRageMath.Vector3D outForward)
        {
            bool debugDraw = false;

            if (MySession.Static.LocalCharacter != Holder)
            {
                outPosition = Vector3D.Zero;
                outForward = Vector3D.Zero;

                return false;
            }

            MatrixD headMatrix = Sandbox.Engine.Utils.MyCameraHeadHelper.GetLocalCharacterHeadMatrix();
            outForward = headMatrix.Forward;
            outPosition = headMatrix.Translation + (outForward * 0.2) + (headMatrix.Right * 0.1) + (headMatrix.Down * 0.1);

            MatrixD headMatrixRaw = Sandbox.Engine.Utils.MyCameraHeadHelper.GetLocalCharacterHeadMatrix(false);
            Vector3D headForward = headMatrixRaw.Forward;
            headForward.Normalize();

            // While the head has any yaw, the head's forward direction is used unchanged and no
            // raycast is made.
            if (m_movementComp != null && Math.Abs(m_movementComp.HeadYaw) > 0f)
            {
                if (debugDraw)
                    MyRenderProxy.DebugDrawLine3D(outPosition, outPosition + outForward, Color.White, Color.Green, depthRead: false);

                return true;
            }

            // Update line based on current position.
            Vector3D libraryPos = headMatrixRaw.Translation;
            Vector3D characterPos = headMatrix.Translation;
            // Slides the raw head position along its forward axis to the character head's depth.
            // If the character head lies 0.3 ahead along headForward, the ray start moves forward
            // 0.3.
            libraryPos += headForward * (characterPos - libraryPos).Dot(headForward);
            // The triangle test line is 100 long, while the physics cast below is 20 long.
            LineD lineD = new LineD(libraryPos, libraryPos + headForward * 100.0);
            MyIntersectionResultLineTriangleEx? t = null;

            if (m_raycastList == null)
                m_raycastList = new List<MyPhysicsSandbox.HitInfo>();

            m_raycastList.Clear();
            MyPhysicsSandbox.CastRay(libraryPos, libraryPos + headForward * 20, m_raycastList);

            bool found = false;
            foreach (var raycast in m_raycastList)
            {
                var container = raycast.HkHitInfo.GetHitEntity();
                // Hits on the holder or on anything parented under it are skipped.
                if (container != Holder && container.GetTopMostParent() != Holder)
                {
                    if (container.HasTag(MyCharacterExtensions.CharacterTag))
                    {
                        MyIntersectionResultLineTriangleEx? characterHit = null;
                        // A character whose mesh the line misses is skipped entirely, so a hit on
                        // its physics shape alone does not steer the aim.
                        if (!container.GetIntersectionWithLine(ref lineD, ref characterHit, IntersectionFlags.ALL_TRIANGLES))
                            continue;

                        // If the mesh test succeeds without a point, the code falls through and
                        // aims at the physics hit position instead.
                        if (characterHit.HasValue)
                        {

                            outForward = characterHit.Value.IntersectionPointInWorldSpace - outPosition;
                            outForward.Normalize();

                            return true;
                        }
                    }

                    outForward = raycast.Position - outPosition;
                    found = true;
                    break;
                }
            }

            // With no physics hit, the closest planet's terrain is tested along the 100-long line.
            // If that also misses, outForward keeps the head's forward direction.
            if (!found)
            {
                MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(Holder.PositionComp.WorldMatrix.Translation);
                if (planet != null)
                {
                    planet.GetIntersectionWithLine(ref lineD, ref t, IntersectionFlags.DIRECT_TRIANGLES);
                    if (t.HasValue && t.Value.Entity != null)
                    {
                        outForward = t.Value.IntersectionPointInWorldSpace - outPosition;
                    }
                }
            }

            outForward.Normalize();
            if (debugDraw)
                MyRenderProxy.DebugDrawLine3D(outPosition, outPosition + outForward, Color.White, Color.Green, depthRead: false);

            return true;
        }
        #endregion

        /// <summary>
        /// Resolves the behavior from an entity id: the entity, then its hand-items component, then
        /// this behavior type. It returns null as soon as any step is missing.
        /// </summary>
        private static MyRangedWeaponBehavior GetEquippedRangedWeaponBehavior(long holderId)
        {
            MyEntity model = null;
            if (!MyEntities.TryGetEntityById(holderId, out model))
                return null;

            MyCharacterHandItemsComponent handItemComponent;
            if (!model.Components.TryGet(out handItemComponent))
                return null;

            return handItemComponent.GetBehavior<MyRangedWeaponBehavior>();
        }

        /// <summary>
        /// Starts at 1 and lets every stat effect implementing IMyRangedWeaponMultiplier adjust it
        /// by reference. Composite effects are flattened breadth-first: their children are appended
        /// to the copied list being iterated, and the composite itself is never asked. The copy
        /// keeps the stat component's own collection untouched.
        /// </summary>
        protected float GetReloadSpeedMultiplier()
        {
            float reloadMultiplier = 1f;
            if (m_statComponent == null)
                return reloadMultiplier;

            List<MyEntityEffect> effects = new List<MyEntityEffect>(m_statComponent.GetEffects());
            for (int i = 0; i < effects.Count; i++)
            {
                MyEntityEffect effect = effects[i];
                MyCompositeEntityEffect compositeEffect = effect as MyCompositeEntityEffect;
                if (compositeEffect != null)
                {
                    foreach (MyEntityEffect child in compositeEffect.Children)
                        effects.Add(child);
                }
                else
                {
                    IMyRangedWeaponMultiplier weaponMultiplier = effect as IMyRangedWeaponMultiplier;
                    if (weaponMultiplier != null)
                        weaponMultiplier.UpdateReloadSpeed(ref reloadMultiplier);
                }
            }

            return reloadMultiplier;
        }

        /// <summary>
        /// Uses the same flattening as GetReloadSpeedMultiplier, applied to accuracy.
        /// ComputeDeviationRatio scales spread by the result.
        /// </summary>
        protected float GetAccuracyMultiplier()
        {
            float accuracyMultiplier = 1f;
            if (m_statComponent == null)
                return accuracyMultiplier;

            List<MyEntityEffect> effects = new List<MyEntityEffect>(m_statComponent.GetEffects());
            for (int i = 0; i < effects.Count; i++)
            {
                MyEntityEffect effect = effects[i];
                MyCompositeEntityEffect compositeEffect = effect as MyCompositeEntityEffect;
                if (compositeEffect != null)
                {
                    foreach (MyEntityEffect child in compositeEffect.Children)
                        effects.Add(child);
                }
                else
                {
                    IMyRangedWeaponMultiplier weaponMultiplier = effect as IMyRangedWeaponMultiplier;
                    if (weaponMultiplier != null)
                        weaponMultiplier.UpdateAccuracy(ref accuracyMultiplier);
                }
            }

            return accuracyMultiplier;
        }

        #region Reload

        /// <summary>
        /// Server only. It returns true when a projectile is loaded, a reload is already pending or
        /// one has just been scheduled, and false for every refusal. Clients learn refusal reasons
        /// through TryStartReloadResponse.
        /// </summary>
        private bool TryStartReload()
        {
            if (!Sync.IsServer)
                return false;

            if (!m_behaviorIsActive)
                return false;

            if (m_reloadState.IsReloading || m_reloadState.LoadedProjectile != null)
                return true;
            // While the holder is not standing, the call retries itself every 500 ms until the
            // holder stands or the behavior is deactivated.
            if (m_movementComp.GetMovementState() != MyCharacterMovementState.Standing)
            {
                MyUpdateComponent.Static.Schedule(x =>
                {
                    TryStartReload();

                }, 500);

                return false;
            }

            MyProjectileItem ammo = GetAvailableAmmo();

            if (ammo == null)
            {
                m_reloadState.ReloadSituation = ReloadSituation.NoAmmo;
                MyMultiplayer.RaiseStaticEvent(x => TryStartReloadResponse, Holder.EntityId, ReloadSituation.NoAmmo);
                return false;
            }

            if (!CanAffordReload())
            {
                m_reloadState.ReloadSituation = ReloadSituation.NoStamina;
                MyMultiplayer.RaiseStaticEvent(x => TryStartReloadResponse, Holder.EntityId, ReloadSituation.NoStamina);
                return false;
            }

            // Reload speed
            float reloadSpeed = GetReloadSpeedMultiplier();
            // A zero multiplier is raised to 0.01 to keep the division finite. A ReloadTime of
            // 2000 takes 200000 ms at that floor, or 1000 ms at a multiplier of 2.
            if (reloadSpeed == 0)
                reloadSpeed = 0.01f;
            long millisToReload = (long)(m_definition.ReloadTime / reloadSpeed);

            if (m_animationController != null)
            {
                // The character reload animation plays at the same speed factor, so it lasts as
                // long as the scheduled delay.
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdReloadSpeed,
                    reloadSpeed);
            }

            // Reload sound, animation and stat effect happen only when the definition has a reload
            // effect and a stat component exists. Otherwise the reload still proceeds silently.
            if (m_definition.ReloadEffect != null && m_statComponent != null)
            {
                HandleReloadStartFx();

                MyMultiplayer.RaiseStaticEvent(x => BroadcastReloadStartFx, Holder.EntityId);
                m_statComponent.AddEffect(m_definition.ReloadEffect.Value);
            }
            // The flag is set before scheduling, so repeated calls return true instead of queuing
            // a second Reload.
            m_reloadState.IsReloading = true;
            MyUpdateComponent.Static.Schedule(Reload, millisToReload);

            return true;
        }

        /// <summary>
        /// The stored reason lets Shoot on the client pick the no-ammo or no-stamina message.
        /// </summary>
        [Event, Reliable, BroadcastExcept]
        private static void TryStartReloadResponse(long holderEntityId, ReloadSituation reloadSituation)
        {
            // Only runs client-side
            MyRangedWeaponBehavior rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
                return;

            rangedWeapon.m_reloadState.ReloadSituation = reloadSituation;
        }

        /// <summary>
        /// Runs on the server after the reload delay. It queries the inventory again, because ammo
        /// may have gone while waiting. Costs were checked at start, but they are charged only here
        /// and only when a projectile was found.
        /// </summary>
        private void Reload(long deltaMillis)
        {
            m_reloadState.LoadedProjectile = GetAvailableAmmo();

            m_reloadState.IsReloading = false;

            if (m_definition.ReloadEffect != null && m_statComponent != null)
                m_statComponent.RemoveEffect(m_definition.ReloadEffect.Value);

            if (m_reloadState.LoadedProjectile == null)
            {
                m_reloadState.ReloadSituation = ReloadSituation.NoAmmo;
                return;
            }
            else
            {
                m_reloadState.ReloadSituation = ReloadSituation.Ok;
                if (m_definition.ReloadCost != null && m_statComponent != null)
                {
                    foreach (var actionCost in m_definition.ReloadCost)
                    {
                        MyEntityStat stat = null;
                        if (m_statComponent.TryGetStat(actionCost.Stat, out stat) && stat != null)
                            stat.Current -= actionCost.Cost;
                    }
                }
            }

            HandleReloadSuccess();
            // Clients receive only a success flag and choose their own loaded item in
            // ReloadFinished.
            MyMultiplayer.RaiseStaticEvent(x => ReloadFinished, Holder.EntityId, m_reloadState.LoadedProjectile != null);
        }

        /// <summary>
        /// On failure only the holder's own client shows the out-of-ammo message. On success the
        /// client ends the reload animation state and marks its own first matching inventory item
        /// as loaded.
        /// </summary>
        [Event, Reliable, BroadcastExcept]
        private static void ReloadFinished(long holderEntityId, bool success)
        {
            MyRangedWeaponBehavior rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
                return;

            if (!success)
            {
                if (holderEntityId == MySession.Static.LocalCharacterEntityId)
                    MyHud.Notifications.Add(rangedWeapon.m_noAmmoError);
            }
            else
            {
                rangedWeapon.HandleReloadSuccess();
                rangedWeapon.m_reloadState.LoadedProjectile = rangedWeapon.GetAvailableAmmo();
                rangedWeapon.m_reloadState.ReloadSituation = ReloadSituation.Ok;
            }
        }

        /// <summary>
        /// If the holder's behavior cannot be resolved yet, one retry is scheduled 100 later.
        /// RetryReloadStartFx gives up quietly if it still fails.
        /// </summary>
        [Event, Reliable, BroadcastExcept]
        private static void BroadcastReloadStartFx(long holderEntityId)
        {
            var rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
            {
                MySession.Static.GameUpdateScheduler.AddScheduledCallback(x =>
                {
                    RetryReloadStartFx(holderEntityId);
                }, 100);
                return;
            }
            rangedWeapon.HandleReloadStartFx();
        }

        private static void RetryReloadStartFx(long holderEntityId)
        {
            var rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);
            if (rangedWeapon != null)
                rangedWeapon.HandleReloadStartFx();
        }

        /// <summary>
        /// Triggers the reload action on the equipped item entity's animation controller and sets
        /// the reload variable to 1. That variable stays raised until HandleReloadSuccess clears
        /// it. The reload sound plays through the holder's sound component.
        /// </summary>
        private void HandleReloadStartFx()
        {
            var soundComponent = m_equipment.GetEquippedItemEntity(Item);
            var toolAnimationComponent = soundComponent?.Get<MyAnimationControllerComponent>();
            toolAnimationComponent?.TriggerAction(VRageRender.Animations.MyAnimationVariableStorageHints.StrIdActionReload);

            if (toolAnimationComponent != null)
            {
                // Set Reload state so animation aren't stopped if loop.
                toolAnimationComponent.Variables.SetValue(VRageRender.Animations.MyAnimationVariableStorageHints.StrIdActionReload, 1f);
            }

            if (m_soundComponent != null)
                m_soundComponent.StartSecondarySound(m_definition.ReloadSound);
        }

        private void HandleReloadSuccess()
        {
            var soundComponent = m_equipment.GetEquippedItemEntity(Item);
            var toolAnimationComponent = soundComponent?.Get<MyAnimationControllerComponent>();

            if (toolAnimationComponent == null)
                return;

            // Resetting the variable to 0 ends the reload state raised in HandleReloadStartFx.
            toolAnimationComponent.Variables.SetValue(VRageRender.Animations.MyAnimationVariableStorageHints.StrIdActionReload, 0f);
        }
        #endregion

        #region Shoot

        private void Shoot()
        {
            // Firing is blocked while sprinting, jumping, falling or flying, and while running
            // unless the ironsight is on.
            if ((m_movementComp.IsRunning && !m_ironsightEnabled) || m_movementComp.IsSprinting || m_movementComp.IsJumping || m_movementComp.IsFalling || m_movementComp.IsFlying)
            {
                if (Sandbox.MySandboxGame.Config.CrosshairVisibility.HasFlag(CrosshairVisibilityFlags.HIT_EFFECT) && Holder == MySession.Static.LocalCharacter)
                    MyHud.Notifications.Add(m_noRunningError);

                return;
            }

            // With nothing loaded, the click always plays. A message appears only for the local
            // holder when no reload is pending, and an Ok reason shows nothing.
            if (m_reloadState.LoadedProjectile == null)
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudClick);

                if (MySession.Static.LocalCharacter != Holder || m_reloadState.IsReloading)
                    return;

                switch (m_reloadState.ReloadSituation)
                {
                    case ReloadSituation.NoAmmo:
                        MyHud.Notifications.Add(m_noAmmoError);
                        break;
                    case ReloadSituation.NoStamina:
                        MyHud.Notifications.Add(m_outOfStamina);
                        break;
                }

                return;
            }

            if (m_definition == null)
                return;

            // Client-side animation, no action on server.
            if (m_animationController != null)
            {
                m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStartActionAnimation);

                float toolActionState;
                m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolActionState);
                // The tool-action counter is raised here and lowered in ShootProjectile, with a
                // floor of 0, so overlapping shots keep the action state up until the last one
                // ends.
                toolActionState = Math.Max(0f, toolActionState + 1f);
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolActionState);

                m_animationController.TriggerAction(m_definition.ShootAnimation);
                
                var handItemCharAnimComponent = m_equipment.GetEquippedItemEntity(Item)?.Get<MyAnimationControllerComponent>();
                handItemCharAnimComponent?.TriggerAction(VRageRender.Animations.MyAnimationVariableStorageHints.StrIdActionShoot);
            }

            // Nothing is consumed here, so repeated clicks each schedule a ShootProjectile. The
            // server accepts only the first, because it clears LoadedProjectile.
            MyUpdateComponent.Static.Schedule(ShootProjectile, m_definition.ShootTime);
        }

        private void ShootProjectile(long deltaMillis)
        {
            if (m_animationController != null)
            {
                m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);

                float toolActionState;
                m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolActionState);
                toolActionState = Math.Max(0f, toolActionState - 1f);
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolActionState);
            }

            VRageMath.Vector3D origin, direction;
            // Only the local character gets an aim, so only the owning client raises the server
            // event.
            if (!UpdateLogicalPosition(out origin, out direction))
                return;

            if (Holder == MySession.Static.LocalCharacter)
            {
                if (MyCameraComponent.ActiveCamera != null)
                {
                    MyCameraComponent.ActiveCamera.Shake.Start(0.1, 0.02, -Holder.WorldMatrix.Up);
                }
            }

            MyEntity owner = GetItemEntity();
            // The origin is the centre of the held item's bounds, and the direction is narrowed to
            // single precision for the event.
            MyMultiplayer.RaiseStaticEvent(x => InvokeShoot_Server, Holder.EntityId, owner.PositionComp.WorldAABB.Center, (Vector3)direction);
        }

        /// <summary>
        /// The server ignores shots that arrive while nothing is loaded or a reload is pending, and
        /// replaces the client's origin with its own item position when the item exists.
        /// </summary>
        [Event, Reliable, Server]
        private static void InvokeShoot_Server(long holderEntityId, VRageMath.Vector3D shootOrigin, VRageMath.Vector3 shootDirection)
        {
            var rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
                return;

            if (rangedWeapon.m_reloadState.LoadedProjectile == null || rangedWeapon.m_reloadState.IsReloading)
                return;

            MyProjectileAmmoDefinition ammoDefinition = rangedWeapon.m_reloadState.LoadedProjectile.GetDefinition().Ammo;
            if (ammoDefinition == null)
                return;

            Vector3 shootDirectionNonDeviated = Vector3.Normalize(shootDirection);
            shootDirection = shootDirectionNonDeviated;
            MyEntity itemEntity = rangedWeapon.GetItemEntity();
            if (itemEntity != null)
                shootOrigin = itemEntity.PositionComp.WorldAABB.Center;
            float percentageOfMovement = rangedWeapon.ComputeDeviationRatio();
            if (percentageOfMovement > 0.0f)
            {
                // The spread angle scales from 0 up to MovementDeviation degrees by the deviation
                // ratio. A still, standing holder with accuracy 1 has a ratio of 0.3, so
                // MovementDeviation 10 gives up to 3 degrees.
                var spreadAngle = MathHelper.Lerp(0, rangedWeapon.m_definition.MovementDeviation, percentageOfMovement);
                shootDirection = Sandbox.Engine.Utils.MyUtilRandomVector3ByDeviatingVector.GetRandom(shootDirection, MathHelper.ToRadians(spreadAngle));
            }

            var velocity = shootDirection * rangedWeapon.m_definition.ShootVelocity;
            // The projectile moves with the deviated velocity, while its direction argument is the
            // aim before deviation.
            MyProjectiles.Static?.Add(ammoDefinition, shootOrigin, shootDirectionNonDeviated, rangedWeapon.Holder, null, velocity);

            var projectileItem = rangedWeapon.m_reloadState.LoadedProjectile;
            // The server clears the loaded state here, and InvokeShoot_Clients mirrors it.
            rangedWeapon.m_reloadState.LoadedProjectile = null;
            rangedWeapon.m_reloadState.ReloadSituation = ReloadSituation.Ok;

            if (MySession.Static.SurvivalMode) // Only in survival mode projectiles are consumed by shooting.
            {
                rangedWeapon.m_inventory.Remove(projectileItem, 1);
            }
            // Every accepted shot costs one point of durability, in any game mode.
            rangedWeapon.UpdateDurability(-1);

            rangedWeapon.HandleShootFX();
            // Clients spawn their own projectile from the server's origin and final velocity, so
            // every copy follows the same path.
            MyMultiplayer.RaiseStaticEvent(x => InvokeShoot_Clients, holderEntityId, (SerializableDefinitionId)ammoDefinition.Id, shootOrigin, velocity);

            // The next reload starts after TimeBeforeReload. It goes through TryStartReload's
            // standing, ammo and stamina checks.
            MyUpdateComponent.Static.Schedule(x => rangedWeapon.TryStartReload(), rangedWeapon.m_definition.TimeBeforeReload);
        }

        [Event, Reliable, BroadcastExcept]
        private static void InvokeShoot_Clients(long holderEntityId, SerializableDefinitionId projectileDefinitionId, VRageMath.Vector3D origin, VRageMath.Vector3 velocity)
        {
            var rangedWeapon = GetEquippedRangedWeaponBehavior(holderEntityId);

            if (rangedWeapon == null)
                return;

            rangedWeapon.HandleShootFX();
            rangedWeapon.m_reloadState.LoadedProjectile = null;
            rangedWeapon.m_reloadState.ReloadSituation = ReloadSituation.Ok;

            MyProjectileAmmoDefinition projectileWeaponDefinition = MyDefinitionManager.Get<MyProjectileAmmoDefinition>(projectileDefinitionId);
            if (projectileWeaponDefinition == null)
                return;

            // Clients derive the direction from the deviated velocity. A holder that cannot be
            // found is passed as null, and the projectile is still added.
            Vector3 directionNonDeviated = Vector3.Normalize(velocity);

            MyEntity projectileHolder = null;
            MyEntities.TryGetEntityById(holderEntityId, out projectileHolder);
            MyProjectiles.Static?.Add(projectileWeaponDefinition, origin, directionNonDeviated, projectileHolder, null, velocity);
        }

        private void HandleShootFX()
        {
            // A dedicated server plays no shoot sound.
            if (MySession.Static.IsDedicated)
                return;

            // Sound
            if (m_soundComponent != null)
                m_soundComponent.StartSecondarySound(m_definition.ShootSound);
        }

        /// <summary>
        /// Movement counts fully for 1000 ms after the last move. It then fades linearly over
        /// m_currentDeviationRatio × 1000 ms and is 0 afterwards. The result is (0.3 when standing,
        /// 0 when crouching, plus 0.7 × the movement part) × the accuracy multiplier. A standing
        /// holder who moved 1.5 s ago with ratio 1 is 500 ms into a 1000 ms fade, which gives 0.3 +
        /// 0.35 = 0.65.
        /// </summary>
        private float ComputeDeviationRatio()
        {
            float movementMultiplier = 0f;

            TimeSpan measure = MySession.Static.ElapsedGameTime - m_lastMovement;
            double msFromLastMovement = measure.TotalMilliseconds;
            float movementDuration = m_currentDeviationRatio * 1000f;
            if (msFromLastMovement < 1 * 1000f)
            {
                movementMultiplier = m_currentDeviationRatio;
            }
            else if (msFromLastMovement < (1 * 1000f + movementDuration))
            {
                movementMultiplier = m_currentDeviationRatio * (1 - (float)((msFromLastMovement - 1 * 1000f) / (movementDuration)));
            }
            else
            {
                movementMultiplier = 0f;
            }

            return ((m_movementComp.IsCrouching ? 0f : 0.30f) + movementMultiplier * 0.7f) * GetAccuracyMultiplier();
        }

        #endregion

        /// <summary>
        /// The crosshair size grows with spread. A ratio of 0.65 draws it at 1.65 times its normal
        /// size.
        /// </summary>
        public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            float percentageOfMovement = ComputeDeviationRatio();

            MyCrosshairIconInfo crosshairInfo = new MyCrosshairIconInfo(MyStringHash.GetOrCompute("Ranged_Weapon"), 0, 1f, 1f)
            {
                CrosshairVisibilityFlags = CrosshairVisibilityFlags.NONE,
                SizeMultiplier = 1f + percentageOfMovement
            };
            yield return crosshairInfo;
        }

        #region Properties
        public override float TargetingDistance
        {
            get
            {
                return -1f; // No limit.
            }
        }

        #endregion

        private void OnMovementStateChanged(MyCharacterMovement oldState, MyCharacterMovement newState)
        {
        }

        /// <summary>
        /// A step longer than 0.02 since the previous update counts as movement, and the crouch
        /// state at that moment sets the ratio to 0.5 or 1. The last position is always updated, so
        /// creeping less than 0.02 per update never counts.
        /// </summary>
        private void PositionComp_OnPositionChanged(VRage.Game.Components.MyPositionComponentBase positionComp)
        {
            var currentPosition = positionComp.GetPosition();
            if ((currentPosition - m_lastPos).Length() > 0.02f)
            {
                m_lastMovement = MySession.Static.ElapsedGameTime;
                m_currentDeviationRatio = m_movementComp.IsCrouching ? 0.5f : 1f;
            }
            m_lastPos = currentPosition;
        }

        /// <summary>
        /// Reasons for the last reload outcome. This byte-backed enum is sent as an argument of
        /// TryStartReloadResponse.
        /// </summary>
        private enum ReloadSituation : byte
        {
            NoAmmo,
            NoStamina,
            Ok
        }

        /// <summary>
        /// Shared between the instance methods and the static event handlers through the readonly
        /// m_reloadState field.
        /// </summary>
        private class ReloadState
        {
            internal ReloadSituation ReloadSituation;
            internal MyProjectileItem LoadedProjectile;
            internal bool IsReloading;
        }
    }
}
