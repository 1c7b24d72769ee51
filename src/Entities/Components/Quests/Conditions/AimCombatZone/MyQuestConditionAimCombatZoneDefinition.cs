/*
 * Loaded definition of the aim-combat-zone condition. It turns the XML builder into the required
 * direction flags and the attack and block requirements. It also supplies the completed-state
 * description, which mirrors the runtime condition's active text with completed-tense verbs.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;

namespace Medieval.Entities.Components.Quests.Conditions.AimCombatZone
{
	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionAimCombatZoneDefinition))]
	public class MyQuestConditionAimCombatZoneDefinition : MyQuestConditionBaseDefinition
	{
		[System.Flags]
		public enum SwingDirection
		{
			None = 0,
			Left = 1,
			Forward = 2,
			Right = 4,

			All = Left | Forward | Right
		}

		public SwingDirection SwingDirections { get; private set; }

		public bool AttackRequired { get; private set; }
		public bool BlockRequired { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);
			// A builder of another type would make this null and fail on the next access.
			var objectBuilder = builder as MyObjectBuilder_QuestConditionAimCombatZoneDefinition;

			// Default when the XML omits directions: all three zones are required.
			SwingDirections = SwingDirection.All;
			if (objectBuilder.SwingDirections != null)
				SwingDirections = (SwingDirection)objectBuilder.SwingDirections.Value;

			AttackRequired = objectBuilder.AttackRequired;
			BlockRequired = objectBuilder.BlockRequired;
		}

		/// <summary>
		/// The saved-state builder type created for runtime instances of this condition.
		/// </summary>
		public override MyObjectBuilderType SerializedTypeId => new MyObjectBuilderType(typeof(MyObjectBuilder_QuestConditionAimCombatZone));

		public override List<string> GetCompletedDescription()
		{
			var descriptions = base.GetCompletedDescription();

			var action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbAim_Completed;
			// Verb precedence: both flags, then attack, then block, then plain aim.
			if (AttackRequired && BlockRequired)
				action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbBoth_Completed;
			else if (AttackRequired)
				action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbAttack_Completed;
			else if (BlockRequired)
				action = MyMedievalTexts.QuestCondition_AimCombatZones_VerbBlock_Completed;

			// Exactly one direction gives the singular sentence; any other mask gives the plural
			// sentence.
			if (SwingDirections == SwingDirection.Left || SwingDirections == SwingDirection.Right || SwingDirections == SwingDirection.Forward)
			{
				switch (SwingDirections)
				{
					case SwingDirection.Right:
						descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Left)));
						break;
					case SwingDirection.Left:
						descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Right)));
						break;
					case SwingDirection.Forward:
						descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Singular, MyTexts.GetString(action), MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZone_Forward)));
						break;
				}
			}
			else
			{
				descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_AimCombatZones_Plural, MyTexts.GetString(action)));
			}

			return descriptions;
		}
	}
}
