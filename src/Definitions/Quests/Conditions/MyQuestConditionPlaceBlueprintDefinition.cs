/*
 * Quest condition definition counting placed blueprints, with a grid family stored as a
 * MyStringHash. Init copies Amount and hashes GridFamily. GetCompletedDescription always appends
 * one localized line built from Amount.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionPlaceBlueprintDefinition))]
    public class MyQuestConditionPlaceBlueprintDefinition : MyQuestConditionBaseDefinition
    {
        public int Amount { get; private set; }
        public MyStringHash GridFamily { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            // Direct cast: a builder of another type throws InvalidCastException.
            var definitionBuilder = (MyObjectBuilder_QuestConditionPlaceBlueprintDefinition)builder;
            Amount = definitionBuilder.Amount;
            // GridFamily is stored for readers of the definition but is not used in the completed
            // description.
            GridFamily = MyStringHash.GetOrCompute(definitionBuilder.GridFamily);
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionPlaceBlueprint);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // Unlike the optional-id conditions, a line is added unconditionally, even when Amount
            // is zero.
            list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlueprint_Completed), Amount));

            return list;
        }
    }
}
