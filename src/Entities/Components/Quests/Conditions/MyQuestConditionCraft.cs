/*
 * Counts items crafted by or for the quest owner that match a configured item id or tag, and
 * completes once the total reaches the definition's amount. On the server, activation subscribes
 * to two static crafting events. One, from the component base, carries a crafter identity id; the
 * other, from the crafting component, carries an optional author. Deactivation removes both
 * handlers. Both handlers use the same ownership test and the same accumulation: they add each
 * matching recipe result's amount, clamp to the target, then complete or mark dirty. The crafted
 * count is carried through the builder.
 */
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Components.Crafting;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using System.Collections.Generic;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionCraft))]
	public class MyQuestConditionCraft : MyQuestConditionBase
	{
		private int m_amountCrafted = 0;

		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
			var vars = builder as MyObjectBuilder_QuestConditionCraft;
			m_amountCrafted = vars.AmountCrafted;
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			var builder = base.Serialize();
			(builder as MyObjectBuilder_QuestConditionCraft).AmountCrafted = m_amountCrafted;
			return builder;
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			if (!Sync.IsServer)
				return;

			var definition = m_definition as MyQuestConditionCraftDefinition;

			// Without an item filter there is nothing to count, so the condition completes
			// immediately with the counter filled to the target.
			if (!definition.ItemOrTagDefinition.HasValue)
			{
				m_amountCrafted = definition.Amount;
				MarkAsCompleted();
				return;
			}
				

			MyCraftingComponentBase.OnGlobalCraftCompleted += OnCraftingCompleted;
			MyCraftingComponent.OnCraftingFinished += OnCraftingFinished;
		}

		private void OnCraftingFinished(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, CraftingAuthor? author)
		{
			// Events with no author, or authored by an entity id rather than an identity, are
			// skipped. A missing owner also ends handling, because the checks below need the
			// owner's entity.
			if (Owner == null || !author.HasValue || author.Value.Type == CraftingAuthor.AuthorType.EntityId)
				return;

			// entity does the crafting so we ignore it
			var identity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
			// Crafting on the owner's own entity passes without checking the author. Crafting
			// elsewhere counts only when the author id equals the owner's identity id.
			if (craftingComponent.Entity != Owner.Entity)
			{
				if (identity == null || identity.Id != author.Value.Id)
					return;
			}

			var amountCrafted = m_amountCrafted;
			MyQuestConditionCraftDefinition questDefinition = m_definition as MyQuestConditionCraftDefinition;
			// A recipe can yield several results, and every matching result adds its full amount.
			// For example, a count of 8 plus a result of 3 toward a target of 10 reaches 11 and is
			// clamped to 10 below.
			foreach (MyCraftingRecipeDefinition.Item result in recipe.Results)
			{
				if (DoesItemMatchFilter(result.Id, questDefinition.ItemOrTagDefinition.Value))
				{
					m_amountCrafted += result.Amount;
				}
			}
			if (amountCrafted != m_amountCrafted)
			{
				if (m_amountCrafted >= questDefinition.Amount)
				{
					m_amountCrafted = questDefinition.Amount;
					MarkAsCompleted();
				}
				else
				{
					MarkDirty();
				}
			}
		}

		private void OnCraftingCompleted(MyCraftingComponentBase craftingComponent, MyCraftingRecipeDefinition recipe, long crafterId)
		{
			if (Owner == null)
				return;
			var identity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
			// Same ownership rule as OnCraftingFinished, except the crafter arrives as a plain
			// identity id and there is no author-type filter.
			if (craftingComponent.Entity != Owner.Entity)
			{
				if (identity == null || identity.Id != crafterId)
					return;
			}

			var amountCrafted = m_amountCrafted;
			MyQuestConditionCraftDefinition questDefinition = m_definition as MyQuestConditionCraftDefinition;
			foreach (MyCraftingRecipeDefinition.Item result in recipe.Results)
			{
				if (DoesItemMatchFilter(result.Id, questDefinition.ItemOrTagDefinition.Value))
				{
					m_amountCrafted += result.Amount;
				}
			}
			if (amountCrafted != m_amountCrafted)
			{
				if (m_amountCrafted >= questDefinition.Amount)
				{
					m_amountCrafted = questDefinition.Amount;
					MarkAsCompleted();
				}
				else
				{
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Tag filters match through the tags listed on the item's definition. Any other filter
		/// needs an exact definition id match.
		/// </summary>
		private bool DoesItemMatchFilter(MyDefinitionId itemId, MyDefinitionId filterId)
		{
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

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			if (!Sync.IsServer)
				return;

			MyCraftingComponentBase.OnGlobalCraftCompleted -= OnCraftingCompleted;
			MyCraftingComponent.OnCraftingFinished -= OnCraftingFinished;
		}

		public override List<string> GetDescription()
		{
			var definition = m_definition as MyQuestConditionCraftDefinition;
			List<string> descriptions = base.GetDescription();
			if (!IsCompleted)
			{
				MyVisualDefinitionBase item = MyInventoryItemDefinition.GetItemOrTagDefinition(definition.ItemOrTagDefinition.Value);

				string itemName = definition.ItemOrTagDefinition.Value.ToString();
				if (item != null)
					itemName = item.DisplayNameText;

				// The format arguments are the target, the item name, the current count and the
				// target again.
				descriptions.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Craft_Active), definition.Amount, itemName, m_amountCrafted, definition.Amount));
			}
			else
			{
				descriptions.AddRange(definition.GetCompletedDescription());
			}
			return descriptions;
		}
	}
}
