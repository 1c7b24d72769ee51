/*
 * Implements the behavior-tree actions for bots using the "Barbarian" behavior. Each attributed
 * method is an action node returning SUCCESS, FAILURE or RUNNING, and INIT and POST variants
 * registered under the same name prepare and clean up around it. Targeting, movement and attacks
 * go through HumanoidTarget, weapon checks read the equipment component, and the detector supplies
 * the aim point for ranged line of sight. The switch-weapon INIT methods choose a weapon and set a
 * countdown that the shared SwitchToWeapon tick consumes, and their POST methods clear it. Attack
 * state persists between ticks, and a block reported by the combat component lengthens the current
 * action and picks a new swing direction.
 */
using System;
using System.Collections.Generic;
using VRageMath;
using VRage.Game;
using VRage.Game.AI;
using VRage.Game.Entity;
using VRage.Utils;
using VRage.Entity.Block;
using VRage.Definitions.Engine;
using Sandbox.Game.AI;
using Sandbox.Game.AI.Actions;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using Sandbox.Definitions.Inventory;
using Sandbox.Entities.Components;
using Sandbox.Engine.Physics;
using Medieval.AI.Logic;
using Medieval.Definitions.Combat;
using Medieval.Entities.Components.Combat;

namespace Medieval.AI
{
    [MyBehaviorDescriptor("Barbarian")]
    [BehaviorActionImpl(typeof(MyBarbarianBotLogic))]
    public class MyBarbarianBotActions : MyHumanoidBotActions
    {
		private MyHumanoidBot m_bot;
	    private MyEntityEquipmentComponent m_equipment;
		private MyAiDetectorComponent m_detector;
		/// <summary>
		/// Definition id of the weapon a switch action is waiting for; null makes SwitchToWeapon
		/// fail.
		/// </summary>
		private MyDefinitionId? m_switchingToWeapon;
		private const float SWITCHING_WEAPON_DELAY_MS = 2000;
		/// <summary>
		/// Countdown set to SWITCHING_WEAPON_DELAY_MS by the switch INIT actions, or 0 when the
		/// weapon is already equipped, and reduced by 160 per SwitchToWeapon call.
		/// </summary>
		private float m_switchingDelayCounter;
		private Vector3D? m_debugTarget;
        /// <summary>
        /// Set once per Attack run after a swing direction is picked, so the decision window is
        /// added only once; cleared in Init_Attack and Post_Attack.
        /// </summary>
        private bool m_delayedAttackEnd;

        /// <summary>
        /// Null when the bot's target object is not a MyAiTargetHumanoid.
        /// </summary>
        private MyAiTargetHumanoid HumanoidTarget => AiTargetBase as MyAiTargetHumanoid;
        /// <summary>
        /// Static, so every barbarian bot sees the same value; each instance tracks the last value
        /// it saw in m_debugTarget.
        /// </summary>
        public static Vector3D? DebugTarget { get; private set; } = null;

        /// <summary>
        /// Holds at most the last two chosen swing directions, oldest first.
        /// </summary>
        private List<SwingDirection> m_attackHistory = new List<SwingDirection>();
	    /// <summary>
	    /// On a client with no bot entity the constructor returns early and leaves the components
	    /// null; CheckComponents fetches them later from AgentEntity.
	    /// </summary>
	    public MyBarbarianBotActions(MyHumanoidBot bot) :base(bot)
        {
            m_bot = bot;

            if (!Sync.IsServer && m_bot.BotEntity == null)
                return;

            var handComp = m_bot.BotEntity.Components.Get<MyCharacterHandItemsComponent>();
			m_equipment = m_bot.BotEntity.Components.Get<MyEntityEquipmentComponent>();
	        m_detector = m_bot.BotEntity.Components.Get<MyAiDetectorComponent>();
            var combatComp = Bot.BotEntity.Components.Get<MyCombatComponent>();

            // Subscribed here so a block reported during an attack lengthens the running action;
            // see combat_OnBlocked.
            if(combatComp != null)
                combatComp.OnBlocked += combat_OnBlocked;
        }

