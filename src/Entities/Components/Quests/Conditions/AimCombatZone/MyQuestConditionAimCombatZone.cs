/*
 * Quest condition that completes once the owner has aimed at every required combat direction, on
 * the server only. Activation subscribes to the owner's target-tracking and combat events. Each
 * direction change, swing change or block change funnels into CheckAimDirection. That method maps
 * the current aim to a flag and checks the attack and block requirements. It adds the flag to a
 * persisted mask and completes the condition when the mask equals the required set. Deactivation
 * unsubscribes the handlers.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Components.Combat;
using Medieval.GUI;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using Sandbox;
using Sandbox.Game.Multiplayer;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions.AimCombatZone
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionAimCombatZone))]
	public class MyQuestConditionAimCombatZone : MyQuestConditionBase
	{
		MyQuestConditionAimCombatZoneDefinition m_combatZoneDefinition;

		MyTargetTrackingComponent m_targetTracking;
		MyCombatComponent m_combatComponent;
		/// <summary>
		/// Latest combat state reported by events; both start false, so an attack- or
		/// block-required condition cannot progress until the matching event has fired.
		/// </summary>
		bool m_isAttacking;
		bool m_isBlocking;

		/// <summary>
		/// Directions already marked; saved as MarkedZones so progress survives a reload.
		/// </summary>
		MyQuestConditionAimCombatZoneDefinition.SwingDirection m_completedDirections;

		public override void Init(MyQuestConditionBaseDefinition definition)
		{
			base.Init(definition);
			// The `as` cast leaves this null if the condition is given a definition of another
			// type.
			m_combatZoneDefinition = m_definition as MyQuestConditionAimCombatZoneDefinition;
		}

		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
			var objectBuilder = builder as MyObjectBuilder_QuestConditionAimCombatZone;
			m_completedDirections = (MyQuestConditionAimCombatZoneDefinition.SwingDirection)objectBuilder.MarkedZones;
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			var objectBuilder = base.Serialize() as MyObjectBuilder_QuestConditionAimCombatZone;
			objectBuilder.MarkedZones = (int)m_completedDirections;
			return objectBuilder;
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			// Only the server tracks aim; clients subscribe to nothing and show the state they
			// were given.
			if (!Sync.IsServer)
				return;

			m_targetTracking = Owner.Entity.Get<MyTargetTrackingComponent>();
			if (m_targetTracking == null)
			{
				// An owner without target tracking can never report aim, so the condition marks
				// every required direction and completes at once.
				m_completedDirections = m_combatZoneDefinition.SwingDirections;
				MarkAsCompleted();
				return;
			}

			m_combatComponent = Owner.Entity.Get<MyCombatComponent>();
			// The combat component is optional. Without it, aim-only conditions still progress
			// through direction events, but attack or block requirements never pass because the
			// flags stay false.
			if (m_combatComponent != null)
			{
				m_combatComponent.OnSwingChanged += OnSwingChanged;
				m_combatComponent.OnBlockStateChanged += OnBlockStateChanged;
			}

			m_targetTracking.OnSwingDirectionChanged += OnSwingDirectionChanged;
		}

		protected override void OnDeactivate()
		{
			if (m_combatComponent != null)
			{
				m_combatComponent.OnSwingChanged -= OnSwingChanged;
				m_combatComponent.OnBlockStateChanged -= OnBlockStateChanged;
				m_combatComponent = null;
			}

			if (m_targetTracking != null)
			{
				m_targetTracking.OnSwingDirectionChanged -= OnSwingDirectionChanged;
				m_targetTracking = null;
			}

			base.OnDeactivate();
		}

		public override List<string> GetDescription()
		{
			var descriptions = base.GetDescription();

			// Completed conditions reuse the definition's completed text. Otherwise the verb is
			// chosen like this: both requirements give the Both verb, then attack alone, then
			// block alone, then plain aim.
			if (IsCompleted)
			{
				descriptions.AddRange(m_definition.GetCompletedDescription());
			}
			else
			{
				var action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbAim_Active;
				if (m_combatZoneDefinition.AttackRequired && m_combatZoneDefinition.BlockRequired)
					action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbBoth_Active;
				else if (m_combatZoneDefinition.AttackRequired)
					action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbAttack_Active;
				else if (m_combatZoneDefinition.BlockRequired)
					action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbBlock_Active;

				// A single required direction gets the singular text naming one zone; any
				// combination, including All, gets the plural text.
				if (m_combatZoneDefinition.SwingDirections == MyQuestConditionAimCombatZoneDefinition.SwingDirection.Left ||
					m_combatZoneDefinition.SwingDirections == MyQuestConditionAimCombatZoneDefinition.SwingDirection.Right ||
					m_combatZoneDefinition.SwingDirections == MyQuestConditionAimCombatZoneDefinition.SwingDirection.Forward)
				{
					switch (m_combatZoneDefinition.SwingDirections)
					{
						case MyQuestConditionAimCombatZoneDefinition.SwingDirection.Right:
							descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Left)));
							break;
						case MyQuestConditionAimCombatZoneDefinition.SwingDirection.Left:
							descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Right)));
							break;
						case MyQuestConditionAimCombatZoneDefinition.SwingDirection.Forward:
							descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Forward)));
							break;
					}
				}
				else
				{
					descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Plural, MyTexts.GetString(action)));
				}
			}

			return descriptions;
		}

		void OnSwingChanged(MyCombatComponent combat, bool isSwinging)
		{
			// With tracking cleared, the event is ignored and both combat handlers are detached
			// from the component that raised it.
			if (m_targetTracking == null)
			{
				combat.OnSwingChanged -= OnSwingChanged;
				combat.OnBlockStateChanged -= OnBlockStateChanged;
				return;
			}

			m_isAttacking = isSwinging;
			CheckAimDirection(m_targetTracking.CurrentSwingDirection);
		}

		void OnBlockStateChanged(MyCombatComponent combat, bool isBlocking)
		{
			if (m_targetTracking == null)
			{
				combat.OnSwingChanged -= OnSwingChanged;
				combat.OnBlockStateChanged -= OnBlockStateChanged;
				return;
			}

			// The block flag is read from the component's IsActivelyBlocking, not from the event
			// argument.
			m_isBlocking = combat.IsActivelyBlocking;
			CheckAimDirection(m_targetTracking.CurrentSwingDirection);
		}

		void OnSwingDirectionChanged(MyTargetTrackingComponent targetTracking, Definitions.Combat.SwingDirection oldDirection, Definitions.Combat.SwingDirection newDirection)
		{
			CheckAimDirection(newDirection);
		}

		void CheckAimDirection(Definitions.Combat.SwingDirection newDirection)
		{
			// Combat directions become definition flags: Forward and Center both count as Forward.
			// None, and any value not listed, stays None.
			MyQuestConditionAimCombatZoneDefinition.SwingDirection direction = MyQuestConditionAimCombatZoneDefinition.SwingDirection.None;
			switch (newDirection)
			{
				case Definitions.Combat.SwingDirection.None:
					direction = MyQuestConditionAimCombatZoneDefinition.SwingDirection.None;
					break;

				case Definitions.Combat.SwingDirection.Left:
					direction = MyQuestConditionAimCombatZoneDefinition.SwingDirection.Left;
					break;

				case Definitions.Combat.SwingDirection.Forward:
				case Definitions.Combat.SwingDirection.Center:
					direction = MyQuestConditionAimCombatZoneDefinition.SwingDirection.Forward;
					break;

				case Definitions.Combat.SwingDirection.Right:
					direction = MyQuestConditionAimCombatZoneDefinition.SwingDirection.Right;
					break;
			}

			// HasFlag(None) is true for any mask, so None passes this test but is always rejected
			// by the next one; neutral aim never counts.
			if (!m_combatZoneDefinition.SwingDirections.HasFlag(direction))
				return;

			if (m_completedDirections.HasFlag(direction))
				return;

			if (m_combatZoneDefinition.AttackRequired && !m_isAttacking)
				return;

			if (m_combatZoneDefinition.BlockRequired && !m_isBlocking)
				return;

			// Example: required Left|Right (5). Aiming left while meeting the requirements gives
			// mask 1, which differs from 5, so the quest is only refreshed. Aiming right then
			// gives 5, which equals the required set and completes the condition.
			m_completedDirections |= direction;

			if (m_completedDirections != m_combatZoneDefinition.SwingDirections)
				MarkDirty();
			else
				MarkAsCompleted();
		}
	}
}
