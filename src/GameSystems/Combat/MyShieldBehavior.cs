/*
 * Drives a held shield: while it is equipped it keeps a passive block on the left hit region, and
 * the secondary action raises it for a directional block. StartAction checks movement and combat
 * state, then StartSecondary checks stat costs, plays the raise animation, applies the block
 * effect and schedules OnShieldRaised, which widens the block to the current swing direction's
 * coverage. Every block registration passes HandleBlock, which charges stats and applies counter
 * effects. Ending the action, or removal of the block effect, runs RestSecondary, which restores
 * the passive block and unlocks equipment changes.
 */
using Medieval.Definitions.Combat;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Combat;
using Medieval.ObjectBuilders.Combat;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Equipment;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Systems;
using VRage.Utils;

namespace Medieval.GameSystems.Combat
{
	[MyHandItemBehavior(typeof(MyObjectBuilder_ShieldBehaviorDefinition), true)]
	public class MyShieldBehavior : MyHandItemBehaviorBase
	{
		/// <summary>
		/// -1 is the no-action sentinel; every reset writes it back, so the shield counts as active
		/// only while a raise is in progress.
		/// </summary>
		public override bool IsActive
		{
			get {return ((int)ActiveAction != -1);}
		}
	
		protected MyShieldBehaviorDefinition ShieldDefinition;
		private MyCombatComponent m_combat;
		private MyTargetTrackingComponent m_targetTracking;

		

		/// <summary>
		/// Holds Secondary while raising or raised, else -1; the delayed and event callbacks check
		/// it so they do nothing once the shield is lowered.
		/// </summary>
		protected MyHandItemActionEnum ActiveAction;
		private MyCharacterMovementComponent m_movementComponent;

		/// <summary>
		/// The combat component is used later without null checks, while target tracking is checked
		/// before each use.
		/// </summary>
		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			ShieldDefinition = definition as MyShieldBehaviorDefinition;
			m_combat = holder.Components.Get<MyCombatComponent>();
			m_targetTracking = holder.Get<MyTargetTrackingComponent>();

			m_movementComponent = holder.Components.Get<MyCharacterMovementComponent>();
		}

		/// <summary>
		/// Registers the passive left-region block on equip, before any input, with HandleBlock as
		/// the callback.
		/// </summary>
		public override void Activate()
		{
			m_combat.StartBlocking(HitRegionFlags.Left, this, HandleBlock);

			if (m_targetTracking != null)
				m_targetTracking.OnSwingDirectionChanged += OnSwingDirectionChanged;

			// A sprinting holder is not put into combat mode; OnMovementStateChanged adds or
			// removes the tracker as sprint starts and stops.
			if (!m_movementComponent.IsSprinting)
				m_combat.AddCombatModeTracker(this);

			m_movementComponent.OnMovementStateChanged += OnMovementStateChanged;
		}

		/// <summary>
		/// The effect handler is unsubscribed first so that removing the block effect below cannot
		/// run RestSecondary.
		/// </summary>
		public override void Deactivate()
		{
			if(m_statComponent != null)
				m_statComponent.OnEffectRemoved -= statComponent_OnEffectRemoved;

			m_movementComponent.OnMovementStateChanged -= OnMovementStateChanged;
			StillHandlingInput = false;
			ActiveAction = (MyHandItemActionEnum)(-1);
			m_combat.StopBlocking(this);

			if (m_targetTracking != null)
				m_targetTracking.OnSwingDirectionChanged -= OnSwingDirectionChanged;

			if (ShieldDefinition.BlockEffect != null && m_statComponent != null)
				m_statComponent.RemoveEffect(ShieldDefinition.BlockEffect.Value);

			if (m_animationController != null)
			{
				// The lower animation plays only while the combat component reports an active
				// block; otherwise the action animation is stopped. The raise variable is zeroed
				// in both cases.
				if (ShieldDefinition.LowerAnimation != MyStringId.NullOrEmpty && m_combat.IsActivelyBlocking)
					m_animationController.TriggerAction(ShieldDefinition.LowerAnimation);
				else
					m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);
				m_animationController.Variables.SetValue(ShieldDefinition.RaiseAnimation, 0.0f);
			}

			m_combat.RemoveCombatModeTracker(this);