        [MyBehaviorTreeAction("GoToPlayerDefinedTarget", ReturnsRunning = true)]
        protected MyBehaviorTreeState GoToPlayerDefinedTarget()
        {
            // A change in the static target is picked up here. A change to null fails once, and
            // while both stay null the action keeps returning RUNNING.
            if (m_debugTarget != DebugTarget)
            {
                m_debugTarget = DebugTarget;

                if (!DebugTarget.HasValue)
                    return MyBehaviorTreeState.FAILURE;
            }

            Vector3D myPos = m_bot.BotEntity.PositionComp.GetPosition();

            if (m_debugTarget.HasValue)
            {
                Vector3D debugTarget = m_debugTarget.Value;
                // Within one unit counts as arrived; otherwise movement and aim are delegated to
                // HumanoidTarget, whose GotoTarget and AimAtTarget take no position argument.
                double distance = Vector3D.Distance(ref myPos, ref debugTarget);

                // bot arrived on target
                if (distance <= 1)
                {
                    return MyBehaviorTreeState.SUCCESS;
                }

                HumanoidTarget.GotoTarget();
                HumanoidTarget.AimAtTarget();
            }

            return MyBehaviorTreeState.RUNNING;
        }

		//Targeting & Navigation
		[MyBehaviorTreeAction("FindClosestTargetInRadius", ReturnsRunning = false)]
		protected MyBehaviorTreeState FindClosestTargetInRadius([BTParam] int radius, [BTOut] ref MyBBMemoryTarget outClosestTarget)
		{
			//Find Closest Target
			Vector3D botPos = m_bot.Navigation.PositionAndOrientation.Translation;
            // The bot's own entity is excluded so it can never select itself; the current weapon
            // hardness is passed along with the search.
            HashSet<MyEntity> ignoredEntities = new HashSet<MyEntity>();
            ignoredEntities.Add(m_bot.BotEntity);
            if (!HumanoidTarget.TargetClosestInRadius(botPos, radius, ignoredEntities, GetWeaponHardness(), ref outClosestTarget)) {
				return MyBehaviorTreeState.FAILURE;
			}

			return MyBehaviorTreeState.SUCCESS;
		}

	    /// <summary>
	    /// Returns the physical-material hardness of the first equipped hand item that has a melee
	    /// behavior, or Int32.MaxValue when none does; an equipped bow alone therefore yields
	    /// Int32.MaxValue.
	    /// </summary>
	    public int GetWeaponHardness()
	    {
		    foreach (var item in m_equipment.EquippedItems)
		    {
			    var handItem = item as MyHandItem;
			    if (handItem != null)
			    {
				    foreach (var behavior in handItem.GetDefinition().Behaviors)
				    {
					    var weaponBehavior = behavior as MyMeleeWeaponBehaviorDefinition;
					    if (weaponBehavior != null)
					    {
						    return MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(handItem.GetDefinition().PhysicalMaterial).Hardness;
					    }
				    }
			    }
			    
		    }

		    return Int32.MaxValue;
	    }

		[MyBehaviorTreeAction("IsTargetAttackable", ReturnsRunning = false)]
		protected MyBehaviorTreeState IsTargetAttackable([BTInAttribute] ref MyBBMemoryTarget inTarget)
		{
			// The null check comes first so IsMemoryTargetValid never receives null.
			if (inTarget != null && HumanoidTarget.IsMemoryTargetValid(inTarget))
				return MyBehaviorTreeState.SUCCESS;

			return MyBehaviorTreeState.FAILURE;
		}

        [MyBehaviorTreeAction("PickNewWanderTarget", ReturnsRunning = false)]
        protected MyBehaviorTreeState PickNewWanderTarget([BTParam] bool wanderAroundCharacter, [BTOut] ref MyBBMemoryTarget outPosition)
        {
            return MyBehaviorTreeState.FAILURE;
        }

        [MyBehaviorTreeAction("IsAttacking", ReturnsRunning = false)]
        protected MyBehaviorTreeState IsAttacking()
        {
            if (HumanoidTarget.IsPerformingAction)
                return MyBehaviorTreeState.SUCCESS;

            return MyBehaviorTreeState.FAILURE;
        }

