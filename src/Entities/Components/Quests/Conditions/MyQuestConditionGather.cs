/*
 * Tracks how many of a given item or item tag sit in the owner's inventories, and completes once
 * the total reaches the definition's amount. On the server, activation counts the current contents
 * and subscribes to each counted inventory's contents-changed event and to the container's
 * component add and remove events. Deactivation undoes all of these subscriptions. Every contents
 * change recounts the total across the tracked inventories, and the definition's area inventory
 * mode decides whether the area inventory, the other inventories or both are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Inventory;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Engine;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.ModAPI;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Profiler;
using VRage.Serialization;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Quests.Conditions
{
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionGather))]
    public class MyQuestConditionGather : MyQuestConditionBase
    {
        /// <summary>
        /// Capped at the definition's amount once the condition completes, so progress text never
        /// shows more than the goal.
        /// </summary>
        private int m_amountGathered = 0;

        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);
            MyObjectBuilder_QuestConditionGather objectBuilder = builder as MyObjectBuilder_QuestConditionGather;
            m_amountGathered = objectBuilder.AmountGathered;
        }

        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            MyObjectBuilder_QuestConditionBase builder = base.Serialize();
            (builder as MyObjectBuilder_QuestConditionGather).AmountGathered = m_amountGathered;
            return builder;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            if (!Sync.IsServer)
                return;

            MyQuestConditionGatherDefinition definition = m_definition as MyQuestConditionGatherDefinition;

            // With no item or tag to look for there is nothing to count, so the condition
            // completes at once with the full amount.
            if (!definition.ItemOrTagDefinition.HasValue)
            {
                m_amountGathered = definition.Amount;
                MarkAsCompleted();
                return;
            }

            // Counted afresh from what the inventories hold, as each contents change recounts; a
            // restored count would count the same items twice.
            m_amountGathered = 0;

            // Excluded skips the area inventory, and Exclusive, checked below, skips every other
            // inventory, so only the remaining mode counts both.
            if (definition.AreaInventory != MyQuestConditionGatherDefinition.AreaInventoryMode.Excluded)
            {
                MyAreaInventory areaInv = Owner.Container.Get<MyAreaInventory>();

                if (areaInv != null)
                {
                    m_amountGathered += areaInv.GetItemAmountFuzzy(definition.ItemOrTagDefinition.Value);

                    areaInv.ContentsChanged += OnInventoryContentsChanged;
                    // Each subscribed inventory is recorded so OnDeactivate can unsubscribe it and
                    // the change handler knows what to recount.
                    m_trackedInventories.Add(areaInv);
                }
            }

            if (definition.AreaInventory != MyQuestConditionGatherDefinition.AreaInventoryMode.Exclusive)
            {
                foreach (MyInventory inventory in Owner.Container.GetComponents<MyInventory>())
                {
                    m_amountGathered += inventory.GetItemAmountFuzzy(definition.ItemOrTagDefinition.Value);

                    inventory.ContentsChanged += OnInventoryContentsChanged;
                    m_trackedInventories.Add(inventory);
                }
            }

            // These keep the tracked list in step with inventories added to or removed from the
            // owner after activation.
            Owner.Container.ComponentAdded += Container_ComponentAdded;
            Owner.Container.ComponentRemoved += Container_ComponentRemoved;

            // Example: Amount 10 with inventories holding 4 and 7 gives 11, so the count is
            // clamped to 10 and the condition completes. It also completes when no inventory was
            // found in a mode other than Exclusive.
            if ((m_trackedInventories.Count == 0 &&
                 definition.AreaInventory != MyQuestConditionGatherDefinition.AreaInventoryMode.Exclusive) ||
                m_amountGathered >= definition.Amount)
            {
                m_amountGathered = definition.Amount;
                MarkAsCompleted();
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (!Sync.IsServer)
                return;

            // Unsubscribing here stops counts arriving after deactivation and lets a later
            // activation subscribe afresh without doubling handlers.
            Owner.Container.ComponentAdded -= Container_ComponentAdded;
            Owner.Container.ComponentRemoved -= Container_ComponentRemoved;

            foreach (MyInventoryBase item in m_trackedInventories)
                item.ContentsChanged -= OnInventoryContentsChanged;

            m_trackedInventories.Clear();
        }

        public override List<string> GetDescription()
        {
            MyQuestConditionGatherDefinition definition = m_definition as MyQuestConditionGatherDefinition;

            List<string> output = base.GetDescription();

            if (!IsCompleted)
            {
                MyVisualDefinitionBase itemDefinition =
                    MyInventoryItemDefinition.GetItemOrTagDefinition(definition.ItemOrTagDefinition.Value);

                // Falls back to the id's text when no item or tag definition is found for it.
                string itemName = definition.ItemOrTagDefinition.Value.ToString();
                if (itemDefinition != null)
                    itemName = itemDefinition.DisplayNameText;

                // The format receives the required amount, the name, then the current and required
                // amounts, e.g. 10, name, 4, 10.
                output.Add(string.Format(
                    MyTexts.GetString(MyMedievalTexts.QuestCondition_Gather_Active),
                    definition.Amount, itemName, m_amountGathered, definition.Amount));
            }
            else
            {
                output.AddRange(definition.GetCompletedDescription());
            }

            return output;
        }

        private List<MyInventoryBase> m_trackedInventories = new List<MyInventoryBase>();

        private void Container_ComponentAdded(MyEntityComponent obj)
        {
            MyInventory inventory = obj as MyInventory;

            if (inventory == null)
                return;

            // The Contains check keeps an inventory that is already tracked from being subscribed
            // twice.
            if (!m_trackedInventories.Contains(inventory))
            {
                inventory.ContentsChanged += OnInventoryContentsChanged;
                m_trackedInventories.Add(inventory);
            }
        }

        private void Container_ComponentRemoved(MyEntityComponent obj)
        {
            MyInventory inventory = obj as MyInventory;

            if (inventory == null)
                return;

            if (m_trackedInventories.Contains(inventory))
            {
                inventory.ContentsChanged -= OnInventoryContentsChanged;
                m_trackedInventories.Remove(inventory);
            }
        }

        private void OnInventoryContentsChanged(MyInventoryBase obj)
        {
            ProfilerShort.Begin("QuestConditionGather");

            MyQuestConditionGatherDefinition definition = m_definition as MyQuestConditionGatherDefinition;

            int oldAmount = m_amountGathered;
            // Recounts from zero rather than applying a difference, so the total reflects the
            // current contents of every tracked inventory, not only the one that changed.
            m_amountGathered = 0;

            foreach (MyInventoryBase inventory in m_trackedInventories)
            {
                // Inventories added through Container_ComponentAdded are tracked whatever the
                // mode, so the mode is applied again here at count time.
                bool isArea = inventory is MyAreaInventory;

                if (isArea && definition.AreaInventory == MyQuestConditionGatherDefinition.AreaInventoryMode.Excluded)
                    continue;

                if (!isArea && definition.AreaInventory == MyQuestConditionGatherDefinition.AreaInventoryMode.Exclusive)
                    continue;

                m_amountGathered += inventory.GetItemAmountFuzzy(definition.ItemOrTagDefinition.Value);
            }

            // Nothing is marked when the total is unchanged. Example: with Amount 5, a total going
            // from 3 to 4 marks the condition dirty, and one going from 4 to 6 clamps to 5 and
            // completes.
            if (oldAmount != m_amountGathered)
            {
                if (m_amountGathered >= definition.Amount)
                {
                    m_amountGathered = definition.Amount;
                    MarkAsCompleted();
                }
                else
                    MarkDirty();
            }

            ProfilerShort.End();
        }

        private bool DoesItemMatchFilter(MyDefinitionId itemId, MyDefinitionId filterId)
        {
            if (filterId.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
            {
                MyInventoryItemDefinition itemDefinition = MyDefinitionManager.Get<MyInventoryItemDefinition>(itemId);
                
                if (itemDefinition.Tags != null && itemDefinition.Tags.Contains(filterId.SubtypeId))
                    return true;
            }

            return (itemId == filterId);
        }
    }
}
