/*
 * Quest condition definition for changing the character's clothing color. It holds no settings
 * beyond the base. Its completed description appends one fixed line to the base list.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionChangeCharacterColorDefinition))]
    public class MyQuestConditionChangeCharacterColorDefinition : MyQuestConditionBaseDefinition
    {
        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionChangeCharacterColor);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();
            // The line is a literal English string, not a MyTexts lookup like the other
            // conditions.
            list.Add("Changed color of clothes.");
            return list;
        }
    }
}