        /// <summary>
        /// Never finishes on its own: it keeps returning RUNNING, and the paired POST action stops
        /// the sequence when the node ends.
        /// </summary>
        [MyBehaviorTreeAction("StartAttack")]
        protected MyBehaviorTreeState StartAttack()
        {
            HumanoidTarget.AimAtTarget();

            HumanoidTarget.StartActionSequence();

            return MyBehaviorTreeState.RUNNING;
        }

        [MyBehaviorTreeAction("StartAttack", MyBehaviorTreeActionType.POST)]
        protected void Post_StartAttack()
        {
            HumanoidTarget.StopActionSequence();
        }


        /// <summary>
        /// Resets the per-run flag, sets the action duration to the base attack window and starts
        /// the action; Attack and combat_OnBlocked later add decision and block windows to
        /// TotalActionTime.
        /// </summary>
        [MyBehaviorTreeAction("Attack", MyBehaviorTreeActionType.INIT)]
        protected void Init_Attack()
        {
            m_delayedAttackEnd = false;
            HumanoidTarget.TotalActionTime = Bot.HumanoidDefinition.BaseAttackWindow;
            HumanoidTarget.AimAtTarget();
            HumanoidTarget.StartPerformingAction();
        }

        /// <summary>
        /// When the combat component reports a block, the running action is lengthened by
        /// BlockDelayWindow and a new swing direction is chosen at once.
        /// </summary>
        private void combat_OnBlocked(Medieval.Entities.Components.Combat.MyCombatComponent combat, MyCombatComponent.BlockResponseEnum blockResponse)
        {
            HumanoidTarget.TotalActionTime += Bot.HumanoidDefinition.BlockDelayWindow;
            SelectNextAttackDirection(combat);
        }

