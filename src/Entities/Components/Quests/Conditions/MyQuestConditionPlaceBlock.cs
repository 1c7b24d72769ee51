/*
 * Counts blocks of allowed types placed by the owning entity, and completes once the definition's
 * amount is reached. On the server, activation subscribes to the grid placer's static block-placed
 * event and deactivation removes that subscription. Each placement by the owner with an allowed
 * block id adds one to the count. The placed count is saved and loaded with the condition, and the
 * description names the single allowed block or lists them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Quests.Conditions;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;

namespace Medieval.Entities.Components.Quests.Conditions
{
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionPlaceBlock))]
    public class MyQuestConditionPlaceBlock : MyQuestConditionBase
    {
        /// <summary>
        /// Incremented once per matching placement and capped at the definition's amount on
        /// completion.
        /// </summary>
        private int m_amountPlaced = 0;

        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);
            MyObjectBuilder_QuestConditionPlaceBlock objectBuilder = builder as MyObjectBuilder_QuestConditionPlaceBlock;
            m_amountPlaced = objectBuilder.AmountPlaced;
        }

        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            MyObjectBuilder_QuestConditionBase builder = base.Serialize();
            (builder as MyObjectBuilder_QuestConditionPlaceBlock).AmountPlaced = m_amountPlaced;
            return builder;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            if (!Sync.IsServer)
                return;

            MyQuestConditionPlaceBlockDefinition definition = m_definition as MyQuestConditionPlaceBlockDefinition;

            // An empty allowed list completes immediately, since no placement could ever match it.
            if (definition.AllowedBlocks.Count == 0)
            {
                m_amountPlaced = definition.Amount;
                MarkAsCompleted();
                return;
            }

            // The event is static and fires for placements by any entity, so OnBlockPlaced filters
            // by owner; removing the handler in OnDeactivate stops counting once the condition is
            // inactive.
            MyGridPlacer.OnBlockPlaced += OnBlockPlaced;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (!Sync.IsServer)
                return;

            MyGridPlacer.OnBlockPlaced -= OnBlockPlaced;
        }

        public override List<string> GetDescription()
        {
            List<string> list = base.GetDescription();

            if (IsCompleted)
            {
                list.AddRange(m_definition.GetCompletedDescription());
            }
            else
            {
                MyQuestConditionPlaceBlockDefinition definition = m_definition as MyQuestConditionPlaceBlockDefinition;

                if (definition.AllowedBlocks.Count == 1)
                {
                    MyDefinitionId blockDefinitionid = definition.AllowedBlocks.First();
                    MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(blockDefinitionid);
                    // Falls back to the id's text when the block definition cannot be found.
                    string blockName = blockDefinitionid.ToString();

                    if (blockDefinition != null)
                        blockName = blockDefinition.DisplayNameText;

                    list.Add(string.Format(
                        MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlock_Active),
                        definition.Amount, blockName, m_amountPlaced, definition.Amount));
                }
                else if (definition.AllowedBlocks.Count > 1)
                {
                    string blockNames = string.Empty;
                    // Ids with no block definition are left out of the list, and a comma is added
                    // only between names that were found.
                    foreach (MyDefinitionId blockDefinitionId in definition.AllowedBlocks)
                    {
                        MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(blockDefinitionId);

                        if (blockDefinition != null)
                        {
                            if (blockNames.Length > 0)
                                blockNames += ", ";

                            blockNames += blockDefinition.DisplayNameText;
                        }
                    }

                    // This format receives only the amount, the joined names and the placed count,
                    // without the amount repeated at the end.
                    list.Add(string.Format(
                        MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlock_List_Active),
                        definition.Amount, blockNames, m_amountPlaced));
                }
            }

            return list;
        }

        private void OnBlockPlaced(MyEntity builder, MyDefinitionId blockDefinitionId)
        {
            // Placements by any other entity, or arriving while the condition has no owner, are
            // ignored.
            if (Owner == null || builder != Owner.Entity)
                return;

            MyQuestConditionPlaceBlockDefinition definition = m_definition as MyQuestConditionPlaceBlockDefinition;
            
            if (!definition.AllowedBlocks.Contains(blockDefinitionId))
                return;

            m_amountPlaced++;

            // Example: Amount 3 needs three matching placements; the first two mark the condition
            // dirty, and the third clamps the count to 3 and completes it.
            if (m_amountPlaced >= definition.Amount)
            {
                m_amountPlaced = definition.Amount;
                MarkAsCompleted();
            }
            else
            {
                MarkDirty();
            }
        }
    }
}
