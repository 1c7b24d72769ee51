/*
 * Definition for the player-input quest condition: it reads the input action name from its object
 * builder into a hashed Key and adds that key to the completed description.
 */
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using Sandbox.Graphics;
using System.Collections.Generic;
using VRage;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions.PlayerInput
{
  [MyQuestConditionDefinitionType(typeof (MyObjectBuilder_QuestConditionPlayerInputDefinition))]
	public class MyQuestConditionPlayerInputDefinition : Medieval.Definitions.Quests.Conditions.MyQuestConditionBaseDefinition
	{
		public override void Init(Medieval.ObjectBuilders.Definitions.Quests.Conditions.MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);
			var builderPlayerInput = builder as MyObjectBuilder_QuestConditionPlayerInputDefinition;
		    // A missing or whitespace-only name leaves Key as NullOrEmpty. The condition then
		    // binds no local input and only takes its server subscription path.
		    Key = MyStringHash.NullOrEmpty;
		    if (!string.IsNullOrWhiteSpace(builderPlayerInput.Key))
		        Key = MyStringHash.GetOrCompute(builderPlayerInput.Key);
		}

		/// <summary>
		/// Class type id associated with this definition.
		/// </summary>
		public override MyObjectBuilderType SerializedTypeId { get { return typeof(MyObjectBuilder_QuestConditionPlayerInput); } }

		public MyStringHash Key { get; private set; }

		public override List<string> GetCompletedDescription()
		{
			// Completed text is formatted with the key name and then passed through ProcessString,
			// matching the active description.
			string input = MyKeysToString.ProcessString( MyTexts.GetString(MyMedievalTexts.QuestCondition_PlayerInput_Completed, Key.String));
			var desc = base.GetCompletedDescription();
			desc.Add(input);
			return desc;
		}
	}
}