        /// <summary>
        /// Picks Left, Right or Forward at random, re-rolling while that direction already appears
        /// twice in the history, so no direction is chosen three times in a row. Example: history
        /// [Left, Left] rejects Left until Right or Forward comes up; history [Left, Right] accepts
        /// any. Center and None are never chosen.
        /// </summary>
        private void SelectNextAttackDirection(MyCombatComponent combat)
        {
            var nextDir = MyUtils.GetRandomItem(new[] { SwingDirection.Left, SwingDirection.Right, SwingDirection.Forward });

            while (m_attackHistory.FindAll(x => x == nextDir).Count > 1)
            {
                nextDir = MyUtils.GetRandomItem(new[] { SwingDirection.Left, SwingDirection.Right, SwingDirection.Forward });
            }

            combat.SetAttackDirection(nextDir);
            // The new direction is appended, and the oldest entry is dropped once there are three,
            // keeping the window at two.
            m_attackHistory.Add(nextDir);

            if (m_attackHistory.Count > 2)
            {
                m_attackHistory.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each tick aims while the action is still being performed and not yet stopped, then asks
        /// HumanoidTarget to stop it; the node succeeds once IsPerformingAction turns false.
        /// </summary>
        [MyBehaviorTreeAction("Attack")]
        protected MyBehaviorTreeState Attack()
        {
            if (HumanoidTarget.IsPerformingAction && !HumanoidTarget.StoppedAction)
            {
                HumanoidTarget.AimAtTarget();
            }

            if (!HumanoidTarget.StoppedAction)
            {
                HumanoidTarget.StopPerformingAction();
            }

            var combat = Bot.BotEntity.Components.Get<MyCombatComponent>();
            // Once the combat component is not swinging, a new direction is chosen and
            // AttackDecisionWindow is added to the action time; m_delayedAttackEnd limits this to
            // once per run.
            if (combat != null && !combat.IsSwinging && !m_delayedAttackEnd)
            {
                SelectNextAttackDirection(combat);
                m_delayedAttackEnd = true;

                HumanoidTarget.TotalActionTime += Bot.HumanoidDefinition.AttackDecisionWindow;
            }

            if (!HumanoidTarget.IsPerformingAction)
                return MyBehaviorTreeState.SUCCESS;

            return MyBehaviorTreeState.RUNNING;
        }

        [MyBehaviorTreeAction("Attack", MyBehaviorTreeActionType.POST)]
        protected void Post_Attack()
        {
            m_delayedAttackEnd = false;
        }

        [MyBehaviorTreeAction("Jump", ReturnsRunning = false)]
        protected MyBehaviorTreeState Jump()
        {
            // Succeeds whenever a movement component exists, whatever TryJump does.
            if (MovementComponent == null)
                return MyBehaviorTreeState.FAILURE;

            MovementComponent.TryJump();

            return MyBehaviorTreeState.SUCCESS;
        }

		[MyBehaviorTreeAction("CanAttackTarget", ReturnsRunning = false)]
		protected MyBehaviorTreeState CanAttackTarget([BTParam] float meleeDistance)
		{
		    // Squared so it can be compared with DistanceSquared without a square root; e.g. a
		    // melee distance of 2 becomes 4, and a target 1.5 away (2.25) passes.
		    meleeDistance *= meleeDistance;
            if (!CheckComponents())
				return MyBehaviorTreeState.FAILURE;

			//Melee Attack
			MyHandItem handItem = null;
			// Only the first equipped hand item is examined; a bot with none fails.
			foreach (var item in m_equipment.EquippedItems)
			{
				var i = item as MyHandItem;
				if (i != null)
				{
					handItem = i;
					break;
				}
				
			}

			if (handItem == null)
				return MyBehaviorTreeState.FAILURE;

			bool isBowItem = false;
			foreach (var behavior in handItem.GetDefinition().Behaviors)
			{
				var bowBehavior = behavior as MyRangedWeaponBehaviorDefinition;
				if (bowBehavior != null)
				{
					isBowItem = true;
					break;
				}
			}
			var distanceSq = Vector3D.DistanceSquared(m_bot.AgentEntity.WorldMatrix.Translation, HumanoidTarget.TargetPosition);

			//Ranged Attack
			if (isBowItem && m_detector != null)
			{
				// Ranged attacks are refused against grids or blocks and against targets closer
				// than 3 units (squared distance 9).
				if (HumanoidTarget.IsTargetGridOrBlock(HumanoidTarget.TargetType))
					return MyBehaviorTreeState.FAILURE;

				Vector3D normalizedDistance = HumanoidTarget.TargetPosition - m_bot.AgentEntity.WorldMatrix.Translation;
				normalizedDistance.Normalize();
				if (distanceSq < 9)
					return MyBehaviorTreeState.FAILURE;

                Vector3D targetCenter = HumanoidTarget.TargetEntity.PositionComp.WorldVolume.Center;

				// The ray runs from the detector's aim point to the center of the target's world
				// volume, both ends shifted one unit along the bot-to-target direction; the shot
				// is allowed only if the hit entity is the target itself.
				var hit = MyPhysicsSandbox.CastRay(m_detector.AimTransform.Position + normalizedDistance, targetCenter + normalizedDistance, 0);
				if (hit.HasValue && hit.Value.HkHitInfo.GetHitEntity() == HumanoidTarget.TargetEntity)
				{
					return MyBehaviorTreeState.SUCCESS;
				}

				return MyBehaviorTreeState.FAILURE;
			}
			else
				if (distanceSq < meleeDistance)
				return MyBehaviorTreeState.SUCCESS;
            
            
			return MyBehaviorTreeState.FAILURE;

		}		

		[MyBehaviorTreeAction("FindNewPosition", MyBehaviorTreeActionType.INIT)]
		protected void Init_FindNewPosition()
		{
			//Offset policy

			Vector3D targetPos = m_bot.AgentEntity.WorldMatrix.Translation;
			// A random angle between 0 and 2π gives a horizontal unit offset, since y is 0.
			float rnd = MyUtils.GetRandomFloat(0, MathHelper.TwoPi);
			Vector3 offset = new Vector3(Math.Cos(rnd), 0, Math.Sin(rnd));

			// With a target, the destination is a random point on a horizontal circle around the
			// target at the bot's current distance, e.g. 8 units away at angle π/2 gives target +
			// (0, 0, 8); without one it is 10 units from the bot.
			if (HumanoidTarget.HasTarget())
			{
				var distance = Vector3D.Distance(m_bot.AgentEntity.WorldMatrix.Translation, HumanoidTarget.TargetPosition);
				targetPos = HumanoidTarget.TargetPosition;
				targetPos += (Vector3D) offset * distance;
			}
			else
			{
				targetPos += offset * 10;
			}

			m_bot.Navigation.Goto(targetPos, 0, null);
		}

		/// <summary>
		/// Keeps aiming while moving; RUNNING while navigation is active, FAILURE if navigation
		/// reports stuck, SUCCESS once it stops navigating.
		/// </summary>
		[MyBehaviorTreeAction("FindNewPosition")]
		protected MyBehaviorTreeState FindNewPosition()
		{
			HumanoidTarget.AimAtTarget();

			//still navigating?
			if (m_bot.Navigation.Navigating)
			{
				if (m_bot.Navigation.Stuck)
					return MyBehaviorTreeState.FAILURE;


				return MyBehaviorTreeState.RUNNING;
			}

			return MyBehaviorTreeState.SUCCESS;
		}


		[MyBehaviorTreeAction("FindNewPosition", MyBehaviorTreeActionType.POST)]
		protected void Post_FindNewPosition()
		{
			// Halts navigation when the node ends, whatever its result.
			m_bot.Navigation.StopImmediate(true);
		}

		[MyBehaviorTreeAction("HasShootingWeapon", ReturnsRunning = false)]
		protected MyBehaviorTreeState HasShootingWeapon()
		{
			// Fails without components or with nothing equipped; succeeds as soon as any equipped
			// hand item has a ranged behavior, skipping items whose definition is null.
			if (!CheckComponents() || m_equipment.EquippedItems.Count == 0)
				return MyBehaviorTreeState.FAILURE;

		    foreach (var item in m_equipment.EquippedItems)
		    {
                var handItem = item as MyHandItem;
                if (handItem != null)
                {
                    var def = handItem.GetDefinition();

                    if (def != null)
                    {
                        foreach (var behavior in def.Behaviors)
                        {
                            var bowBehavior = behavior as MyRangedWeaponBehaviorDefinition;
                            

                            if (bowBehavior != null)
                            {
                                return MyBehaviorTreeState.SUCCESS;
                            }
                        }
                    }
                }
            }

            

            return MyBehaviorTreeState.FAILURE;
        }

		//Melee Weapon

		[MyBehaviorTreeAction("SwitchToMeleeWeapon", MyBehaviorTreeActionType.INIT)]
		protected void Init_SwitchToMeleeWeapon()
		{
			if (!CheckComponents())
				return;

			m_switchingToWeapon = null;
			// The delay starts at SWITCHING_WEAPON_DELAY_MS and is zeroed if a melee weapon is
			// already equipped. The loop does not stop at a match, so the last melee item in
			// inventory order becomes the target, and each unequipped one gets an EquipItem call.
			m_switchingDelayCounter = SWITCHING_WEAPON_DELAY_MS;

            foreach (var item in m_bot.AgentEntity.GetInventory().Items)
            {
                var handItem = item.GetDefinition() as MyHandItemDefinition;
                if (handItem != null)
                {
                    if (handItem.GetBehavior<MyMeleeWeaponBehaviorDefinition>() != null)
                    {
                        var itemDefId = handItem.Id;

                        if (m_equipment.IsEquipped(itemDefId))
                        {
                            m_switchingToWeapon = itemDefId;
                            m_switchingDelayCounter = 0;
                        }
                        else
                        {
                            m_equipment.EquipItem((MyHandItem)item);
                            m_switchingToWeapon = itemDefId;
                        }
                    }
                }
            }
		}

		[MyBehaviorTreeAction("SwitchToMeleeWeapon")]
		protected MyBehaviorTreeState SwitchToMeleeWeapon()
        {
            return SwitchToWeapon();
		}

		[MyBehaviorTreeAction("SwitchToMeleeWeapon", MyBehaviorTreeActionType.POST)]
		protected void Post_SwitchToMeleeWeapon()
		{
			// Clearing the target makes any later SwitchToWeapon tick fail until an INIT runs
			// again.
			m_switchingToWeapon = null;
			m_switchingDelayCounter = 0;
		}

		//Ranged Weapon

		[MyBehaviorTreeAction("SwitchToShootingWeapon", MyBehaviorTreeActionType.INIT)]
		protected void Init_SwitchToShootingWeapon()
		{
			// Equips a ranged item from the inventory; with none, no target is set and
			// SwitchToWeapon fails.
			m_switchingToWeapon = null;
			m_switchingDelayCounter = SWITCHING_WEAPON_DELAY_MS;
            foreach (var item in m_bot.AgentEntity.GetInventory().Items)
            {
                var handItem = item.GetDefinition() as MyHandItemDefinition;
                if (handItem != null)
                {
                    // Same selection as the melee INIT, matching ranged behaviors instead.
                    if (handItem.GetBehavior<MyRangedWeaponBehaviorDefinition>() != null)
                    {
                        var itemDefId = handItem.Id;

                        if (m_equipment.IsEquipped(itemDefId))
                        {
                            m_switchingToWeapon = itemDefId;
                            m_switchingDelayCounter = 0;
                        }
                        else
                        {
                            m_equipment.EquipItem((MyHandItem)item);
                            m_switchingToWeapon = itemDefId;
                        }
                    }
                }
            }
		}

        [MyBehaviorTreeAction("SwitchToShootingWeapon")]
        protected MyBehaviorTreeState SwitchToShootingWeapon()
        {
            return SwitchToWeapon();
        }

        /// <summary>
        /// Shared tick for both switch actions: while the countdown is positive it subtracts 160
        /// per call and returns RUNNING, then succeeds only if the chosen weapon is equipped. From
        /// 2000 that is 13 RUNNING calls, the last starting at 80, and the fourteenth checks the
        /// equipment.
        /// </summary>
        private MyBehaviorTreeState SwitchToWeapon()
        {
            if (!CheckComponents())
                return MyBehaviorTreeState.FAILURE;

            if (!m_switchingToWeapon.HasValue)
				return MyBehaviorTreeState.FAILURE;

			if (m_switchingDelayCounter > 0)
			{
				m_switchingDelayCounter -= 160;
				return MyBehaviorTreeState.RUNNING;
			}

			if (!m_equipment.IsEquipped(m_switchingToWeapon.Value))
			{
				return MyBehaviorTreeState.FAILURE; //The weapon you're holding is not what you want to hold, improvise!
			}

			return MyBehaviorTreeState.SUCCESS;
		}

		[MyBehaviorTreeAction("SwitchToShootingWeapon", MyBehaviorTreeActionType.POST)]
		protected void Post_SwitchToShootingWeapon()
		{
			m_switchingToWeapon = null;
			m_switchingDelayCounter = 0;
		}

		[MyBehaviorTreeAction("FindReachableTarget", ReturnsRunning = false)]
		protected MyBehaviorTreeState FindReachableTarget([BTOutAttribute] ref MyBBMemoryTarget outTarget)
		{
			// Searches a fixed radius of 15 around the bot; FindClosestBlockInArea does the same
			// with a caller-given radius.
			if (!HumanoidTarget.TryFindClosestReachableBlock(m_bot.AgentEntity.WorldMatrix.Translation, 15, ref outTarget))
				return MyBehaviorTreeState.FAILURE;

			return MyBehaviorTreeState.SUCCESS;
		}

		[MyBehaviorTreeAction("FindClosestBlockInArea", ReturnsRunning = false)]
		protected MyBehaviorTreeState FindClosestBlockInArea([BTParam] float radius, [BTOut] ref MyBBMemoryTarget outTarget)
		{
			if (!HumanoidTarget.TryFindClosestReachableBlock(m_bot.AgentEntity.WorldMatrix.Translation, radius, ref outTarget))
				return MyBehaviorTreeState.FAILURE;

			return MyBehaviorTreeState.SUCCESS;
		}

		[MyBehaviorTreeAction("FindBarbarianTarget", ReturnsRunning = false)]
		protected MyBehaviorTreeState FindBarbarianTarget([BTParamAttribute] float radius, [BTOutAttribute] ref MyBBMemoryTarget outTarget)
		{
			if(!SelectTarget(radius, ref outTarget))
				return MyBehaviorTreeState.FAILURE;
			
			return MyBehaviorTreeState.SUCCESS;
		}

        /// <summary>
        /// Chooses between the closest reachable block and a reachable character within radius; if
        /// both exist the closer wins, with ties going to the block. Returns false with outTarget
        /// unchanged when neither is found.
        /// </summary>
        private bool SelectTarget(float radius, ref MyBBMemoryTarget outTarget)
        {
            MyBlock targetBlock = null;
            MyEntity targetGrid = null;
            bool playEntity = false;
            bool playBlock = false;

            var botPos = m_bot.AgentEntity.WorldMatrix.Translation;

            // The radius is truncated to an int for the character search.
            var characterTarget = FindCharacterInRadius((int)radius, true);
            bool targetCharacter = characterTarget != null;

            if (HumanoidTarget.TryFindClosestReachableBlock(botPos, radius, out targetBlock, out targetGrid))
            {
                if (targetCharacter && AiTargetBase.IsEntityReachable(characterTarget))
                {
                    var playerPos = characterTarget.WorldMatrix.Translation;
                    double distanceSqPlayer = (botPos - playerPos).LengthSquared();
                    // The block side measures to the grid position rather than the block, with
                    // radius * 0.1 added to the offset vector before its length is taken; e.g.
                    // radius 20 adds 2.
                    double distanceSqBlock = (botPos - targetGrid.GetPosition() + radius * 0.1f).LengthSquared();

                    if (distanceSqPlayer < distanceSqBlock)
                        playEntity = true;
                    else
                        playBlock = true;
                }
                else
                    playBlock = true;
            }
            else if(targetCharacter && AiTargetBase.IsEntityReachable(characterTarget))
            {
                playEntity = true;
            }

            if (playEntity)
                MyBBMemoryTarget.SetTargetEntity(ref outTarget, MyAiTargetEnum.ENTITY, characterTarget.EntityId);
            else if (playBlock)
                HumanoidTarget.CreateBlockTarget(ref outTarget, targetBlock, targetGrid, GetWeaponHardness());

            return playBlock || playEntity;
        }

        /// <summary>
        /// INIT moves toward and aims at the target only if one exists; the tick keeps starting the
        /// action sequence and never finishes on its own, and POST stops it.
        /// </summary>
        [MyBehaviorTreeAction("StartRunningAttack", MyBehaviorTreeActionType.INIT)]
        protected void Init_StartRunningAttack()
        {
            if (HumanoidTarget.HasTarget())
            {
                HumanoidTarget.GotoTarget();
                HumanoidTarget.AimAtTarget();
            }
        }

        [MyBehaviorTreeAction("StartRunningAttack")]
        protected MyBehaviorTreeState StartRunningAttack()
        {
            HumanoidTarget.StartActionSequence();

            return MyBehaviorTreeState.RUNNING;
        }

        [MyBehaviorTreeAction("StartRunningAttack", MyBehaviorTreeActionType.POST)]
        protected void Post_StartRunningAttack()
        {
            HumanoidTarget.StopActionSequence();
        }

        /// <summary>
        /// Succeeds if any equipped hand item has a melee behavior.
        /// </summary>
        [MyBehaviorTreeAction("HasMeleeWeapon", ReturnsRunning = false)]
        protected MyBehaviorTreeState HasMeleeWeapon()
        {
            if (!CheckComponents())
                return MyBehaviorTreeState.FAILURE;

            foreach (var item in m_equipment.EquippedItems)
            {
                var handItem = item as MyHandItem;
                if (handItem != null)
                {
                    foreach (var behavior in handItem.GetDefinition().Behaviors)
                    {
                        var bowBehavior = behavior as MyMeleeWeaponBehaviorDefinition;
                        if (bowBehavior != null)
                        {
                            return MyBehaviorTreeState.SUCCESS;
                        }
                    }
                }

            }

            return MyBehaviorTreeState.FAILURE;
        }

        /// <summary>
        /// Both components are required. When either is missing, both are fetched again from
        /// AgentEntity on every call, so they can appear after construction.
        /// </summary>
        private bool CheckComponents()
		{
			if (m_equipment != null && m_detector != null)
				return true;

			m_equipment = m_bot.AgentEntity.Components.Get<MyEntityEquipmentComponent>();
			m_detector = m_bot.AgentEntity.Components.Get<MyAiDetectorComponent>();

			return m_equipment != null && m_detector != null;
		}
	}
}
