/*
 * Quest condition definition for equipping one of a set of allowed items. Init merges the
 * builder's single definition id and its AllowedItems list into one HashSet.
 * GetCompletedDescription appends one localized line to the base list, chosen by how many items
 * the set holds.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionEquipDefinition))]
    public class MyQuestConditionEquipDefinition : MyQuestConditionBaseDefinition
    {
        public HashSet<MyDefinitionId> AllowedItems { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            // A new set is built on every Init, so AllowedItems is non-null after Init even when
            // the builder lists nothing.
            AllowedItems = new HashSet<MyDefinitionId>();

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionEquipDefinition;

            if (!definitionBuilder.IsEmpty)
                AllowedItems.Add(definitionBuilder.DefinitionId);

            // Items already added from DefinitionId are not duplicated. For example, DefinitionId
            // X with AllowedItems [X, Y] yields {X, Y}, so the list branch below is taken.
            if (definitionBuilder.AllowedItems != null)
            {
                foreach (var item in definitionBuilder.AllowedItems)
                {
                    AllowedItems.Add(item);
                }
            }
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionEquip);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // With an empty set neither branch runs and no line is added.
            if (AllowedItems.Count == 1)
            {
                MyDefinitionId definitionId = AllowedItems.First();
                MyInventoryItemDefinition itemDefinition = MyDefinitionManager.Get<MyInventoryItemDefinition>(definitionId);
                // The raw id string is the fallback name when no MyInventoryItemDefinition is
                // found.
                string itemName = definitionId.ToString();
                if (itemDefinition != null)
                {
                    itemName = itemDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Equip_Completed), itemName));
            }
            else if (AllowedItems.Count > 1)
            {
                // Unresolved ids are dropped from the list rather than shown raw. The comma goes
                // only between names that were found, so {X "Sword", Y missing, Z "Shield"} gives
                // "Sword, Shield". HashSet does not define the order.
                string itemNames = string.Empty;
                foreach (MyDefinitionId definitionId in AllowedItems)
                {
                    MyInventoryItemDefinition itemDefinition = MyDefinitionManager.Get<MyInventoryItemDefinition>(definitionId);
                    if (itemDefinition != null)
                    {
                        if (itemNames.Length != 0)
                            itemNames += ", ";
                        itemNames += itemDefinition.DisplayNameText;
                    }
                }

                // Unlike the build-block list text, this format receives only the names and no
                // amount.
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Equip_List_Completed), itemNames));
            }

            return list;
        }
    }
}
