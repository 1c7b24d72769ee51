/*
 * Works out which single item a block needs for construction, and checks for or takes items out of
 * a set of inventories. GetRequiredConstructionItem maps a block definition id to one item and
 * amount. CheckItemExist and RemoveRequiredItem need one inventory that holds the whole amount on
 * its own. RemoveRequiredItems adds up amounts across all inventories and checks every entry
 * before it removes anything. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using Sandbox.Game.Entities.Inventory;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using Medieval.Definitions.Block;

namespace Medieval.GameSystems.Building
{
	public static class MyBlockRequirements
	{
		/// <summary>
		/// Pairs a definition id with a count; an amount of zero counts as already satisfied by the
		/// methods below, and a negative amount makes them throw.
		/// </summary>
		public struct ItemAndAmount
		{
			public readonly MyDefinitionId ItemDefinitionId;
			public readonly int ItemAmount;

			public ItemAndAmount(MyDefinitionId itemDefinitionId, int itemAmount)
			{
				ItemDefinitionId = itemDefinitionId;
				ItemAmount = itemAmount;
			}

			public override string ToString()
			{
				return $"{ItemDefinitionId}: {ItemAmount}x";
			}
		}

		/// <summary>
		/// Cases are tried in order: non-first variant, sub-block, own block item, first buildable
		/// component. Example: a block that is the third entry of a variant group whose first block
		/// has a block item gives (that item's id, 1) with hasBuildableComponents false.
		/// </summary>
		public static void GetRequiredConstructionItem(MyDefinitionId blockDefinitionId, out ItemAndAmount item, out bool hasBuildableComponents)
		{
			foreach (MyBlockVariantsDefinition froup in MyDefinitionManager.GetOfType<MyBlockVariantsDefinition>())
			{
				for (int i = 0; i < froup.Blocks.Count; i++)
				{
					// The i != 0 test skips the group's first block, so the first variant falls
					// through to its own checks below; if the first block has no block item the
					// search goes on.
					if (froup.Blocks[i].Id == blockDefinitionId && i != 0)
					{
						MyBlockItemDefinition blockItemDefinition = MyDefinitionManager.Get<MyBlockItemDefinition>(froup.Blocks[0].Id);
						if (blockItemDefinition != null)
						{
							item = new ItemAndAmount(blockItemDefinition.Id, 1);
							hasBuildableComponents = false;
							return;
						}
					}
				}
			}

			MyContainerDefinition containerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(blockDefinitionId);
			if (containerDefinition != null && containerDefinition.Tags.Contains(MyBuildableBlockDefinition.SubBlockTag))
			{
				// The default value has amount 0, which CheckItemExist and RemoveRequiredItem
				// accept without looking at any inventory.
				item = default(ItemAndAmount);
				hasBuildableComponents = false;
				return;
			}

			MyBlockItemDefinition ownBlockItemDefinition = MyDefinitionManager.Get<MyBlockItemDefinition>(blockDefinitionId);
			if (ownBlockItemDefinition != null)
			{
				item = new ItemAndAmount(ownBlockItemDefinition.Id, 1);
				hasBuildableComponents = false;
				return;
			}

			var block = MyDefinitionManager.Get<MyBlockDefinition>(blockDefinitionId) as MyBuildableBlockDefinition;
			if (block?.Components != null)
			{
				// Only the first component is taken, always with amount 1; hasBuildableComponents
				// is true only on this path.
				item = new ItemAndAmount(block.Components[0].Id, 1);
				hasBuildableComponents = true;
				return;
			}

			item = default(ItemAndAmount);
			hasBuildableComponents = false;
		}

		public static bool CheckItemExist(IEnumerable<MyInventoryBase> inventories, ItemAndAmount item)
		{
			if (inventories == null)
			{
				return false;
			}

			// Zero is handled before the sign check, so no inventory is read for it.
			if (item.ItemAmount == 0)
			{
				return true;
			}

			if (item.ItemAmount < 0)
			{
				throw new ArgumentOutOfRangeException("item", "Item amount cannot be negative!");
			}

			// Each inventory is judged alone: needing 3 with two inventories of 2 each returns
			// false.
			foreach (MyInventoryBase inventory in inventories)
			{
				if (inventory.GetItemAmountFuzzy(item.ItemDefinitionId) >= item.ItemAmount)
				{
					return true;
				}
			}
			return false;
		}

		public static bool RemoveRequiredItem(IEnumerable<MyInventoryBase> inventories, ItemAndAmount item)
		{
			if (item.ItemAmount == 0)
			{
				return true;
			}
			if (item.ItemAmount < 0)
			{
				throw new ArgumentOutOfRangeException("item", "Item amount cannot be negative!");
			}

			foreach (MyInventoryBase inventory in inventories)
			{
				// Removal stops at the first inventory that reports success, so the amount must
				// fit within a single inventory.
				if (inventory.RemoveItemsFuzzy(item.ItemDefinitionId, item.ItemAmount))
				{
					return true;
				}
			}
			return false;
		}

		public static bool RemoveRequiredItems(IEnumerable<MyInventoryBase> inventories, Dictionary<MyDefinitionId, int> items)
		{
			// Both passes walk this one pooled snapshot, and it goes back to the pool on both
			// return paths.
			PoolManager.Get(out List<MyInventoryBase> tempInventories);
			tempInventories.AddRange(inventories);

			// First pass: a total below any required amount returns false before any inventory has
			// changed.
			foreach (KeyValuePair<MyDefinitionId, int> requiredItem in items)
			{
				int foundItemCount = 0;
				foreach (MyInventoryBase inventory in tempInventories)
				{
					foundItemCount += inventory.GetItemAmountFuzzy(requiredItem.Key);
				}

				if (foundItemCount < requiredItem.Value)
				{
					PoolManager.Return(ref tempInventories);
					return false;
				}
			}

			foreach (KeyValuePair<MyDefinitionId, int> requiredItem in items)
			{
				int amountToRemove = requiredItem.Value;
				// Second pass takes min(available, remaining) from each inventory in order;
				// needing 5 from inventories holding 2 and 4 removes 2, then 3.
				foreach (MyInventoryBase inventory in tempInventories)
				{
					if (amountToRemove > 0)
					{
						int itemAmount = Math.Min(inventory.GetItemAmountFuzzy(requiredItem.Key), amountToRemove);
						if (inventory.RemoveItemsFuzzy(requiredItem.Key, itemAmount))
						{
							amountToRemove -= itemAmount;
						}
					}
				}

				if (amountToRemove > 0)
				{
					// A shortfall here is only logged; the method still returns true.
					MyLog.Default.Error("Missing required item in inventory. Item was checked before and was present!");
				}
			}

			PoolManager.Return(ref tempInventories);
			return true;
		}
	}
}
