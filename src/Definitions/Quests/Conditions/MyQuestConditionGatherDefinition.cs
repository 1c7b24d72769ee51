/*
 * Quest condition definition requiring a number of items to be gathered. It reads an optional
 * item-or-tag id, Amount, an area inventory mode and an optional set of highlighted environment
 * items from the builder. GetCompletedDescription adds one localized line when the id is set.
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
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionGatherDefinition))]
    public class MyQuestConditionGatherDefinition : MyQuestConditionBaseDefinition
    {
        /// <summary>
        /// The builder's AreaInventory value is assigned straight to a property of this type, with
        /// no conversion.
        /// </summary>
        public enum AreaInventoryMode
        {
            Excluded,
            Included,
            Exclusive
        }

        public MyDefinitionId? ItemOrTagDefinition { get; private set; }
        public HashSet<MyDefinitionId> HighlightedEnvironmentItems { get; private set; }
        public int Amount { get; private set; }
        public AreaInventoryMode AreaInventory { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionGatherDefinition;

            if (!definitionBuilder.IsEmpty)
                ItemOrTagDefinition = definitionBuilder.DefinitionId;

            Amount = definitionBuilder.Amount;
            AreaInventory = definitionBuilder.AreaInventory;

            // The highlight set is created only when the builder supplies a list. Otherwise
            // HighlightedEnvironmentItems stays null, not empty, so readers must check for null.
            // Duplicates in the list collapse in the set.
            if (definitionBuilder.HighlightedEnvironmentItems != null)
            {
                HighlightedEnvironmentItems = new HashSet<MyDefinitionId>();

                foreach (var envItem in definitionBuilder.HighlightedEnvironmentItems)
                {
                    HighlightedEnvironmentItems.Add(envItem);
                }
            }
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionGather);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // With no id, no line is added. When the item-or-tag lookup gives null, the raw id
            // string stands in for the display name.
            if (ItemOrTagDefinition.HasValue)
            {
                MyVisualDefinitionBase itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(ItemOrTagDefinition.Value);
                string itemName = ItemOrTagDefinition.Value.ToString();
                if (itemDefinition != null)
                {
                    itemName = itemDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Gather_Completed), Amount, itemName));
            }

            return list;
        }
    }
}
