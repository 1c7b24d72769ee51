/*
 * Counts how many matching items the quest owner consumes and completes once the count reaches the
 * definition's amount. On the server, activation hooks the consume event of the owner entity's
 * stat component, and deactivation looks the component up again to unhook it. The count is written
 * to and read from the builder, so progress carries across save and load. Each consumption that
 * matches the item id or tag adds one, which marks the condition dirty below the target or
 * completes it at the target.
 */
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Inventory;
using System.Collections.Generic;
using VRage.Definitions.Inventory;
using VRage.Game;
using Medieval.Definitions.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionConsume))]
	public class MyQuestConditionConsume : MyQuestConditionBase
	{
		private int m_amountConsumed = 0;

		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
			var vars = builder as MyObjectBuilder_QuestConditionConsume;
			m_amountConsumed = vars.AmountConsumed;
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			var builder = base.Serialize();
			(builder as MyObjectBuilder_QuestConditionConsume).AmountConsumed = m_amountConsumed;
			return builder;
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			if (!Sync.IsServer)
				return;

			var definition = m_definition as MyQuestConditionConsumeDefinition;
			var statComponent = Owner.Entity.Components.Get<MyEntityStatComponent>();

			// With no stat component to listen to, or no item filter configured, nothing can be
			// counted. The condition completes at once, with the counter set to the target amount.
			if (statComponent == null || !definition.ItemOrTagDefinition.HasValue)
			{
				m_amountConsumed = definition.Amount;
				MarkAsCompleted();
				return;
			}
				

			statComponent.OnItemConsumed += OnItemConsumed;
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			if (!Sync.IsServer)
				return;

			var statComponent = Owner.Entity.Components.Get<MyEntityStatComponent>();
			if (statComponent != null)
				statComponent.OnItemConsumed -= OnItemConsumed;
		}
		public override List<string> GetDescription()
		{
			var definition = m_definition as MyQuestConditionConsumeDefinition;
			List<string> descriptions = base.GetDescription();
			if (!IsCompleted)
			{
				MyVisualDefinitionBase item = MyInventoryItemDefinition.GetItemOrTagDefinition(definition.ItemOrTagDefinition.Value);

				string itemName = definition.ItemOrTagDefinition.Value.ToString();
				if (item != null)
					itemName = item.DisplayNameText;

				// The format arguments are the target, the item name, the current count and the
				// target again, for example 5, name, 2, 5 after two of five consumptions.
				descriptions.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Consume_Active), definition.Amount, itemName, m_amountConsumed, definition.Amount));
			}
			else
			{
				descriptions.AddRange(definition.GetCompletedDescription());
			}
			return descriptions;
		}

		private void OnItemConsumed(MyEntityStatComponent statComponent, MyDefinitionId consumedItem)
		{
			// The count is snapshotted so the branch below runs only when this event changed it.
			// Consumptions that do not match fall through with no effect.
			var amountConsumed = m_amountConsumed;
			var questDefinition = m_definition as MyQuestConditionConsumeDefinition;
			if (DoesItemMatchFilter(consumedItem, questDefinition.ItemOrTagDefinition.Value))
				m_amountConsumed++;
			if (m_amountConsumed != amountConsumed)
			{
				// The count is clamped to the target, so a count of 5 against a target of 5 is
				// stored as 5 and completes the condition.
				if (m_amountConsumed >= questDefinition.Amount)
				{
					m_amountConsumed = questDefinition.Amount;
					MarkAsCompleted();
				}
				else
				{
					MarkDirty();
				}
			}
		}

		private bool DoesItemMatchFilter(MyDefinitionId itemId, MyDefinitionId filterId)
		{
			// A tag filter matches when the item's definition lists the filter's subtype among its
			// tags. Otherwise, and for plain item filters, only an exact definition id match
			// counts.
			if (filterId.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
			{
				var itemDef = MyDefinitionManager.Get<MyInventoryItemDefinition>(itemId);
				if (itemDef.Tags != null && itemDef.Tags.Contains(filterId.SubtypeId))
				{
					return true;
				}
			}
			return itemId == filterId;
		}
	}
}
