/*
 * Quest condition definition for claiming a bed. It holds no settings beyond the base. Its
 * completed description appends one localized line from MyTexts to the base list.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionClaimBedDefinition))]
    public class MyQuestConditionClaimBedDefinition : MyQuestConditionBaseDefinition
    {
        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionClaimBed);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();
            // The text takes no format arguments, because this condition stores no amount or
            // target.
            list.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_ClaimBed_Completed));
            return list;
        }
    }
}
