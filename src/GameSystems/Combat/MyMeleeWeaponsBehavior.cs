/*
 * Runs a character's melee weapon: primary input plays a light or charged swing and secondary
 * input raises a block, with each stage paced by callbacks on animation controller variables.
 * StartAction routes into StartPrimary or StartSecondary, and then the AttackReady, AttackStart,
 * AttackHit and AttackFinish callbacks run in that order: they record charge timing, pay stat
 * costs, resolve hits and reset state. A hit comes from the combat component's DoSwing, or failing
 * that from GetHitTarget, and then goes to HandleDirectDamage, HandleEffect and durability loss.
 * ActiveAction, ActiveSwing, PreviousSwing and the two charge timestamps are shared by all these
 * steps. Activate must run before any action, because it registers every callback that Deactivate
 * removes.
 */
using System;
using System.Collections.Generic;
using VRage.Utils;
using Medieval.Definitions.Combat;
using Medieval.ObjectBuilders.Combat;
using Medieval.Definitions;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Combat;
using Medieval.Entities.Components.Grid;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Equipment;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Interfaces;
using VRage.Components.Physics;
using VRage.Definitions.Engine;
using VRage.Entity.EntityComponents;
using VRage.GameServices;
using VRage.Library;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Game.ModAPI;
using VRage.Game.SessionComponents;
using VRage.Input;
using VRage.Network;
using VRage.Session;
using VRageMath;
using VRage.Systems;
using Sandbox.Game.Players;
using VRage;

namespace Medieval.GameSystems.Combat
{
    /// <summary>
    /// Registered as the hand item behavior for melee weapon behavior definitions; the base class
    /// supplies Definition, Holder, Item, Equipment, HandItemsComponent, TargetingComponent and the
    /// cached stat and animation components used throughout.
    /// </summary>
    [MyHandItemBehavior(typeof(MyObjectBuilder_MeleeWeaponBehaviorDefinition), true)]
    public class MyMeleeWeaponsBehavior : MyHandItemBehaviorBase
    {
        private static readonly MyHudNotification AttackNotification = new MyHudNotification(MyMedievalTexts.NotificationDestructionDenied, 2500, null, (Vector4)MyGuiConstants.NOTIFICATION_COLOR_ERROR);

        /// <summary>
        /// Holder components cached in Init. m_targetTracking, m_stance and m_soundComponent are
        /// null-checked where they are used, while m_combat and m_movementComponent are used
        /// directly in Activate and Deactivate.
        /// </summary>
        private MyCharacterSoundComponent m_soundComponent;
        private MyCharacterMovementComponent m_movementComponent;
        private MyEntityControllerComponent m_controller;
        private MyCombatComponent m_combat;
        private MyTargetTrackingComponent m_targetTracking;
        private MyEntityStanceComponent m_stance;

        /// <summary>
        /// Definition cast to the melee type. StartPrimary checks it for null before choosing a
        /// swing.
        /// </summary>
        protected MyMeleeWeaponBehaviorDefinition WeaponDefinition;
        /// <summary>
        /// None when idle. StartAction sets it to Primary or Secondary before StartActionInternal
        /// runs, and the start methods set it back to None when they refuse, which is how
        /// StartAction tells success from failure.
        /// </summary>
        protected MyHandItemActionEnum ActiveAction;
        /// <summary>
        /// Last detection result, written only by GetHitTarget. HandleDirectDamage,
        /// HandleDurabilityChange and the destruction effects read its HitMaterial, Position and
        /// Normal, so they depend on the most recent GetHitTarget call.
        /// </summary>
        protected MyDetectedEntityProperties Target;
        protected MyMeleeWeaponBehaviorDefinition.Swing ActiveSwing;
        /// <summary>
        /// Kept so SelectSwing can alternate Right and Left swings when there is no combat target.
        /// </summary>
        protected MyMeleeWeaponBehaviorDefinition.Swing PreviousSwing;

        /// <summary>
        /// Game time at which the AttackReady variable reached 1. It is paired with m_swingTimeAt,
        /// the game time at which primary input was released, and their difference is the hold time
        /// that OnAttackStart turns into charge.
        /// </summary>
        private TimeSpan m_chargeTimeAt;
        private TimeSpan m_swingTimeAt;
        /// <summary>
        /// Set only by OnBlockRaised and cleared whenever a block starts or ends, so UpdateAttack
        /// refreshes the block region only after the raise delay has passed.
        /// </summary>
        private bool m_blockRaised;
        /// <summary>
        /// Both values are in seconds. Holding longer than 0.4 s starts to charge, and full charge
        /// comes 0.6 s later; the 400 ms and 600 ms schedule delays in OnAttackReadyChanged and
        /// StartChargeEffect use the same figures in milliseconds.
        /// </summary>
        private const float m_chargeDelay = 0.4f;
        private const float m_chargeDuration = 0.6f;

        /// <summary>
        /// When true, the weapon enters combat mode and asks for target tracking as soon as it is
        /// active, instead of waiting until a target is tracked.
        /// </summary>
        public bool ImmediateLocking => (Definition as MyMeleeWeaponBehaviorDefinition).ImmediateLocking;

        public override bool IsActive => ActiveAction != MyHandItemActionEnum.None;

        /// <summary>
        /// Falls back from the weapon definition's material to the item definition's physical
        /// material and then to NullOrEmpty, so callers always get a value to look up.
        /// </summary>
        public MyStringHash WeaponMaterial => (WeaponDefinition?.WeaponMaterial ??
            Item?.GetDefinition()?.PhysicalMaterial) ?? MyStringHash.NullOrEmpty;

        /// <summary>
        /// Caches the holder's components and then picks an initial swing. SelectSwing reads
        /// m_combat, so it must come after the lookups, and selecting here gives TargetingDistance
        /// a range before the first action.
        /// </summary>
        public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            base.Init(holder, item, definition);

            this.WeaponDefinition = definition as MyMeleeWeaponBehaviorDefinition;

            AllowInterrupt = true;

            m_soundComponent = holder.Components.Get<MyCharacterSoundComponent>();
            m_movementComponent = holder.Components.Get<MyCharacterMovementComponent>();
            m_animationController = holder.Components.Get<MyAnimationControllerComponent>();
            m_combat = holder.Components.Get<MyCombatComponent>();
            m_controller = holder.Components.Get<MyEntityControllerComponent>();
            m_stance = holder.Components.Get<MyEntityStanceComponent>();
            m_targetTracking = holder.Get<MyTargetTrackingComponent>();

            SelectSwing();
        }

        /// <summary>
        /// Returns false for any secondary item and stores nothing, so no second item pairs with
        /// this weapon.
        /// </summary>
        public override bool SetSecondary(MyHandItem secondaryItem, MyHandItemBehaviorDefinition secondaryDefinition)
        {
            return false;
        }
        #region blocking
        /// <summary>
        /// Callback handed to StartBlocking, run when the raised block stops an attack. Each
        /// configured block cost is subtracted from the matching holder stat, and stats the holder
        /// lacks are skipped. Afterwards the holder's view shakes and the attacker receives the
        /// counter effects.
        /// </summary>
        private void HandleBlock(MyCombatComponent attacker, bool isMelee)
        {
            if (WeaponDefinition.BlockCost != null)
            {
                foreach (var cost in WeaponDefinition.BlockCost)
                {
                    MyEntityStat stat = null;
                    if (m_statComponent.TryGetStat(cost.Stat, out stat) && stat != null)
                        stat.Current -= cost.Cost;
                }
            }

            // Passes the attacker's swing charge to the shake, or 0 when no attacker is known.
            m_combat.PerformImpactShake(HitRegion.Center, MyCombatComponent.BlockResponseEnum.Blocked, attacker != null ? attacker.SwingCharge : 0f, true);

            // Counter effects go onto the attacker's stats and are tagged with the holder's entity
            // id as their source.
            if (attacker != null)
            {
                var statComp = attacker.Entity.Components.Get<MyEntityStatComponent>();
                if (statComp != null)
                    foreach (var effect in WeaponDefinition.BlockCounterEffects)
                    {
                        statComp.AddOperation(effect, Holder.EntityId);
                    }
            }
        }
        #endregion
        #region weapon
        public override bool SetTarget()
        {
            return true;
        }

