/*
 * Quest condition definition requiring a number of blocks to be built from a set of allowed block
 * types. Init merges the builder's single definition id and its AllowedBlocks list into one
 * HashSet and copies Amount. GetCompletedDescription appends one localized line to the base list,
 * worded for one block type or for several.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionBuildBlockDefinition))]
    public class MyQuestConditionBuildBlockDefinition : MyQuestConditionBaseDefinition
    {
        public HashSet<MyDefinitionId> AllowedBlocks { get; private set; }
        public int Amount { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            // A fresh set is made on each Init, so the property is never null after Init, even
            // when the builder names no blocks.
            AllowedBlocks = new HashSet<MyDefinitionId>();

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionBuildBlockDefinition;

            // The single id and the list both feed the same set, so duplicates collapse. For
            // example, DefinitionId A with AllowedBlocks [A, B] gives {A, B}, a count of 2.
            if (!definitionBuilder.IsEmpty)
                AllowedBlocks.Add(definitionBuilder.DefinitionId);

            if (definitionBuilder.AllowedBlocks != null)
            {
                foreach (var allowedBlock in definitionBuilder.AllowedBlocks)
                {
                    AllowedBlocks.Add(allowedBlock);
                }
            }

            Amount = definitionBuilder.Amount;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionBuildBlock);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            // A count of 0 adds no line at all, so the caller gets only the base entries.
            if (AllowedBlocks.Count == 1)
            {
                MyDefinitionId definitionId = AllowedBlocks.First();
                MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(definitionId);
                // This id string is the fallback name used when no MyBlockDefinition is found for
                // the id.
                string blockName = definitionId.ToString();
                if (blockDefinition != null)
                {
                    blockName = blockDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_BuildBlock_Completed), Amount, blockName));
            }
            else if (AllowedBlocks.Count > 1)
            {
                // Unlike the single-block case, ids with no definition are skipped rather than
                // printed. For example, {A "Wall", B missing, C "Gate"} gives "Wall, Gate". The
                // separator is added only once a name is already present, so there is no leading
                // comma. HashSet defines no enumeration order, so the name order is not fixed.
                string blockNames = string.Empty;
                foreach (MyDefinitionId definitionId in AllowedBlocks)
                {
                    MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(definitionId);
                    if (blockDefinition != null)
                    {
                        if (blockNames.Length != 0)
                            blockNames += ", ";
                        blockNames += blockDefinition.DisplayNameText;
                    }
                }

                // If none of the ids resolve, blockNames stays empty and is still formatted
                // together with Amount.
                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_BuildBlock_List_Completed), Amount, blockNames));
            }

            return list;
        }
    }
}
