/*
 * Quest condition definition requiring a number of items to be crafted. The target is an optional
 * item-or-tag id read from a non-empty builder, along with Amount. GetCompletedDescription adds a
 * localized line only when that id is set.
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
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionCraftDefinition))]
    public class MyQuestConditionCraftDefinition : MyQuestConditionBaseDefinition
    {
        public MyDefinitionId? ItemOrTagDefinition { get; private set; }
        public int Amount { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionCraftDefinition;
            // An empty builder leaves the id null, so the completed description then contains only
            // the base entries.
            if (!definitionBuilder.IsEmpty)
                ItemOrTagDefinition = definitionBuilder.DefinitionId;

            Amount = definitionBuilder.Amount;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionCraft);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            if (ItemOrTagDefinition.HasValue)
            {
                // The lookup accepts an item or a tag id. When it returns null, the id's ToString
                // is used as the name, and Amount and that name are passed to the localized
                // format.
                MyVisualDefinitionBase itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(ItemOrTagDefinition.Value);
                string name = ItemOrTagDefinition.Value.ToString();
                if (itemDefinition != null)
                {
                    name = itemDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Craft_Completed), Amount, name));
            }

            return list;
        }
    }
}