        /// <summary>
        /// Decides whether an input can start now. DelayAction asks the caller to try again later,
        /// Wait holds the input back, and Started confirms it. The checks run in order: airborne,
        /// crouching, tool efficiency, an action already running, and then the start itself.
        /// </summary>
        public override StartActionResponse StartAction(MyHandItemActionEnum action)
        {
            if (m_movementComponent != null)
            {
                // Swings and blocks cannot start in the air, so jumping, wanting to jump or
                // falling delays the input.
                if (m_movementComponent.WantsJump || m_movementComponent.IsJumping || m_movementComponent.IsFalling)
                    return StartActionResponse.DelayAction;

                // A crouching holder is stood up first. If standing fails, PerformAfterStandUp
                // retries the queue 250 ms later and the input waits until then.
                if (m_movementComponent.IsCrouching)
                {
                    bool succ = m_movementComponent.TryCrouch(false);
                    if (!succ)
                    {
                        MyUpdateComponent.Static.Schedule(PerformAfterStandUp, 250);
                        return StartActionResponse.Wait;
                    }
                }
            }

            // An efficiency multiplier of 0 means the action cannot run. Equipment change is
            // re-enabled because no action will hold it.
            var toolEfficiency = GetToolEfficiencyMultiplier(action);
            if (toolEfficiency == 0f)
            {
                Equipment.AllowEquipmentChange = true;
                return StartActionResponse.DelayAction;
            }

            // With an action already running: asking for Secondary again succeeds at once, and
            // asking for Secondary during a Primary whose attack phase has not begun (IsAttacking
            // false) turns the wind-up into a block. Anything else waits.
            if (ActiveAction != MyHandItemActionEnum.None)
            {
                if (action == MyHandItemActionEnum.Secondary && ActiveAction == MyHandItemActionEnum.Secondary)
                    return StartActionResponse.Started;
                if (action == MyHandItemActionEnum.Secondary && ActiveAction == MyHandItemActionEnum.Primary && !m_combat.IsAttacking)
                {
                    ActiveAction = MyHandItemActionEnum.None; // Needed for RestSecondary to not go to primary's OnAttackFinish
                    m_combat.IsAttacking = false;
                    ActiveAction = action;
                    StartActionInternal();

                    return ActiveAction == action ? StartActionResponse.Started : StartActionResponse.DelayAction;
                }

                return StartActionResponse.Wait;
            }

            // The swing speed variable takes the efficiency as a percentage; for example, a
            // multiplier of 0.8 sets 80.
            if (action == MyHandItemActionEnum.Primary && m_animationController != null)
            {
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdSwingSpeed, toolEfficiency * 100f);
            }

            ActiveAction = action;
            StartActionInternal();

