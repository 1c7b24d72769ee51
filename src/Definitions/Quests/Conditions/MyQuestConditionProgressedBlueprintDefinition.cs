/*
 * Quest condition definition counting blueprint layers that are either finished or skipped, chosen
 * by the Skipped flag. Init copies Amount and the flag through a direct cast.
 * GetCompletedDescription appends exactly one localized line using Amount.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionProgressedBlueprintDefinition))]
    public class MyQuestConditionProgressedBlueprintDefinition : MyQuestConditionBaseDefinition
    {
        public int Amount { get; private set; }
        public bool Skipped { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            // A builder of any other type throws InvalidCastException here rather than producing a
            // null reference later.
            var definitionBuilder = (MyObjectBuilder_QuestConditionProgressedBlueprintDefinition)builder;
            Amount = definitionBuilder.Amount;
            Skipped = definitionBuilder.Skipped;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionProgressedBlueprint);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // Skipped false selects the finish-layer text and true selects the skip-layer text.
            // Both receive only Amount as a format argument.
            if (!Skipped)
            {
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_FinishBlueprintLayer_Completed), Amount));
            }
            else
            {
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_SkipBlueprintLayer_Completed), Amount));
            }

            return list;
        }
    }
}
