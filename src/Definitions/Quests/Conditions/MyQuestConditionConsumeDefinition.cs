/*
 * Quest condition definition requiring a number of items to be consumed. The item is given by a
 * definition id that may name an item or a tag. Init stores that id only for a non-empty builder
 * and always copies Amount. GetCompletedDescription adds a line only when an id is set.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionConsumeDefinition))]
    public class MyQuestConditionConsumeDefinition : MyQuestConditionBaseDefinition
    {
        public MyDefinitionId? ItemOrTagDefinition { get; private set; }
        public int Amount { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionConsumeDefinition;
            // An empty builder leaves ItemOrTagDefinition null, and GetCompletedDescription then
            // adds nothing beyond the base entries.
            if (!definitionBuilder.IsEmpty)
                ItemOrTagDefinition = definitionBuilder.DefinitionId;

            Amount = definitionBuilder.Amount;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionConsume);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            if (ItemOrTagDefinition.HasValue)
            {
                // The id is resolved as an item or a tag. If that lookup gives null, the raw id
                // string is shown in place of a display name, and Amount and the name are passed
                // to the localized format.
                MyVisualDefinitionBase itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(ItemOrTagDefinition.Value);
                string name = ItemOrTagDefinition.Value.ToString();
                if (itemDefinition != null)
                {
                    name = itemDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Consume_Completed), Amount, name));
            }

            return list;
        }
    }
}
