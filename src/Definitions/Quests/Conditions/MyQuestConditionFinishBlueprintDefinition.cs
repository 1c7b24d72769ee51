/*
 * Quest condition definition counting blueprints that are either finished or cancelled, chosen by
 * the Cancelled flag. Init copies Amount and the flag from the builder. GetCompletedDescription
 * picks the matching localized text.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionFinishBlueprintDefinition))]
    public class MyQuestConditionFinishBlueprintDefinition : MyQuestConditionBaseDefinition
    {
        public int Amount { get; private set; }
        public bool Cancelled { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            // This is a direct cast, so a builder of another type throws InvalidCastException here
            // instead of yielding null.
            var definitionBuilder = (MyObjectBuilder_QuestConditionFinishBlueprintDefinition)builder;
            Amount = definitionBuilder.Amount;
            Cancelled = definitionBuilder.Cancelled;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionFinishBlueprint);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // Exactly one line is added either way, with Amount as its only format argument.
            // Cancelled true selects the cancel text and false selects the finish text.
            if (!Cancelled)
            {
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_FinishBlueprint_Completed), Amount));
            }
            else
            {
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_CancelBlueprint_Completed), Amount));
            }

            return list;
        }
    }
}
