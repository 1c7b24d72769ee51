/*
 * Drives a hostile humanoid bot as a coroutine state machine. It wanders while a parallel search
 * looks for the nearest detectable hostile, then chases that target along computed paths. Once
 * within attack range it attacks with light and periodic heavy swings, and it goes back to
 * wandering when the target dies, becomes invalid or escapes. Each state change stops all
 * coroutines on the coroutine component and starts the next state. ActiveTarget is the shared
 * target: SetTarget subscribes to its death and position events and ClearTarget releases them.
 * Damage and stuck events from sibling components can interrupt any state and redirect it.
 */
using Medieval.Definitions.Combat;
using Medieval.Entities.Components.Combat;
using Medieval.GameSystems;
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;
using Sandbox.Entities.Components;
using Sandbox.Game;
using Sandbox.Game.AI;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using System;
using System.Collections;
using System.Collections.Generic;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Interfaces;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Input.Input;
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.AI
{
    /// <summary>
    /// Needs combat, hand-item, equipment, damage-receiver and detector components on the entity,
    /// which are injected into the Automatic fields below; the event hookups still check them for
    /// null before subscribing.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_BarbarianBehavior))]
    [MyDependency(typeof(MyCombatComponent))]
    [MyDependency(typeof(MyCharacterHandItemsComponent))]
    [MyDependency(typeof(MyEntityEquipmentComponent))]
    [MyDependency(typeof(IMyDamageReceiver), Recursive = true)]
    [MyDependency(typeof(MyAiDetectorComponent))]
    public class MyBarbarianBehavior : MyBaseAIBehavior
    {
        #region Component caching

        [Automatic]
        protected readonly MyCombatComponent m_combatComponent = null;
        [Automatic]
        protected readonly MyCharacterHandItemsComponent m_handItemsComponent = null;
        [Automatic]
        protected readonly MyEntityEquipmentComponent m_equipmentComponent = null;
        [Automatic]
        protected readonly IMyDamageReceiver m_damageComponent = null;
        [Automatic]
        protected readonly MyAiDetectorComponent m_detectorComponent = null;

        #endregion

        /// <summary>
        /// Set by OnBlocked and cleared before each swing, so after a swing it tells AttackTarget
        /// whether to add the block delay.
        /// </summary>
        private bool m_wasBlocked = false;
        /// <summary>
        /// True only between the press and release of a heavy attack; if that coroutine is stopped
        /// mid-charge, WanderAround sends the release so the primary action is not left held.
        /// </summary>
        private bool m_isAttackCharged = false;
        /// <summary>
        /// Target saved when HandleStuck switches to attacking an obstacle; AttackTarget returns to
        /// it once the obstacle is no longer valid, and FindEnemy clears it.
        /// </summary>
        protected MyEntity m_memorizedTarget = null;

        public MyBarbarianBehavior() : base()
        {
        }

        /// <summary>
        /// Hard cast, so it throws if AIDefinition is of another type; HumanoidDefinition instead
        /// yields null, which UpdateEquipment treats as having no equipment list.
        /// </summary>
        private MyBarbarianBehaviorDefinition Definition => (MyBarbarianBehaviorDefinition)AIDefinition;
        private MyHumanoidBotDefinition HumanoidDefinition => BotDefinition as MyHumanoidBotDefinition;
        protected MyEntity ActiveTarget { get; private set; } = null;
        /// <summary>
        /// Squared distance between bounding-box centers, or double.MaxValue when the active target
        /// is invalid, so every "within range" test fails for a missing target without an extra
        /// check.
        /// </summary>
        protected double DistanceToTargetSq => IsTargetValid() ? Vector3D.DistanceSquared(ActiveTarget.PositionComp.WorldAABB.Center, Entity.PositionComp.WorldAABB.Center) : double.MaxValue;

        /// <summary>
        /// One path buffer shared by chasing, in-range waiting and fleeing; it is reset when
        /// attacking starts or when the target moves too far.
        /// </summary>
        protected NavigationResult PathToTarget { get; private set; } = new NavigationResult();

        /// <summary>
        /// Target center at the time the current path was followed; OnTargetMoved compares against
        /// it to decide whether the path is stale.
        /// </summary>
        private Vector3D m_lastTargetPosition = Vector3D.Zero;
        /// <summary>
        /// Recent swing directions, trimmed to the last two by SelectNextAttackDirection.
        /// </summary>
        protected List<SwingDirection> m_attackHistory = new List<SwingDirection>();

        protected override IEnumerator InitialState => WanderAround();

        #region Event handling

        /// <summary>
        /// Subscribes to block and damage events; OnRemovedFromScene removes the same handlers, so
        /// the two must stay paired.
        /// </summary>
        protected override void OnAddedToSceneInternal()
        {
            base.OnAddedToSceneInternal();

            if (m_combatComponent != null)
            {
                m_combatComponent.OnBlocked += OnBlocked;
            }

            if (m_damageComponent != null)
            {
                m_damageComponent.DamageTaken += OnDamageTaken;
            }
        }

        public override void OnRemovedFromScene()
        {
            if (m_combatComponent != null)
            {
                m_combatComponent.OnBlocked -= OnBlocked;
            }

            if (m_damageComponent != null)
            {
                m_damageComponent.DamageTaken -= OnDamageTaken;
            }

            // Releases the target's death and movement subscriptions before the component leaves
            // the scene.
            ClearTarget();
            base.OnRemovedFromScene();
        }

        /// <summary>
        /// Reports the definition's death, pain, attack and alert event names as handled; any other
        /// name is passed to the base class.
        /// </summary>
        public override bool HasEvent(string eventName)
        {
            if (eventName == Definition.DeathEvent ||
                eventName == Definition.PainEvent ||
                eventName == Definition.AttackEvent ||
                eventName == Definition.AlertEvent)
            {
                return true;
            }

            return base.HasEvent(eventName);
        }

        /// <summary>
        /// Checks run in order and the first match wins: AI-tagged entities are neutral, identities
        /// in admin mode are friendly, sitting characters and dead entities are neutral, and
        /// everything else is hostile. A sitting admin is therefore friendly, not neutral.
        /// </summary>
        public override AIAlignment GetAlignment(MyEntity otherEntity)
        {
            // other AI entities are neutral
            if (otherEntity.HasTag(MyAIManager.EntityTagAI))
            {
                return AIAlignment.Neutral;
            }

            var otherIdentity = MyIdentities.Static.GetIdentityFromEntity(otherEntity);
            if (otherIdentity != null && MySession.Static.IsAdminModeEnabled(otherIdentity.Id))
            {
                return AIAlignment.Friendly;
            }

            // sleeping/sitting entities are not hostile 
            var otherMovementComp = otherEntity.Get<MyCharacterMovementComponent>();
            if (otherMovementComp != null && otherMovementComp.GetMovementState() == MyCharacterMovementState.Sit)
            {
                return AIAlignment.Neutral;
            }

            // dead entities are not hostile
            var otherStatComp = otherEntity.Get<MyEntityStatComponent>();
            if (otherStatComp != null && otherStatComp.IsDead())
            {
                return AIAlignment.Neutral;
            }

            return AIAlignment.Hostile;
        }

        /// <summary>
        /// The target subscriptions are released before the death event is raised and the base
        /// handling runs.
        /// </summary>
        protected override void HandleDeath()
        {
            ClearTarget();
            m_eventBus?.Invoke(Definition?.DeathEvent, true);
            base.HandleDeath();
        }

        protected override void HandleStuck()
        {
            // do stuck handling, but also check if the detected entity is an attackable object
            base.HandleStuck();

            // The detector's current hit counts as attackable only if it has a damage proxy;
            // otherwise only the base stuck handling applies.
            MyEntity obstacle = m_detectorComponent?.Detected.Entity;
            if (obstacle != null && obstacle.Get<MyDamageProxyComponent>() != null)
            {
                m_coroutineComponent.StopAllCoroutines();
                // Read before SetTarget, because SetTarget clears ActiveTarget. AttackTarget can
                // then return to this target after the obstacle is gone.
                m_memorizedTarget = ActiveTarget;
                SetTarget(obstacle);
                StartCoroutine(TrackTarget());
            }
        }

        /// <summary>
        /// Base handling runs for every hit; retargeting only happens for a known attacker that is
        /// hostile.
        /// </summary>
        protected override void HandleTakeDamage(MyDamageInformation damageInformation)
        {
            base.HandleTakeDamage(damageInformation);
            
            if (damageInformation.Attacker == null)
            {
                return;
            }

            if (GetAlignment(damageInformation.Attacker) != AIAlignment.Hostile)
            {
                return;
            }

            // only target the attacker if we don't already have a character as ActiveTarget
            // and the attacker is a valid target

            bool isCharacterTarget = ActiveTarget?.HasTag(MyCharacterExtensions.CharacterTag) ?? false;
            // A new attacker only takes over when the current target is not a character. For
            // example, a player hitting the bot while it hacks at an obstacle from HandleStuck
            // becomes the target, but a character already being chased keeps priority.
            if (IsTargetValid(damageInformation.Attacker) && !isCharacterTarget)
            {
                UpdateEquipment(true);
                m_eventBus?.Invoke(Definition?.AttackEvent, true);
                SetTarget(damageInformation.Attacker);
                m_coroutineComponent.StopAllCoroutines();
                StartCoroutine(TrackTarget());
            }
        }

        /// <summary>
        /// Ignores deaths of anything other than the current target, and ignores all deaths once
        /// this bot is dead itself.
        /// </summary>
        private void OnTargetDied(MyEntity entity)
        {
            if (entity != ActiveTarget || m_statComponent?.IsDead() == true)
            {
                // don't care, not our target
                return;
            }

            // unregister ourselves from the target's on death event
            ActiveTarget.Get<MyEntityStatComponent>().UnregisterOnDiedEvent(OnTargetDied);
            // Does the same unsubscription as ClearTarget, inline, before dropping the target and
            // restarting at WanderAround.
            var targetPosComp = ActiveTarget.Get<MyPositionComponent>();
            if (targetPosComp != null)
            {
                targetPosComp.OnPositionChanged -= OnTargetMoved;
            }
            ActiveTarget = null;
            m_coroutineComponent.StopAllCoroutines();
            m_coroutineComponent.StartCoroutine(WanderAround());
        }

        /// <summary>
        /// Position handler for the active target. Besides guarding against a closed bot, it
        /// restarts the chase only while a valid path exists and the target has left the point the
        /// path was aimed at.
        /// </summary>
        private void OnTargetMoved(MyPositionComponentBase obj)
        {
            if (Entity == null || Entity.MarkedForClose)
            {
                // defensive, the event was not unregistered
                obj.OnPositionChanged -= OnTargetMoved;
                return;
            }

            if (PathToTarget?.ComputedPath?.IsValid == true)
            {
                // The threshold is squared, so 4 means 2 units. For example, a target that moved
                // 1.5 units keeps the current path, while one that moved 3 units restarts
                // TrackTarget.
                if (Vector3D.DistanceSquared(obj.WorldAABB.Center, m_lastTargetPosition) > 4)
                {
                    PathToTarget?.Reset();
                    m_coroutineComponent?.StopAllCoroutines();
                    m_coroutineComponent?.StartCoroutine(TrackTarget());
                }
            }
        }

        /// <summary>
        /// Only records that a block happened; AttackTarget reads the flag and resets it around
        /// each swing.
        /// </summary>
        private void OnBlocked(MyCombatComponent arg1, MyCombatComponent.BlockResponseEnum arg2)
        {
            m_wasBlocked = true;
        }

        /// <summary>
        /// Raises the pain event on every damage report, independently of HandleTakeDamage's
        /// retargeting.
        /// </summary>
        private void OnDamageTaken(MyDamageInformation damageInformation)
        {
            m_eventBus?.Invoke(Definition?.PainEvent, true);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Sets the target of this barbarian to the entity and registers for its death and movement events
        /// </summary>
        protected virtual void SetTarget(MyEntity entity)
        {
            // clean up the old one
            ClearTarget();

            // Assigned after ClearTarget so that the unsubscription applies to the previous
            // target. A null entity leaves the bot with no target and no subscriptions.
            ActiveTarget = entity;

            var statComp = ActiveTarget?.Get<MyEntityStatComponent>();
            statComp?.RegisterOnDiedEvent(OnTargetDied);

            var posComp = ActiveTarget?.Get<MyPositionComponent>();
            if (posComp != null)
            {
                posComp.OnPositionChanged += OnTargetMoved;
            }
        }

        /// <summary>
        /// Removes the current active target and unregisters from all events.
        /// </summary>
        protected virtual void ClearTarget()
        {
            var statComp = ActiveTarget?.Get<MyEntityStatComponent>();
            statComp?.UnregisterOnDiedEvent(OnTargetDied);

            var posComp = ActiveTarget?.Get<MyPositionComponent>();
            if (posComp != null)
            {
                posComp.OnPositionChanged -= OnTargetMoved;
            }

            ActiveTarget = null;
        }

        /// <summary>
        /// Selects attack direction of the combat component
        /// </summary>
        protected virtual void SelectNextAttackDirection()
        {
            // Resamples while the candidate already fills the whole two-entry history, so no
            // direction is used three times in a row. For example, history [Left, Left] rejects
            // Left until Right or Forward is drawn, while [Left, Right] accepts any draw.
            var nextDir = MyUtils.GetRandomItem(SwingDirection.Left, SwingDirection.Right, SwingDirection.Forward);
            while (m_attackHistory.FindAll((x) => x == nextDir).Count > 1)
            {
                nextDir = MyUtils.GetRandomItem(SwingDirection.Left, SwingDirection.Right, SwingDirection.Forward);
            }

            m_combatComponent.SetAttackDirection(nextDir);
            m_attackHistory.Add(nextDir);
            // Keeps only the two most recent directions, which the repeat check above relies on.
            if (m_attackHistory.Count > 2)
            {
                m_attackHistory.RemoveAt(0);
            }
        }

        /// <summary>
        /// Unequips the hand items, restores the durability of the selected equipment and equips combat equipment if the boolean is true or idle equipment otherwise.
        /// </summary>
        /// <param name="isCombatReady">true to equip combat equipment, false to equip idle equipment</param>
        protected virtual void UpdateEquipment(bool isCombatReady)
        {
            // Both hands are emptied first. If there is no inventory or no matching equipment
            // list, the bot is left with no hand items.
            if (m_handItemsComponent.MainHand != null)
            {
                m_equipmentComponent.UnequipItem((MyEquipmentItem)m_handItemsComponent.MainHand, false);
            }

            if (m_handItemsComponent.OffHand != null)
            {
                m_equipmentComponent.UnequipItem((MyEquipmentItem)m_handItemsComponent.OffHand, false);
            }
            
            MyInventory inventory = Entity.Get<MyInventory>();
            if (inventory == null)
            {
                return;
            }

            IReadOnlyList<MyDefinitionId> weaponFilter = null;

            if (isCombatReady)
            {
                weaponFilter = HumanoidDefinition?.CombatEquipment;
            }
            else
            {
                weaponFilter = HumanoidDefinition?.IdleEquipment;
            }

            if (weaponFilter == null)
            {
                return;
            }

            foreach (var itemId in weaponFilter)
            {
                MyEquipmentItem item = inventory.FindItem(itemId) as MyEquipmentItem;
                if (item != null)
                {
                    // Durability is refilled to the definition's maximum each time gear is
                    // equipped; AttackTarget does the same before each swing.
                    item.Durability = ((MyDurableItemDefinition)item.GetDefinition()).MaxDurability;

                    // Only the item matching the definition's torch id gets the time-of-day test.
                    // When the masked time of day from the sector weather's solar observation is
                    // zero, the torch is skipped and the remaining items are still equipped.
                    if (Definition.Torch.HasValue)
                    {
                        if (Definition.Torch.Value == itemId)
                        {
                            if (((int)MySectorWeatherComponent.Static.CreateSolarObservation(MySectorWeatherComponent.Static.CurrentTime, Entity.PositionComp.WorldAABB.Center).TimeOfDay & 247) == 0)
                            {
                                // no torch for you
                                continue;
                            }
                        }
                    }

                    m_equipmentComponent.EquipItem(item);
                }
            }
        }

        /// <summary>
        /// Returns whether the target entity is currently valid. Always false if the current target is no target. 
        /// </summary>
        /// <param name="targetToConsider">The target to check for validity. If null, will be the current target.</param>
        /// <returns>true if the entity can be a target, currently only checks is the entity is hostile and not a sleeping humanoid, false otherwise</returns>
        protected virtual bool IsTargetValid(MyEntity targetToConsider = null)
        {
            // Defaults to the active target; entities that are closing or out of the scene are
            // rejected before alignment is checked.
            MyEntity entity = targetToConsider ?? ActiveTarget;
            if (entity == null || entity.MarkedForClose || !entity.InScene)
            {
                return false;
            }

            if (GetAlignment(entity) != AIAlignment.Hostile)
            {
                return false;
            }

            // ignore sleeping targets
            MyCharacterMovementComponent movementComponent = entity.Get<MyCharacterMovementComponent>();
            if (movementComponent != null && movementComponent.GetMovementState() == MyCharacterMovementState.Sit)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region State machine

        /// <summary>
        /// Just running around and looking for targets
        /// </summary>
        protected virtual IEnumerator WanderAround()
        {
            // A heavy attack interrupted by a state change would leave the primary action pressed,
            // so it is released here.
            if (m_isAttackCharged)
            {
                m_handItemsComponent?.FireAction(MyHandItemActionEnum.PrimaryAction, MyInputStateFlags.ButtonReleased);
                m_isAttackCharged = false;
            }

            // FindEnemy runs alongside the wander loop. Once it finds an enemy, it stops all
            // coroutines, including this one, and starts TrackTarget.
            StartCoroutine(FindEnemy());
            // Each round re-equips idle gear, wanders, and idles for the definition's wait time,
            // until a valid target exists.
            while (!IsTargetValid())
            {
                UpdateEquipment(false);
                yield return StartCoroutine(Wander(30f, false));
                yield return new WaitForGameTime(Definition.WanderIdleTime);
            }
        }

        private IEnumerator FindEnemy()
        {
            m_memorizedTarget = null;
            MyEntity closestEnemy = null;
            // Polls the detector once per coroutine step. The loop also ends if something else has
            // already set a valid target.
            while (closestEnemy == null && !IsTargetValid())
            {
                // looking for hostiles
                closestEnemy = GetNearestDetectableEnemy(true);
                yield return null;
            }

            UpdateEquipment(true);
            m_eventBus?.Invoke(Definition?.AlertEvent, true);
            SetTarget(closestEnemy);
            // Stops every coroutine, including the wander loop that started this search, before
            // chasing.
            m_coroutineComponent.StopAllCoroutines();
            StartCoroutine(TrackTarget());
        }

        /// <summary>
        /// We are now chasing the target until we reach the distance to attack or the target escaped
        /// </summary>
        protected virtual IEnumerator TrackTarget()
        {
            // The chase lasts while the target is valid, outside attack range and inside disengage
            // range. An invalid target reads as double.MaxValue distance, which ends the loop.
            while (IsTargetValid() && DistanceToTargetSq > Definition.AttackRangeSq && DistanceToTargetSq <= Definition.DisengageRangeSq)
            {
                yield return StartCoroutine(ComputePath(ActiveTarget, PathToTarget));
                // An unreachable target is dropped, which makes IsTargetValid false and sends the
                // bot back to WanderAround after the loop.
                if (!PathToTarget.ComputedPath.IsValid)
                {
                    // in the case that the target is unreachable
                    ClearTarget();
                }
                else
                {
                    m_lastTargetPosition = ActiveTarget.PositionComp.WorldAABB.Center;
                    yield return StartCoroutine(TraversePath(PathToTarget.ComputedPath, Definition.ChaseRange, false));
                }
            }

            // not sure what is going on anymore, just do something we are coded for
            m_coroutineComponent.StopAllCoroutines();
            // Reaching attack range starts the attack. Any other exit, such as the target escaping
            // past disengage range or being lost, returns to wandering.
            if (DistanceToTargetSq <= Definition.AttackRangeSq)
            {
                StartCoroutine(AttackTarget());
            }
            else
            {
                StartCoroutine(WanderAround());
            }
        }

        /// <summary>
        /// We are near the target, and are now attacking it until it either escapes or dies or too far away already when entering this
        /// </summary>
        protected virtual IEnumerator AttackTarget()
        {
            // Discards the chase path so that the first out-of-range wait computes a fresh one.
            PathToTarget.Reset();

            // start a counter to set a heavy attack after lights
            int heavyAttackIn = 1;
            // Counts the light swings left before the next heavy one. With no
            // LightAttacksBeforeHeavy range the counter only goes down, and the heavy branch below
            // is never taken.
            if (Definition.LightAttacksBeforeHeavy != null)
            {
                heavyAttackIn = MyRandom.Instance.Next((int)Definition.LightAttacksBeforeHeavy.Value.Min, (int)Definition.LightAttacksBeforeHeavy.Value.Max);
            }

            while (DistanceToTargetSq < Definition.AttackRangeSq && IsTargetValid())
            {
                // look at the target
                var selfPosition = Entity.PositionComp.WorldAABB.Center;
                var targetPosition = ActiveTarget.PositionComp.WorldAABB.Center;
                // Projecting onto the plane through the bot along its up vector removes the height
                // difference, so the bot only turns horizontally.
                targetPosition = Vector3D.ProjectPointToPlane(targetPosition, selfPosition, Entity.PositionComp.WorldMatrix.Up);
                LookAt(targetPosition);

                // A dot product of at least 0.96 between unit vectors means the target is within
                // roughly 16 degrees of forward; otherwise the bot keeps turning for another step
                // without swinging.
                var vector = targetPosition - Entity.PositionComp.WorldAABB.Center;
                vector.Normalize();

                // only attack when facing the target
                if (Vector3D.Dot(vector, Entity.PositionComp.WorldMatrix.Forward) >= 0.96)
                {
                    m_wasBlocked = false;
                    m_eventBus?.Invoke(Definition?.AttackEvent, true);
                    // Durability of all equipped items is refilled before every swing.
                    foreach (var item in m_equipmentComponent.EquippedItems)
                    {
                        item.Durability = ((MyDurableItemDefinition)item.GetDefinition()).MaxDurability;
                    }

                    // For example, a draw of 2 counts down 2, 1, 0 over two light swings, then the
                    // third swing is heavy and a new count is drawn.
                    if (heavyAttackIn <= 0 && Definition.LightAttacksBeforeHeavy != null)
                    {
                        heavyAttackIn = MyRandom.Instance.Next((int)Definition.LightAttacksBeforeHeavy.Value.Min, (int)Definition.LightAttacksBeforeHeavy.Value.Max);
                        yield return StartCoroutine(PerformHeavyAttack());
                    }
                    else
                    {
                        heavyAttackIn--;
                        yield return StartCoroutine(PerformAttack());
                    }

                    // Leaves immediately if the swing's waits let the target get out of range.
                    if (DistanceToTargetSq > Definition.AttackRangeSq)
                    {
                        break;
                    }

                    if (m_wasBlocked)
                    {
                        // After a blocked swing there is an extra pause, then a new direction and
                        // the decision window before the next swing; all waits keep chasing if the
                        // target steps away.
                        yield return StartCoroutine(WaitWhileStayingInRange(Definition.BlockDelayWindow, Definition.AttackRangeSq));
                    }

                    SelectNextAttackDirection();
                    yield return StartCoroutine(WaitWhileStayingInRange(Definition.AttackDecisionWindow, Definition.AttackRangeSq));
                }

                yield return null;
            }

            // After the loop, a still-valid target means it left attack range, so the bot chases
            // again. Otherwise it resumes the target remembered by HandleStuck, or wanders.
            if (IsTargetValid())
            {
                StartCoroutine(TrackTarget());
            }
            else if (m_memorizedTarget != null && IsTargetValid(m_memorizedTarget))
            {
                ActiveTarget = m_memorizedTarget;
                m_memorizedTarget = null;
                StartCoroutine(TrackTarget());
            }
            else
            {
                StartCoroutine(WanderAround());
            }
        }

        /// <summary>
        /// Attack the current target.
        /// </summary>
        protected virtual IEnumerator PerformAttack()
        {
            // A light swing is a press followed by a release after 0.1 seconds of game time.
            m_handItemsComponent?.FireAction(MyHandItemActionEnum.PrimaryAction, MyInputStateFlags.ButtonPressed); // mouse down
            yield return StartCoroutine(WaitWhileStayingInRange(TimeSpan.FromSeconds(0.1), Definition.AttackRangeSq));
            m_handItemsComponent?.FireAction(MyHandItemActionEnum.PrimaryAction, MyInputStateFlags.ButtonReleased); // mouse up
            yield return StartCoroutine(WaitWhileStayingInRange(Definition.BaseAttackWindow, Definition.AttackRangeSq)); // wait a bit
        }

        /// <summary>
        /// Wind up and charge the heavy attack and then perform it.
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerator PerformHeavyAttack()
        {
            // Holding the press for one second of game time charges a heavy swing;
            // m_isAttackCharged marks the held state in case this coroutine is stopped.
            m_handItemsComponent?.FireAction(MyHandItemActionEnum.PrimaryAction, MyInputStateFlags.ButtonPressed); // mouse down
            m_isAttackCharged = true;
            yield return StartCoroutine(WaitWhileStayingInRange(TimeSpan.FromSeconds(1), Definition.AttackRangeSq));
            m_handItemsComponent?.FireAction(MyHandItemActionEnum.PrimaryAction, MyInputStateFlags.ButtonReleased); // mouse up
            m_isAttackCharged = false;
            yield return StartCoroutine(WaitWhileStayingInRange(Definition.BaseAttackWindow, Definition.AttackRangeSq)); // wait a bit
        }

        /// <summary>
        /// Waits for the specified duration, but has a higher frequency of updates and while waiting ensures the distance stays in the given range of the position,
        /// reevaluates the target position if it moves and aborts the entire waiting period if the target is no longer valid
        /// </summary>
        /// <param name="duration">the total time to wait</param>
        protected virtual IEnumerator WaitWhileStayingInRange(TimeSpan duration, float desiredRangeSq)
        {
            // Deadline in elapsed game time; the loop ends at the deadline or as soon as the
            // target becomes invalid.
            TimeSpan waitTime = VRage.Session.MySession.Static.ElapsedGameTime + duration;
            while (waitTime > VRage.Session.MySession.Static.ElapsedGameTime && IsTargetValid())
            {
                // look at the target
                LookAt(ActiveTarget.PositionComp.WorldAABB.Center);

                // if the target is not within range move towards it
                if (DistanceToTargetSq > desiredRangeSq)
                {
                    yield return StartCoroutine(ComputePath(ActiveTarget, PathToTarget));
                    // While the target is unreachable, the wait goes on one step at a time until
                    // the deadline.
                    if (!PathToTarget.ComputedPath.IsValid)
                    {
                        // in the case that the target is unreachable
                        yield return null;
                        continue;
                    }
                    else
                    {
                        m_lastTargetPosition = ActiveTarget.PositionComp.WorldAABB.Center;
                        yield return StartCoroutine(TraversePath(PathToTarget.ComputedPath, Definition.ChaseRange, false));
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Picks a direction away from the nearest detectable enemy, or from the active target, or
        /// else straight backward. It then paths 100 units that way at sprint speed, follows the
        /// path and closes the entity. Save is turned off first so the fleeing bot is not
        /// persisted.
        /// </summary>
        protected IEnumerator Flee()
        {
            var entityPos = Entity.PositionComp.WorldAABB.Center;
            var fleeDirection = Entity.PositionComp.WorldMatrix.Backward;

            // do not save this entity
            Entity.Save = false;

            var threateningEntity = GetNearestDetectableEnemy(true, false) ?? ActiveTarget;
            if (threateningEntity != null)
            {
                fleeDirection = Vector3D.Normalize(entityPos - threateningEntity.PositionComp.WorldAABB.Center);
            }

            var destination = entityPos + fleeDirection * 100; 
            yield return StartCoroutine(ComputePath(destination, PathToTarget, 1));
            {
                // Sprint is set only for the flee traversal; the entity is closed once the
                // traversal returns.
                m_movementSpeed = MyCharacterMovementModifier.Sprint;
                yield return StartCoroutine(TraversePath(PathToTarget.ComputedPath, Definition.ChaseRange, false));
            }

            // despawn
            Entity.Close();
        }

        #endregion
    }
}