            // Started only if StartPrimary or StartSecondary left ActiveAction unchanged; a
            // refused cost or missing animation controller reports DelayAction.
            return ActiveAction == action ? StartActionResponse.Started : StartActionResponse.DelayAction;
        }

        /// <summary>
        /// Runs 250 ms after a failed stand-up and reprocesses the hand items queue, so the queued
        /// input goes through StartAction again.
        /// </summary>
        [Update(250, false)]
        private void PerformAfterStandUp(long deltaFrames)
        {
            HandItemsComponent.ProcessQueue();
        }

        /// <summary>
        /// Ends the running action only if it matches the released input or nothing is running;
        /// releasing primary while blocking therefore leaves the block up. A queued copy of the
        /// released action is cancelled, and StillHandlingInput stays true while any action is
        /// still running.
        /// </summary>
        public override void EndAction(MyHandItemActionEnum action)
        {
            if (ActiveAction == action || ActiveAction == MyHandItemActionEnum.None)
                EndActionInternal();

            var queued = HandItemsComponent.GetQueuedAction(this);

            if (action == queued)
                HandItemsComponent.CancelQueue(this);

            StillHandlingInput = ActiveAction != MyHandItemActionEnum.None;
        }

        /// <summary>
        /// Resets state and subscribes to combat, stat, movement, target tracking and animation
        /// events, and Deactivate removes each of these. UpdateAttack is added to the fixed update
        /// so that a raised block can follow direction changes.
        /// </summary>
        public override void Activate()
        {
            ActiveAction = MyHandItemActionEnum.None;
            ResetAttackVariables();

            m_combat.OnBlockStateChanged += OnBlockStateChanged;
            m_combat.OnSwingInterrupted += OnSwingInterrupted;
            m_statComponent.OnEffectAdded += OnEffectAdded;

            if (MyHitReportingComponent.Static != null)
            {
                MyHitReportingComponent.Static.HitReportingSound = Definition.HitReportingSound;
            }

            MyUpdateComponent.Static.AddFixedUpdate(UpdateAttack, 0);

            // Each handler reacts to changes of its animation variable, and its main work happens
            // only when the new value is 1.
            m_animationController.Callbacks.RegisterCallback(MyCharacterAnimationControllerComponent.StrIdAttackReady, OnAttackReadyChanged);
            m_animationController.Callbacks.RegisterCallback(MyCharacterAnimationControllerComponent.StrIdAttackStart, OnAttackStartChanged);
            m_animationController.Callbacks.RegisterCallback(MyCharacterAnimationControllerComponent.StrIdAttackHit, OnAttackHitChanged);
            m_animationController.Callbacks.RegisterCallback(MyCharacterAnimationControllerComponent.StrIdAttackFinished, OnAttackFinishChanged);

            m_movementComponent.OnMovementStateChanged += OnMovementStateChanged;

            // Weapons with ImmediateLocking enter combat mode at once unless the holder is
            // sprinting. For other weapons, combat mode and target tracking depend on whether a
            // target is already tracked.
            if ((Definition as MyMeleeWeaponBehaviorDefinition).ImmediateLocking)
            {
                if (m_movementComponent.IsSprinting == false)
                    m_combat.AddCombatModeTracker(this);
                else
                    m_combat.RemoveCombatModeTracker(this);
                m_combat.WantsTargetTracking = true;
            }
            else
            {
                if (m_targetTracking != null)
                {
                    // Only add combat mode tracker if we can actually use it.
                    if (m_targetTracking.CurrentTarget != null)
                        m_combat.AddCombatModeTracker(this);
                    else
                        m_combat.RemoveCombatModeTracker(this);
                    m_combat.WantsTargetTracking = m_targetTracking.CurrentTarget != null;
                }
            }

            if (m_targetTracking != null)
                m_targetTracking.OnTargetChanged += OnTargetChanged;

            m_combat.OnHit += OnHit;
        }

        /// <summary>
        /// Undoes Activate. It clears swing state and charge, unsubscribes every event, frees
        /// equipment, stops any block, removes the block and charge effects, and leaves combat
        /// mode.
        /// </summary>
        public override void Deactivate()
        {
            m_combat.IsSwinging = false;
            m_combat.ResetSwingCharge();

            if (m_targetTracking != null)
                m_targetTracking.SetCharging(SwingDirection.None);

            m_combat.OnHit -= OnHit;
            m_combat.OnBlockStateChanged -= OnBlockStateChanged;
            m_combat.OnSwingInterrupted -= OnSwingInterrupted;
            m_statComponent.OnEffectAdded -= OnEffectAdded;

            m_movementComponent.OnMovementStateChanged -= OnMovementStateChanged;
            if (m_targetTracking != null)
                m_targetTracking.OnTargetChanged -= OnTargetChanged;

            m_animationController.Callbacks.UnregisterCallback(OnAttackReadyChanged);
            m_animationController.Callbacks.UnregisterCallback(OnAttackStartChanged);
            m_animationController.Callbacks.UnregisterCallback(OnAttackHitChanged);
            m_animationController.Callbacks.UnregisterCallback(OnAttackFinishChanged);

            ActiveAction = MyHandItemActionEnum.None;
            Equipment.AllowEquipmentChange = true;
            MyUpdateComponent.Static.RemoveFixedUpdate(UpdateAttack);
            // Cancels a pending DelayedCombatEnd, since combat mode is removed directly further
            // down.
            MyUpdateComponent.Static.RemoveFromUpdate(DelayedCombatEnd);

            m_combat.StopBlocking(this);

            m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);

            if (WeaponDefinition.BlockEffect != null && m_statComponent != null)
                m_statComponent.RemoveEffect(WeaponDefinition.BlockEffect.Value);
            // StartPrimary adds 1 to ToolAction and finishing paths subtract 1. Math.Max stops it
            // at 0, so a value of 0 stays 0 instead of becoming -1.
            float toolAction;
            m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolAction);
            toolAction = Math.Max(0, toolAction - 1);
            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolAction);

            ResetAttackVariables();

            if (MyHitReportingComponent.Static != null)
            {
                MyHitReportingComponent.Static.HitReportingSound = MyStringHash.NullOrEmpty;
            }

            m_combat.RemoveCombatModeTracker(this);
            m_combat.WantsTargetTracking = false;

            if (WeaponDefinition.ChargeEffect != null)
                m_statComponent.RemoveEffect(WeaponDefinition.ChargeEffect.Value);
        }

        /// <summary>
        /// When AttackReady reaches 1, stamps m_chargeTimeAt. Charging is scheduled only if
        /// AttackPrepared is still nonzero, meaning primary input is held; EndActionInternal sets
        /// it to 0 on release, so a quick tap never starts the charge effect.
        /// </summary>
        private void OnAttackReadyChanged(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue)
        {
            if (newValue == 1f && ActiveSwing != null)
            {
                m_chargeTimeAt = MySession.Static.ElapsedGameTime;
                float attackPrepared = 0;
                if (!animationControllerComponent.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdAttackPrepared, out attackPrepared))
                    attackPrepared = 0;
                if (attackPrepared != 0)
                {
                    // 400 ms equals m_chargeDelay, so the charge effect appears at the point where
                    // OnAttackStart begins to count charge.
                    MyUpdateComponent.Static.Schedule(StartChargeEffect, 400);
                }
            }
        }

        /// <summary>
        /// Any state that includes sprint leaves combat mode. Other states re-enter combat mode
        /// only for ImmediateLocking weapons.
        /// </summary>
        private void OnMovementStateChanged(MyCharacterMovement oldState, MyCharacterMovement newState)
        {
            var def = Definition as MyMeleeWeaponBehaviorDefinition;
            if (newState.Modifier.HasFlag(MyCharacterMovementModifier.Sprint))
            {
                m_combat.RemoveCombatModeTracker(this);
                return;
            }

            if (def.ImmediateLocking)
                m_combat.AddCombatModeTracker(this);
        }

        /// <summary>
        /// Every OnHit event from the combat component puts the holder into combat mode and turns
        /// on target tracking, whatever the ImmediateLocking setting.
        /// </summary>
        private void OnHit(MyEntity attackerEntity, bool isMeleeAttack, float damage, Vector3D position, Vector3D normal)
        {
            m_combat.AddCombatModeTracker(this);
            m_combat.WantsTargetTracking = true;
        }

        /// <summary>
        /// Any target change cancels a pending combat-mode exit. For weapons without
        /// ImmediateLocking, losing the target schedules DelayedCombatEnd after the combat
        /// definition's CombatModeTimeout; for example, a 5 s timeout gives 5000 ms.
        /// </summary>
        private void OnTargetChanged(MyTargetTrackingComponent targetTrackingComponent, MyTargetLockableEntityComponent oldTarget, MyTargetLockableEntityComponent newTarget)
        {
            MyUpdateComponent.Static.RemoveFromUpdate(DelayedCombatEnd);

            if ((Definition as MyMeleeWeaponBehaviorDefinition).ImmediateLocking)
                return;

            if (newTarget == null)
                MyUpdateComponent.Static.Schedule(DelayedCombatEnd, (long)m_combat.Definition.CombatModeTimeout.TotalMilliseconds);
        }

        /// <summary>
        /// Runs 400 ms after the wind-up ends while input is still held. It schedules the
        /// full-charge signal 600 ms later, applies the charge effect, shows the charging direction
        /// on target tracking and reports a heavy attack that is not yet ready.
        /// </summary>
        private void StartChargeEffect(long deltaFrames)
        {
            if (MyCombatComponent.DebugDamage)
                MyDebugFloatingTexts.AddText(this.Holder.PositionComp.WorldAABB.Center, "Start Charge!", Color.Red, 1f, 1f);
            // AttackReady plus 400 ms plus 600 ms is about 1.0 s, which is where OnAttackStart's
            // clamp reaches 1.
            MyUpdateComponent.Static.Schedule(OnMaxChargeReached, 600);
            if (WeaponDefinition.ChargeEffect != null)
                m_statComponent.AddEffect(WeaponDefinition.ChargeEffect.Value);
            if (m_targetTracking != null)
                m_targetTracking.SetCharging(ActiveSwing.Direction);

            m_combat.OnHeavyAttackReady(false);
        }

        /// <summary>
        /// Signals that the heavy attack is fully charged; the debug text also shows when the
        /// combat component's floating texts are on.
        /// </summary>
        private void OnMaxChargeReached(long deltaFrames)
        {
            if (MyCombatComponent.DebugDamage || m_combat.DrawFloatingTexts)
                MyDebugFloatingTexts.AddText(this.Holder.PositionComp.WorldAABB.Center, "Max Charge!", Color.Red, 1f, 1f);
            m_combat.OnHeavyAttackReady(true);
        }

        /// <summary>
        /// Any change clears the charging indicator. Reaching 1 cancels pending charge callbacks
        /// both before and after OnAttackStart and drops the charge effect, so charge feedback
        /// stops once the swing is committed.
        /// </summary>
        private void OnAttackStartChanged(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue)
        {
            if (m_targetTracking != null)
                m_targetTracking.SetCharging(SwingDirection.None);
            if (newValue == 1f)
            {
                MyUpdateComponent.Static.RemoveFromUpdate(OnMaxChargeReached);
                OnAttackStart();

                MyUpdateComponent.Static.RemoveFromUpdate(StartChargeEffect);
                if (WeaponDefinition.ChargeEffect != null)
                    m_statComponent.RemoveEffect(WeaponDefinition.ChargeEffect.Value);
            }
        }

        /// <summary>
        /// Only a change to 1 resolves the hit, so a later reset of the variable does not strike
        /// again.
        /// </summary>
        private void OnAttackHitChanged(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue)
        {
            if (newValue == 1f)
            {
                OnAttackHit();
            }
        }

        /// <summary>
        /// Only a change to 1 finishes the swing.
        /// </summary>
        private void OnAttackFinishChanged(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue)
        {
            if (newValue == 1f)
            {
                OnAttackFinish();
            }
        }
        #endregion

        /// <summary>
        /// Reacts only when blocking stops and no target is tracked. ImmediateLocking weapons then
        /// keep combat mode and tracking, and other weapons drop both; when a target exists nothing
        /// changes.
        /// </summary>
        private void OnBlockStateChanged(MyCombatComponent combat, bool isBlocking)
        {
            if (isBlocking == false)
            {
                if (this.m_targetTracking == null || this.m_targetTracking.CurrentTarget == null)
                {
                    var def = Definition as MyMeleeWeaponBehaviorDefinition;
                    if (def.ImmediateLocking)
                    {
                        m_combat.AddCombatModeTracker(this);
                    }
                    else
                    {
                        m_combat.RemoveCombatModeTracker(this);
                    }
                    m_combat.WantsTargetTracking = def.ImmediateLocking;
                }
            }
        }

        /// <summary>
        /// Only primary swings react. Moving ActiveSwing into PreviousSwing keeps the Right/Left
        /// alternation going for the next swing. Pending charge callbacks are cancelled, and
        /// weapons without ImmediateLocking that have no useful target schedule the delayed exit
        /// from combat mode.
        /// </summary>
        private void OnSwingInterrupted()
        {
            if (ActiveAction != MyHandItemActionEnum.Primary)
                return;

            PreviousSwing = ActiveSwing;
            ActiveSwing = null;
            ActiveAction = MyHandItemActionEnum.None;
            Equipment.AllowEquipmentChange = true;
            ResetAttackVariables();

            MyUpdateComponent.Static.RemoveFromUpdate(StartChargeEffect);
            MyUpdateComponent.Static.RemoveFromUpdate(OnMaxChargeReached);

            var def = (Definition as MyMeleeWeaponBehaviorDefinition);

            if (!def.ImmediateLocking)
            {
                if (m_targetTracking == null || m_targetTracking.CurrentTarget == null || !m_combat.WantsTargetTracking)
                {
                    MyUpdateComponent.Static.Schedule(DelayedCombatEnd, (long)m_combat.Definition.CombatModeTimeout.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Each new effect triggers a check of the primary efficiency. If it has dropped to 0 while
        /// a primary action runs, the combat component is asked to interrupt the swing.
        /// </summary>
        private void OnEffectAdded(MyEntityStatComponent statComponent, MyStringHash effectCategory, MyEntityEffect effect)
        {
            if (GetToolEfficiencyMultiplier(MyHandItemActionEnum.Primary) == 0f && ActiveAction == MyHandItemActionEnum.Primary)
            {
                m_combat.InterruptSwing();
            }
        }

        /// <summary>
        /// Runs every fixed update while active but acts only once the block is raised. It
        /// recomputes the guarded region from AttackDirection each tick and calls StartBlocking
        /// with it again, so the block follows direction changes.
        /// </summary>
        [FixedUpdate(false, -1)]
        private void UpdateAttack()
        {
            if (ActiveAction == MyHandItemActionEnum.Secondary && m_blockRaised)
            {
                // Mirrored mapping: a Left attack direction guards the Right region and a Right
                // direction guards Left, while any other direction guards Center and Head
                // together.
                var region = HitRegionFlags.Center | HitRegionFlags.Head;

                switch (m_combat.AttackDirection)
                {
                    case SwingDirection.Left:
                        region = HitRegionFlags.Right;
                        break;
                    case SwingDirection.Right:
                        region = HitRegionFlags.Left;
                        break;
                    default:
                        region = HitRegionFlags.Center | HitRegionFlags.Head;
                        break;
                }
                if (WeaponDefinition.ChargeEffect != null)
                    m_statComponent.RemoveEffect(WeaponDefinition.ChargeEffect.Value);
                m_combat.StartBlocking(region, this, HandleBlock);
            }
        }

        /// <summary>
        /// Sends Primary to StartPrimary and Secondary to StartSecondary; both reset ActiveAction
        /// to None on failure. Equipment change is then locked only if an action survived.
        /// </summary>
        private void StartActionInternal()
        {
            if (ActiveAction == MyHandItemActionEnum.Primary)
                StartPrimary();
            else if (ActiveAction == MyHandItemActionEnum.Secondary)
                StartSecondary();
            else
                ActiveAction = MyHandItemActionEnum.None;
            if (ActiveAction != MyHandItemActionEnum.None)
                Equipment.AllowEquipmentChange = false;
            else
                Equipment.AllowEquipmentChange = true;
        }

        /// <summary>
        /// Handles input release. For Primary it clears AttackPrepared so OnAttackReadyChanged will
        /// not start charging, cancels pending charge callbacks and stamps m_swingTimeAt for the
        /// charge calculation; ActiveAction stays Primary until OnAttackFinish. Releasing Secondary
        /// lowers the block at once.
        /// </summary>
        private void EndActionInternal()
        {
            switch (ActiveAction)
            {
                case MyHandItemActionEnum.None:
                    break;
                case MyHandItemActionEnum.Primary:
                    {
                        if (m_animationController != null)
                        {
                            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdAttackPrepared, 0);
                        }
                        MyUpdateComponent.Static.RemoveFromUpdate(StartChargeEffect);
                        MyUpdateComponent.Static.RemoveFromUpdate(OnMaxChargeReached);
                        m_swingTimeAt = MySession.Static.ElapsedGameTime;
                        break;
                    }
                case MyHandItemActionEnum.Secondary:
                    RestSecondary();
                    break;
            }
        }

        /// <summary>
        /// Uses the charged attack when asked for and defined, otherwise the light attack; a swing
        /// with neither fails. Any stat below its cost fails and resets ActiveAction, and stats the
        /// holder lacks are ignored. For example, stamina 10 against cost 15 fails, while cost 10
        /// passes.
        /// </summary>
        private bool CanAffordSwing(bool isChargedAttack)
        {
            var hit = ActiveSwing.LightAttack;
            if (isChargedAttack && ActiveSwing.ChargedAttack != null)
                hit = ActiveSwing.ChargedAttack;
            if (hit == null)
                return false;
            foreach (var item in hit.StatCosts)
            {
                MyEntityStat stat = null;
                if (m_statComponent.TryGetStat(item.Stat, out stat) && stat != null)
                    if (stat.Current < item.Cost)
                    {
                        ActiveAction = MyHandItemActionEnum.None;
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Clears the attacking, swinging and charge state on the combat component that every
        /// action path reads.
        /// </summary>
        private void ResetAttackVariables()
        {
            m_combat.IsAttacking = false;
            m_combat.IsSwinging = false;
            m_combat.ResetSwingCharge();
        }

        #region primary
        /// <summary>
        /// Picks the next swing, checks the cost of its light attack and starts its animation.
        /// Failure at any step leaves ActiveAction as None for StartAction to detect. Entering
        /// combat mode also cancels any pending DelayedCombatEnd.
        /// </summary>
        private void StartPrimary()
        {
            ResetAttackVariables();
            if (WeaponDefinition == null)
            {
                ActiveAction = MyHandItemActionEnum.None;
                return;
            }

            // Saved before SelectSwing overwrites ActiveSwing, so the alternation compares against
            // the swing just finished.
            PreviousSwing = ActiveSwing;
            SelectSwing();

            if (ActiveSwing == null || !CanAffordSwing(false))
            {
                ActiveAction = MyHandItemActionEnum.None;
                return;
            }

            if (m_animationController != null)
            {
                m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStartActionAnimation);
                float toolAction;
                m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolAction);
                toolAction = Math.Max(0, toolAction + 1);
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolAction);
                // AttackPrepared set to 1 marks primary input as held; OnAttackReadyChanged reads
                // it and EndActionInternal clears it.
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdAttackPrepared, 1);
                m_animationController.TriggerAction(ActiveSwing.Animation);
                m_combat.IsSwinging = true;
            }
            else
                ActiveAction = MyHandItemActionEnum.None;
            if (ActiveAction != MyHandItemActionEnum.None)
                m_combat.AddCombatModeTracker(this);

            MyUpdateComponent.Static.RemoveFromUpdate(DelayedCombatEnd);
        }

        /// <summary>
        /// Always starts from the Forward swing. A player holder with no combat target alternates
        /// swings: a missing or Left previous swing gives Right and any other gives Left, so
        /// repeated presses go Right, Left, Right. With a target, or for holders that are not
        /// players, the swing follows AttackDirection.
        /// </summary>
        private void SelectSwing()
        {
            ActiveSwing = WeaponDefinition.Forward; // Defaults to forward

            // Counts as a player only when the holder's identity has a character controller;
            // holders without an identity do not count.
            bool isPlayer = (MyIdentities.Static.GetIdentityFromEntity(Holder)?.Controller) is MyCharacterControllerComponent;

            if (m_combat.CurrentTarget == null && isPlayer)
            {
                // Secondary points the direction Forward and keeps the Forward swing, so the block
                // guards Center and Head.
                if (ActiveAction == MyHandItemActionEnum.Secondary)
                {
                    m_combat.SetAttackDirection(SwingDirection.Forward);
                }
                else
                {
                    if (PreviousSwing == null || PreviousSwing.Direction == SwingDirection.Left)
                    {
                        m_combat.SetAttackDirection(SwingDirection.Right);
                        ActiveSwing = WeaponDefinition.Right;
                    }
                    else
                    {
                        m_combat.SetAttackDirection(SwingDirection.Left);
                        ActiveSwing = WeaponDefinition.Left;
                    }
                }
            }
            else
            {
                // Center falls back to Forward when the weapon defines no Center swing, and any
                // direction not listed keeps the Forward default.
                switch (m_combat.AttackDirection)
                {
                    case SwingDirection.Left:
                        ActiveSwing = WeaponDefinition.Left;
                        return;
                    case SwingDirection.Right:
                        ActiveSwing = WeaponDefinition.Right;
                        return;
                    case SwingDirection.Center:
                        if (WeaponDefinition.Center != null)
                            ActiveSwing = WeaponDefinition.Center;
                        else
                            ActiveSwing = WeaponDefinition.Forward;
                        return;
                }
            }
        }

        /// <summary>
        /// Scheduled by OnAttackStart. It does nothing if the action ended or the swing was cleared
        /// during the delay, and stopPrevious false lets the sound overlap earlier ones.
        /// </summary>
        private void PlaySwingSound(long intervalMilliseconds)
        {
            if (ActiveAction == MyHandItemActionEnum.None || ActiveSwing == null)
                return;

            if (m_soundComponent != null)
            {
                m_soundComponent.StartSecondarySound(ActiveSwing.SwingSound, stopPrevious: false);
            }
        }

        /// <summary>
        /// Commits the swing when AttackStart reaches 1. It schedules the swing sound, marks
        /// IsAttacking, turns hold time into charge, and pays the stat costs of the chosen attack.
        /// </summary>
        private void OnAttackStart()
        {
            if (ActiveAction == MyHandItemActionEnum.None || ActiveSwing == null)
                return;

            // The sound waits 200 ms, or 100 ms for Right swings in first person.
            long delay = 200;
            if (MyCameraComponent.ActiveCamera is MyFirstPersonCameraComponent && m_combat.AttackDirection == SwingDirection.Right)
                delay = 100;
            MyUpdateComponent.Static.Schedule(PlaySwingSound, delay);
            m_combat.IsAttacking = true;
            // Charge = clamp((hold − 0.4) / 0.6, 0, 1): a hold of 0.3 s gives 0, 0.7 s gives 0.5,
            // and 1.3 s gives 1. A stale m_swingTimeAt earlier than m_chargeTimeAt gives a
            // negative hold and so 0.
            float timeElapsed = (float)(double)(m_swingTimeAt - m_chargeTimeAt).TotalSeconds;
            m_combat.OnStartHeavyAttack(MathHelper.Clamp((timeElapsed - m_chargeDelay) / m_chargeDuration, 0f, 1f));
            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdAttackCharge, m_combat.SwingCharge);
            if (m_combat.SwingCharge > 0f && MyCombatComponent.DebugDamage)
            {
                // A random offset of up to ±0.25 on each axis spreads out repeated debug texts.
                Vector3D pos = new Vector3D(MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25);
                MyDebugFloatingTexts.AddText(this.Holder.PositionComp.WorldAABB.Center + pos, "Charged attack!", Color.White, 1f, m_chargeDelay);
            }
            if (m_targetTracking != null)
                m_targetTracking.TryEnsureTarget(true);
            // Any charge above 0 switches to the charged attack's data if the swing defines one;
            // the same choice is repeated in OnAttackHit and HandleDirectDamage.
            var hit = ActiveSwing.LightAttack;
            if (m_combat.SwingCharge > 0f && ActiveSwing.ChargedAttack != null)
                hit = ActiveSwing.ChargedAttack;
            if (hit != null)
            {
                // Costs are subtracted here, at swing start, not when the hit lands; stats the
                // holder lacks are skipped.
                foreach (var item in hit.StatCosts)
                {
                    MyEntityStat stat = null;
                    if (m_statComponent.TryGetStat(item.Stat, out stat) && stat != null)
                        stat.Current -= item.Cost;
                }
            }
        }

        /// <summary>
        /// Resolves the swing when AttackHit reaches 1. The combat component's DoSwing is tried
        /// first; if it reports nothing, GetHitTarget's detection is used and the kind of target
        /// decides how damage is dealt. IsAttacking is cleared on every exit.
        /// </summary>
        private void OnAttackHit()
        {
            if (m_stance != null)
                m_stance.ResetCombatStance();

            MyEntity hitTarget = null;


            if (ActiveSwing == null)
            {
                m_combat.WantsTargetTracking = true;
                m_combat.IsAttacking = false;
                return;
            }

            var hit = ActiveSwing.LightAttack;
            if (m_combat.SwingCharge > 0f && ActiveSwing.ChargedAttack != null)
                hit = ActiveSwing.ChargedAttack;

            // Effects come from whichever attack was chosen just above, and are null when the
            // swing has no attack data.
            var appliedEffects = hit?.AppliedEffects;

            var hits = new List<MyCombatComponent.HitResult>();
            // The last argument asks for a single target unless the attack allows several; it is
            // also true when there is no attack data.
            if (m_combat.DoSwing(Item.GetDefinition(), WeaponMaterial, ActiveSwing, hits, hit == null || !hit.AttackMultipleTargets))
            {
                m_combat.WantsTargetTracking = true;
                foreach (var _hit in hits)
                {
                    hitTarget = _hit.Target;
                    // The impact shake region mirrors the swing: a Left swing shakes Right, a
                    // Right swing shakes Left, and any other swing shakes Center.
                    switch (ActiveSwing.Direction)
                    {
                        case SwingDirection.Left:
                            m_combat.PerformImpactShake(HitRegion.Right, _hit.BlockResponse, m_combat.SwingCharge);
                            break;
                        case SwingDirection.Right:
                            m_combat.PerformImpactShake(HitRegion.Left, _hit.BlockResponse, m_combat.SwingCharge);
                            break;
                        default:
                            m_combat.PerformImpactShake(HitRegion.Center, _hit.BlockResponse, m_combat.SwingCharge);
                            break;
                    }
                    HandleDurabilityChange();
                    // Any block response other than NotBlocked counts as Blocked contact in the
                    // converted hit region, or NoHit when the result has no target. Unblocked
                    // results apply Hit effects only when a target exists.
                    if (appliedEffects != null && appliedEffects.Count > 0)
                        if (_hit.BlockResponse != MyCombatComponent.BlockResponseEnum.NotBlocked)
                        {
                            if (hitTarget == null)
                                HandleEffect(hitTarget, appliedEffects, MyWeaponEffect.ContactTypes.NoHit, MyWeaponEffect.HitRegions.None);
                            else
                                HandleEffect(hitTarget, appliedEffects, MyWeaponEffect.ContactTypes.Blocked, ConvertHitRegion(_hit.HitRegion));
                        }
                        else
                        {
                            if (hitTarget != null)
                                HandleEffect(hitTarget, appliedEffects, MyWeaponEffect.ContactTypes.Hit, ConvertHitRegion(_hit.HitRegion));
                        }
                }
                m_combat.IsAttacking = false;

                if (m_targetTracking != null)
                    m_targetTracking.FlashImpact(ActiveSwing.Direction);
            }
            else
            {
                var hitInfo = new MyHitInfo();
                // Fallback path: this also refreshes the Target field that HandleDirectDamage and
                // the destruction effects read.
                hitTarget = GetHitTarget(out hitInfo);
                if (hitTarget != null)
                {
                    // A target that is closing ends the swing with no damage or effects.
                    if (hitTarget.MarkedForClose)
                    {
                        m_combat.IsAttacking = false;
                        return;
                    }

                    // Distance is measured from the combat aim position to the detected hit point
                    // and compared against RangeSquared as a squared length; beyond it, only NoHit
                    // effects apply.
                    var dist = hitInfo.Position - m_combat.AimPosition;

                    // Out of range.
                    if (dist.LengthSquared() > ActiveSwing.RangeSquared)
                    {
                        if (appliedEffects != null && appliedEffects.Count > 0)
                            HandleEffect(hitTarget, appliedEffects, MyWeaponEffect.ContactTypes.NoHit, MyWeaponEffect.HitRegions.None);
                        m_combat.IsAttacking = false;
                        return;
                    }

                    // Entities with a target-lockable component take direct damage and keep target
                    // tracking on.
                    if (hitTarget.Get<MyTargetLockableEntityComponent>() != null)
                    {
                        // The shake is only requested on the server; HandleDirectDamage likewise
                        // deals damage only there.
                        if (Sandbox.Game.Multiplayer.Sync.IsServer)
                            m_combat.PerformImpactShake(HitRegion.Center, MyCombatComponent.BlockResponseEnum.NotBlocked, m_combat.SwingCharge);
                        HandleDirectDamage(hitTarget, hitInfo);
                        m_combat.IsAttacking = false;
                        m_combat.WantsTargetTracking = true;
                        return;
                    }

                    if (Sandbox.Game.Multiplayer.Sync.IsServer)
                        m_combat.PerformImpactShake(HitRegion.Center, MyCombatComponent.BlockResponseEnum.NotBlocked, m_combat.SwingCharge);

                    // A damage receiver that is not a combatant takes direct damage. Otherwise a
                    // parent with a grid destruction component takes it, and anything else only
                    // costs durability and gets a decal and a destruction effect.
                    if ((hitTarget is IMyDamageReceiver || hitTarget.Components.Contains<IMyDamageReceiver>()) && !hitTarget.Components.Contains<MyCombatComponent>())
                    {
                        HandleDirectDamage(hitTarget, hitInfo);
                    }
                    else
                    {
                        if (hitTarget.Parent != null && hitTarget.Parent.Get<MyGridDestructionComponent>() != null)
                        {
                            HandleDirectDamage(hitTarget.Parent, hitInfo);
                        }
                        else
                        {
                            HandleDurabilityChange();
                            MyDecals.HandleAddDecal(hitTarget, hitInfo);
                            MyDestructionEffectsComponent.PlayEffect(WeaponMaterial, Target.HitMaterial, Target.Position, Target.Normal);
                        }
                    }
                    m_combat.IsAttacking = false;
                    return;
                }

                // Nothing was detected, so only NoHit effects apply; with a null target,
                // HandleEffect can only land Self operations.
                if (appliedEffects != null && appliedEffects.Count > 0)
                    HandleEffect(hitTarget, appliedEffects, MyWeaponEffect.ContactTypes.NoHit, MyWeaponEffect.HitRegions.None);
            }
            m_combat.IsAttacking = false;
        }

        /// <summary>
        /// Converts the combat hit region to the weapon-effect region: Right maps to LeftArm, Left
        /// to RightArm, Bottom to Feet and Center to Chest. Any value not listed gives None.
        /// </summary>
        private Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions ConvertHitRegion(Medieval.Definitions.Components.HitRegion hitRegion)
        {
            switch (hitRegion)
            {
                case Medieval.Definitions.Components.HitRegion.None:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.None;
                case Medieval.Definitions.Components.HitRegion.Bottom:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.Feet;
                case Medieval.Definitions.Components.HitRegion.Back:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.Back;
                case Medieval.Definitions.Components.HitRegion.Right:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.LeftArm;
                case Medieval.Definitions.Components.HitRegion.Left:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.RightArm;
                case Medieval.Definitions.Components.HitRegion.Center:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.Chest;
                case Medieval.Definitions.Components.HitRegion.Head:
                    return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.Head;
            }
            return Sandbox.Definitions.Components.Entity.Stats.Effects.MyWeaponEffect.HitRegions.None;

        }

        /// <summary>
        /// Ends a primary swing when AttackFinish reaches 1. It subtracts 1 from ToolAction, stops
        /// the action animation, frees equipment, schedules the combat-mode exit when no target is
        /// tracked, clears swing state and processes the hand items queue so a queued input can
        /// start.
        /// </summary>
        private void OnAttackFinish()
        {
            float toolAction;
            m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolAction);
            toolAction = Math.Max(0, toolAction - 1);
            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolAction);
            m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);

            ActiveAction = MyHandItemActionEnum.None;
            m_combat.IsAttacking = false;
            Equipment.AllowEquipmentChange = true;

            var def = (Definition as MyMeleeWeaponBehaviorDefinition);

            if (!def.ImmediateLocking)
            {
                if (m_targetTracking == null || m_targetTracking.CurrentTarget == null || !m_combat.WantsTargetTracking)
                {
                    MyUpdateComponent.Static.Schedule(DelayedCombatEnd, (long)m_combat.Definition.CombatModeTimeout.TotalMilliseconds);
                }
            }

            // A holder who is sprinting leaves combat mode right away instead of waiting for the
            // timeout.
            if (m_movementComponent.IsSprinting)
            {
                m_combat.RemoveCombatModeTracker(this);
            }

            m_combat.IsSwinging = false;
            m_combat.ResetSwingCharge();
            StillHandlingInput = false;
            ActiveAction = MyHandItemActionEnum.None;
            HandItemsComponent.ProcessQueue();
        }

        /// <summary>
        /// Scheduled after CombatModeTimeout. It returns early if a target is still tracked and
        /// tracking is wanted, or if SwingCharge is above 0; otherwise it leaves combat mode and
        /// stops target tracking.
        /// </summary>
        private void DelayedCombatEnd(long deltaFrames)
        {
            if (m_targetTracking != null && m_targetTracking.CurrentTarget != null && m_combat.WantsTargetTracking)
                return;

            if (m_combat.SwingCharge > 0f)
                return;

            m_combat.RemoveCombatModeTracker(this);
            m_combat.WantsTargetTracking = false;
        }

        /// <summary>
        /// Runs the targeting component's detection and stores the result in Target. When detection
        /// finds nothing but a tracked target is still alive, a ray cast from the holder's bounds
        /// centre to the target's supplies the hit instead. hitInfo always comes from Target, and
        /// the returned entity may be null.
        /// </summary>
        private MyEntity GetHitTarget(out MyHitInfo hitInfo)
        {
            if (TargetingComponent == null)
            {
                MyLog.Default.Error("Targeting component is null. Should not happen. Inform developers.");
                hitInfo = new MyHitInfo();
                return null;
            }
            TargetingComponent.DoDetection();

            Target = TargetingComponent.Detected;

            // When we don't find anything, we want to try to find something to hit.
            // This is because we want to always hit, when possible!
            if (Target.Entity == null)
            {
                // The ray only runs toward a tracked target whose entity exists and is not
                // closing.
                if (m_targetTracking != null && m_targetTracking.CurrentTarget != null && m_targetTracking.CurrentTarget.Entity != null && !m_targetTracking.CurrentTarget.Entity.MarkedForClose)
                {
                    var hits = new List<MyPhysicsSandbox.HitInfo>();
                    MyPhysicsSandbox.CastRay(
                        Holder.PositionComp.WorldAABB.Center,
                        m_targetTracking.CurrentTarget.Entity.PositionComp.WorldAABB.Center,
                        hits,
                        VRage.Physics.MyPhysics.CollisionLayers.DefaultCollisionLayer);

                    foreach (var h in hits)
                    {
                        var nent = h.HkHitInfo.GetHitEntity();
                        // Takes the first entry in the hit list that is neither the holder nor an
                        // entity directly parented to it.
                        if (nent != Holder && nent.Parent != Holder)
                        {
                            // HitMaterial falls back to NullOrEmpty when the hit body has no
                            // physics component, and HitDistance is measured from the holder's
                            // bounds centre.
                            Target = new MyDetectedEntityProperties()
                            {
                                Entity = nent,
                                Position = h.Position,
                                Normal = h.HkHitInfo.Normal,
                                ShapeKey = h.HkHitInfo.GetShapeKey(0),
                                HitMaterial = (h.HkHitInfo.Body?.UserObject as MyPhysicsComponentBase)?.GetMaterialAt(h.Position) ?? MyStringHash.NullOrEmpty,
                                HitDistance = (float)(h.Position - this.Holder.PositionComp.WorldAABB.Center).Length()
                            };
                            break;
                        }
                    }
                }
            }
            hitInfo.Normal = Target.Normal;
            hitInfo.Position = Target.Position;
            hitInfo.ShapeKey = Target.ShapeKey;
            // Velocity is filled with the aim's forward direction, and StartPosition with the aim
            // origin.
            hitInfo.Velocity = TargetingComponent.AimTransform.Rotation.Forward;
            hitInfo.StartPosition = TargetingComponent.AimTransform.Position;

            return Target.Entity;
        }

        /// <summary>
        /// Applies one melee blow to target. HardnessLimited weapons first compare materials, and a
        /// target harder than the weapon stops the blow. Otherwise damage goes to the damage
        /// receiver of target or of its parent; damage and effects are applied only on the server,
        /// while durability, decal and destruction effect run on every machine when a receiver
        /// exists.
        /// </summary>
        private void HandleDirectDamage(MyEntity target, MyHitInfo hitInfo)
        {
            var hit = ActiveSwing.LightAttack;
            if (m_combat.SwingCharge > 0f && ActiveSwing.ChargedAttack != null)
                hit = ActiveSwing.ChargedAttack;
            var appliedEffects = hit?.AppliedEffects;
            if (WeaponDefinition.HardnessLimited)
            {
                MyPhysicalMaterialDefinition targetMaterial = null;
                if (MyDefinitionManager.TryGet(Target.HitMaterial, out targetMaterial))
                {
                    MyPhysicalMaterialDefinition weaponMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(WeaponMaterial);
                    if (targetMaterial != null && weaponMaterial != null)
                    {
                        // For example, a target of hardness 6 against a weapon of hardness 4 stops
                        // the blow, while equal hardness lets it through.
                        if (targetMaterial.Hardness > weaponMaterial.Hardness)
                        {
                            HandleDurabilityChange();
                            MyDestructionEffectsComponent.PlayEffect(WeaponMaterial, Target.HitMaterial, Target.Position, Target.Normal);
                            m_combat.PlayBlockedAnimation(this.Holder, null, MyCombatComponent.BlockResponseEnum.Blocked);
                            if (appliedEffects != null && appliedEffects.Count > 0)
                                if (target == null)
                                    HandleEffect(target, appliedEffects, MyWeaponEffect.ContactTypes.NoHit, MyWeaponEffect.HitRegions.None);
                                else
                                    HandleEffect(target, appliedEffects, MyWeaponEffect.ContactTypes.Blocked, MyWeaponEffect.HitRegions.None);

                            return; // Too hard for the weapon :(
                        }
                    }
                    else
                    {
                        // Missing material definitions are logged and the blow continues without
                        // the hardness check.
                        if (targetMaterial == null)
                            MyLog.Default.Error("Missing materialDefinition for:" + Target.HitMaterial.String);
                        if (weaponMaterial == null)
                            MyLog.Default.Error("Missing materialDefinition for:" + Item.GetDefinition().Id.SubtypeName);
                    }
                }
            }

            var damaged = target;
            // The receiver is looked up on the entity itself, then on its components, then on its
            // parent's components; damaged follows whichever entity supplied the receiver.
            var receiver = target as IMyDamageReceiver ?? target.Components.Get<IMyDamageReceiver>();


            if (receiver == null)
            {
                receiver = target?.Parent?.Components.Get<IMyDamageReceiver>();
                if (receiver != null)
                    damaged = target?.Parent;
            }

            if (receiver != null)
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    var damage = 0f;

                    if (hit != null)
                    {
                        // Charged attacks interpolate by charge, so minimum 10, maximum 30 and
                        // charge 0.25 give 15. Light attacks draw a random value between minimum
                        // and maximum.
                        damage = hit.IsChargedAttack ? MathHelper.Lerp(hit.MinimumDamage, hit.MaximumDamage, m_combat.SwingCharge) : MyRandom.Instance.Next(hit.MinimumDamage, hit.MaximumDamage);
                    }

                    var info = new MyDamageInformation(damage, VRage.Game.MyDamageType.Weapon, Holder)
                    {
                        DamagedEntity = damaged,
                        HitInfo = hitInfo
                    };
                    receiver.DoDamage(info);
                    if (appliedEffects != null && appliedEffects.Count > 0)
                        if (target == null)
                            HandleEffect(target, appliedEffects, MyWeaponEffect.ContactTypes.NoHit, MyWeaponEffect.HitRegions.None);
                        else
                            HandleEffect(target, appliedEffects, MyWeaponEffect.ContactTypes.Hit, MyWeaponEffect.HitRegions.None);
                }
                HandleDurabilityChange();
                MyDecals.HandleAddDecal(target, hitInfo);
                MyDestructionEffectsComponent.PlayEffect(WeaponMaterial, Target.HitMaterial, Target.Position, Target.Normal);
            }
        }

        /// <summary>
        /// While idle, re-selects the swing so the range matches the swing that would start next,
        /// and returns -1 when no swing is available. During an action it reports the active
        /// swing's range.
        /// </summary>
        public override float TargetingDistance
        {
            get
            {
                if (ActiveAction == MyHandItemActionEnum.None)
                    SelectSwing();
                if (ActiveSwing == null)
                    return -1f;
                return ActiveSwing.Range;
            }
        }

        /// <summary>
        /// Applies every weapon effect whose contact-type and hit-region flags include the given
        /// values. Each of its operations goes to the holder's stats, the target's, or both,
        /// according to Affectee; with a null target, or one without stats, only Self operations
        /// land.
        /// </summary>
        private void HandleEffect(MyEntity target, IEnumerable<MyWeaponEffect> effects, MyWeaponEffect.ContactTypes contactType, MyWeaponEffect.HitRegions hitRegion)
        {
            MyEntityStatComponent targetStats = null;
            if (target != null)
                targetStats = target.Components.Get<MyEntityStatComponent>();
            foreach (var effect in effects)
            {
                if (effect.ContactType.HasFlag(contactType) && effect.HitRegion.HasFlag(hitRegion))
                {
                    foreach (var item in effect.Effects)
                    {
                        if (effect.Affectee.HasFlag(MyWeaponEffect.AffecteeSetting.Self))
                            m_statComponent.AddOperation(item);
                        if (effect.Affectee.HasFlag(MyWeaponEffect.AffecteeSetting.Target))
                            if (targetStats != null)
                                targetStats.AddOperation(item);
                    }
                }
            }
        }

        /// <summary>
        /// Durability loss depends on the weapon material and the target material, which defaults
        /// to Target.HitMaterial. The loss is negated before it goes to UpdateDurability.
        /// </summary>
        private void HandleDurabilityChange(MyPhysicalMaterialDefinition other = null)
        {
            MyPhysicalMaterialDefinition weaponMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(WeaponMaterial, false);
            MyPhysicalMaterialDefinition targetMaterial = other ?? MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(Target.HitMaterial, false);

            UpdateDurability(-(MyDurabilityHelper.GetDurabilityLoss(weaponMaterial, targetMaterial)));
        }
        #endregion

        #region block
        /// <summary>
        /// No costs means the block is free. Otherwise every stat the holder has must cover its
        /// cost; stamina 4 against cost 5 refuses the block. Unlike CanAffordSwing it leaves
        /// ActiveAction alone, and StartSecondary resets it instead.
        /// </summary>
        private bool CanAffordBlock()
        {
            var costs = WeaponDefinition.BlockCost;
            if (costs == null || costs.Count == 0)
                return true;
            foreach (var cost in costs)
            {
                MyEntityStat stat = null;
                if (m_statComponent.TryGetStat(cost.Stat, out stat) && stat != null)
                    if (stat.Current < cost.Cost)
                        return false;
            }
            return true;
        }

        /// <summary>
        /// Raises a block. It checks cost and CanBlock, applies the block effect, starts the block
        /// animation and schedules OnBlockRaised after BlockRaiseTime milliseconds; until then
        /// m_blockRaised stays false and nothing is blocked. Both refusals reset ActiveAction.
        /// </summary>
        private void StartSecondary()
        {
            if (!CanAffordBlock())
            {
                ActiveAction = MyHandItemActionEnum.None;
                return;
            }

            int raiseTime;
            MyStringId animation;
            MyDefinitionId? effect;

            if (WeaponDefinition.CanBlock)
            {
                effect = WeaponDefinition.BlockEffect;
                raiseTime = WeaponDefinition.BlockRaiseTime;
                animation = WeaponDefinition.BlockAnimation;
            }
            else
            {
                ActiveAction = MyHandItemActionEnum.None;
                return;
            }

            if (effect != null && m_statComponent != null)
            {
                // The handler is subscribed before the effect is added, so removal of the block
                // effect by any path lowers the block through RestSecondary.
                m_statComponent.OnEffectRemoved += statComponent_OnEffectRemoved;
                m_statComponent.AddEffect(effect.Value);
            }

            if (m_animationController != null)
            {
                m_animationController.TriggerAction(animation);
                // The block animation id also serves as a variable name; it is set to 1 here and
                // back to 0 in RestSecondary.
                m_animationController.Variables.SetValue(animation, 1);
            }

            m_combat.IsSwinging = false;

            m_blockRaised = false;
            MyUpdateComponent.Static.Schedule(OnBlockRaised, (long)raiseTime);
            // Cancels a pending charge start, as when StartAction turns a primary wind-up into a
            // block.
            MyUpdateComponent.Static.RemoveFromUpdate(StartChargeEffect);
        }

        /// <summary>
        /// Unsubscribes itself and lowers the block once the block effect is removed, and ignores
        /// any other removed effect. If the weapon has no block effect, it only unsubscribes.
        /// </summary>
        private void statComponent_OnEffectRemoved(MyEntityStatComponent statComponent, MyStringHash effectCategory, MyEntityEffect effect)
        {
            if (WeaponDefinition.BlockEffect == null)
            {
                statComponent.OnEffectRemoved -= statComponent_OnEffectRemoved;
                return;
            }
            if (effect.Definition.Id == WeaponDefinition.BlockEffect.Value)
            {
                statComponent.OnEffectRemoved -= statComponent_OnEffectRemoved;
                RestSecondary();
            }
        }

        /// <summary>
        /// Lowers the block on input release or when the block effect is removed. It stops the
        /// action animation, subtracts 1 from ToolAction, clears the block variable, stops
        /// blocking, removes the block effect and frees equipment.
        /// </summary>
        private void RestSecondary()
        {
            if (m_animationController != null)
            {
                m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);
                float toolAction;
                m_animationController.Variables.GetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, out toolAction);
                toolAction = Math.Max(0, toolAction - 1);
                m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdToolAction, toolAction);
                if (WeaponDefinition.CanBlock)
                    m_animationController.Variables.SetValue(WeaponDefinition.BlockAnimation, 0);
            }

            m_blockRaised = false;
            m_combat.StopBlocking(this);

            if (WeaponDefinition.BlockEffect != null)
            {
                var statComponent = Holder.Components.Get<MyEntityStatComponent>();
                if (statComponent != null)
                    statComponent.RemoveEffect(WeaponDefinition.BlockEffect.Value);
            }

            ActiveAction = MyHandItemActionEnum.None;
            Equipment.AllowEquipmentChange = true;
        }

        /// <summary>
        /// Fires BlockRaiseTime milliseconds after StartSecondary, and does nothing if the block
        /// was already released. It guards the region mirrored from the attack direction with
        /// HandleBlock as the callback, and from then on UpdateAttack keeps that region current.
        /// </summary>
        private void OnBlockRaised(long deltaframes)
        {
            if (ActiveAction != MyHandItemActionEnum.Secondary)
                return;

            var region = HitRegionFlags.Center | HitRegionFlags.Head;

            switch (m_combat.AttackDirection)
            {
                case SwingDirection.Left:
                    region = HitRegionFlags.Right;
                    break;
                case SwingDirection.Right:
                    region = HitRegionFlags.Left;
                    break;
                default:
                    region = HitRegionFlags.Center | HitRegionFlags.Head;
                    break;
            }

            // Setting this flag lets UpdateAttack take over refreshing the region on later ticks.
            m_blockRaised = true;
            m_combat.StartBlocking(region, this, HandleBlock);

            if (m_targetTracking != null)
                m_targetTracking.SetCharging(SwingDirection.None);
        }
        #endregion
    }
}