			// Equipment changes are unlocked here only when no main-hand item is held.
			if (HandItemsComponent.MainHand == null)
				Equipment.AllowEquipmentChange = true;
		}

		/// <summary>
		/// Melee hits charge BlockCost, others ProjectileBlockCost; stats the holder lacks are
		/// skipped. Example: a cost of 10 on a stat at 25 leaves 15. Nothing here refuses a block
		/// when the stat is too low.
		/// </summary>
		private void HandleBlock(MyCombatComponent attacker, bool isMelee)
		{
			System.Collections.Generic.IReadOnlyList<MyActionCost> costs = ShieldDefinition.BlockCost;
			
			if (isMelee == false)
				costs = ShieldDefinition.ProjectileBlockCost;

			if (costs != null)
			{
				foreach (MyActionCost cost in costs)
				{
					MyEntityStat stat = null;
					if (m_statComponent.TryGetStat(cost.Stat, out stat) && stat != null)
						stat.Current -= cost.Cost;
				}
			}

			// With an attacker, the shake scales by its swing charge and each counter effect is
			// applied to it, credited to the holder's entity id; without one, the shake uses zero
			// charge.
			if (attacker != null)
			{
				m_combat.PerformImpactShake(HitRegion.Center, MyCombatComponent.BlockResponseEnum.Blocked, attacker.SwingCharge);
				MyEntityStatComponent attackerStatComponent;
				if ((attackerStatComponent = attacker.Entity.Components.Get<MyEntityStatComponent>()) != null)
					foreach (MyEffectOperation block_CounterEffect in ShieldDefinition.BlockCounterEffects)
						attackerStatComponent.AddOperation(block_CounterEffect, Holder.EntityId);
			}
			else
				m_combat.PerformImpactShake(HitRegion.Center, MyCombatComponent.BlockResponseEnum.Blocked, 0f);
		}
		
		public override bool SetTarget()
		{
			return true;
		}

		public override StartActionResponse StartAction(MyHandItemActionEnum action)
		{
			
			if (m_movementComponent != null)
			{
				// Jumping, wanting to jump or falling refuses the raise. When crouching and
				// TryCrouch(false) returns false, the hand items queue is reprocessed after 250
				// and Required is returned.
				if (m_movementComponent.WantsJump || (m_movementComponent.IsJumping || m_movementComponent.IsFalling))
					return StartActionResponse.Blocked;
				else if (m_movementComponent.IsCrouching && !m_movementComponent.TryCrouch(false))
				{
					VRage.Systems.MyUpdateComponent.Static.Schedule(PerformAfterStandUp, 250);
					return StartActionResponse.Required;
				}
			}

			// Only the secondary action raises the shield, and a swing speed multiplier of exactly
			// zero refuses it.
			if (action != MyHandItemActionEnum.Secondary)
				return StartActionResponse.Blocked;
			if (SwingSpeedMultiplier == 0.0f)
				return StartActionResponse.Blocked;
			if (m_combat.IsAttacking)
				return StartActionResponse.Required;
			// Set before StartSecondary because that method resets it to -1 when the block is
			// unaffordable; the check after the call turns that reset into Blocked.
			ActiveAction = action;
			StartSecondary();
			if (ActiveAction != MyHandItemActionEnum.Secondary)
				return StartActionResponse.Blocked;
			
			return StartActionResponse.None;
		}

		private void PerformAfterStandUp(long deltaFrames)
		{
			HandItemsComponent.ProcessQueue();
		}

		public override void EndAction(MyHandItemActionEnum action)
		{
			if (action != MyHandItemActionEnum.Secondary)
				return;
			RestSecondary();
			ActiveAction = (MyHandItemActionEnum)(-1);
		}

		/// <summary>
		/// Any state with the sprint modifier drops the combat mode tracker; every other state
		/// change adds it again.
		/// </summary>
		private void OnMovementStateChanged(MyCharacterMovement oldState, MyCharacterMovement newState)
		{
			if (newState.Modifier.HasFlag(MyCharacterMovementModifier.Sprint))
			{
				m_combat.RemoveCombatModeTracker(this);
			}
			else
			{
				m_combat.AddCombatModeTracker(this);
			}
		}

		/// <summary>
		/// While raised, re-registers the block with the coverage of the tracker's current
		/// direction, read from the component rather than the parameters; a direction other than
		/// Left, Right or Forward keeps the left region.
		/// </summary>
		private void OnSwingDirectionChanged(MyTargetTrackingComponent targetTracking, SwingDirection oldDirection, SwingDirection newDirection)
		{
			if (ActiveAction != MyHandItemActionEnum.Secondary)
				return;

			HitRegionFlags coverage = HitRegionFlags.Left;

			switch (m_targetTracking.CurrentSwingDirection)
			{
				case SwingDirection.Left:
				coverage = ShieldDefinition.LeftSwing.Coverage;
				break;

				case SwingDirection.Right:
				coverage = ShieldDefinition.RightSwing.Coverage;
				break;
				case SwingDirection.Forward:
				coverage = ShieldDefinition.ForwardSwing.Coverage;
				break;
			}

			m_combat.StartBlocking(coverage, this, HandleBlock, true, 2);
		}

		/// <summary>
		/// Checks only BlockCost, not ProjectileBlockCost. A null or empty list and missing stats
		/// count as affordable. Example: a cost of 10 against a stat at 8 returns false, so the
		/// shield is not raised.
		/// </summary>
		private bool CanAffordBlock()
		{
			System.Collections.Generic.IReadOnlyList<MyActionCost> costs = ShieldDefinition.BlockCost;

			if (costs == null || costs.Count == 0)
				return true;

			foreach (MyActionCost cost in costs)
			{
				MyEntityStat stat = null;
				if (m_statComponent.TryGetStat(cost.Stat, out stat) && stat != null)
				{
					if (stat.Current < cost.Cost)
						return false;
				}
			}

			return true;
		}

		private void StartSecondary()
		{
			if (!CanAffordBlock())
			{
				ActiveAction = (MyHandItemActionEnum)(-1);
				return;
			}

			if (m_animationController != null)
			{
				m_animationController.TriggerAction(ShieldDefinition.RaiseAnimation);
			}

			MyDefinitionId? blockEffect = ShieldDefinition.BlockEffect;
			int raiseTime = ShieldDefinition.ShieldRaiseTime;
			MyStringId raiseAnimation = ShieldDefinition.RaiseAnimation;

			// Subscribing before the effect is added lets its later removal lower the shield
			// through RestSecondary.
			if (blockEffect != null && m_statComponent != null)
			{
				m_statComponent.OnEffectRemoved += statComponent_OnEffectRemoved;
				m_statComponent.AddEffect(blockEffect.Value);
			}

			if (m_animationController != null)
			{
				m_animationController.TriggerAction(raiseAnimation);
				m_animationController.Variables.SetValue(raiseAnimation, 1.0f);
			}

			// The directional block starts only when OnShieldRaised fires after ShieldRaiseTime.
			MyUpdateComponent.Static.Schedule(OnShieldRaised, raiseTime);
			StillHandlingInput = true;
			// Equipment stays locked while the shield is up; RestSecondary and Deactivate unlock
			// it.
			Equipment.AllowEquipmentChange = false;
		}

		/// <summary>
		/// Lowers the shield when the configured block effect is removed; other effects are
		/// ignored, and the handler unsubscribes itself once matched or when no block effect is
		/// configured.
		/// </summary>
		private void statComponent_OnEffectRemoved(MyEntityStatComponent statComponent, MyStringHash effectCategory, MyEntityEffect effect)
		{
			if (ShieldDefinition.BlockEffect == null)
			{
				statComponent.OnEffectRemoved -= statComponent_OnEffectRemoved;
				return;
			}

			if (effect.Definition.Id == ShieldDefinition.BlockEffect.Value)
			{
				statComponent.OnEffectRemoved -= statComponent_OnEffectRemoved;
				RestSecondary();
			}
		}

		/// <summary>
		/// Returns to the equipped state: the passive left block is re-registered only if the item
		/// is still equipped, then the effect and raise animation are cleared and ActiveAction goes
		/// back to -1.
		/// </summary>
		private void RestSecondary()
		{
			StillHandlingInput = false;

			if (Equipment.IsEquipped(GetItemEntity()))
					{
						m_combat.StartBlocking(HitRegionFlags.Left, this, HandleBlock);
					}

			if (ShieldDefinition.BlockEffect != null && m_statComponent != null)
				m_statComponent.RemoveEffect(ShieldDefinition.BlockEffect.Value);

			if (m_animationController != null)
			{
				if (ShieldDefinition.LowerAnimation != MyStringId.NullOrEmpty)
					m_animationController.TriggerAction(ShieldDefinition.LowerAnimation);
				else
					m_animationController.TriggerAction(MyCharacterAnimationControllerComponent.StrIdStopActionAnimation);
				m_animationController.Variables.SetValue(ShieldDefinition.RaiseAnimation, 0.0f);
			}

			ActiveAction = (MyHandItemActionEnum)(-1);
			Equipment.AllowEquipmentChange = true;
		}

		/// <summary>
		/// Runs once after the raise delay; if the action ended meanwhile, nothing happens.
		/// </summary>
		private void OnShieldRaised(long deltaframes)
		{
			if (ActiveAction != MyHandItemActionEnum.Secondary)
				return;

			HitRegionFlags coverage = HitRegionFlags.Left;

			// A holder without target tracking keeps the Left fallback.
			switch(m_targetTracking?.CurrentSwingDirection)
			{
				case SwingDirection.Left:
				coverage = ShieldDefinition.LeftSwing.Coverage;
				break;

				case SwingDirection.Right:
				coverage = ShieldDefinition.RightSwing.Coverage;
				break;
				case SwingDirection.Forward:
				coverage = ShieldDefinition.ForwardSwing.Coverage;
				break;
			}

			m_combat.StartBlocking(coverage, this, HandleBlock, true, 2);
		}

		/// <summary>
		/// Refuses any secondary item pairing.
		/// </summary>
		public override bool SetSecondary(MyHandItem secondaryItem, MyHandItemBehaviorDefinition secondaryDefinition)
		{
			return false;
		}

		/// <summary>
		/// Fixed targeting range of 2, not taken from the definition.
		/// </summary>
		public override float TargetingDistance
		{
			get {return 2f;}
		}
	}
}
