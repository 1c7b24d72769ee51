using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using Sandbox.Game.Entities.Inventory;
using VRage.Collections;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Medieval.Inventory
{
    public static class MyInventoryCraftingExtensions
    {
        /// <summary>
        /// Checks if the recipe can be crafted in this container
        /// </summary>
        /// <param name="recipe">Recipe that should be crafted</param>
        /// <param name="amount">How many times should it be crafted</param>
        public static bool CanCraft(this Sandbox.Game.MyInventory inventory, MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            // If recipe doesn't have prerequisites, it can craft
            if (recipe.Prerequisites == null || recipe.Prerequisites.Count == 0)
                return true;

            // Count all items that can be used to craft
            // Since some prerequisites may be tags, this is easier then checking always
            var items = new Dictionary<MyDefinitionId, int>();
            // Totals stacks by id, so two stacks of 5 count as 10.
            foreach (MyInventoryItem item in inventory.Items)
            {
                if (!items.ContainsKey(item.DefinitionId))
                    items.Add(item.DefinitionId, 0);
                items[item.DefinitionId] += item.Amount;
            }

            // Have to do specific as we don't know how much each tag uses
            // So first remove all specific
            foreach (MyCraftingRecipeDefinition.Item pequisite in recipe.Prerequisites)
            {
                // Important: Do not process tags yet
                if (pequisite.Id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                // A missing item fails even when the required amount is 0.
                if (!items.TryGetValue(pequisite.Id, out int holdingAmount))
                    return false;

                // Amounts are multiplied unchecked, so very large values can overflow int.
                int requiredAmount = pequisite.Amount * amount;
                if (holdingAmount < requiredAmount)
                    return false;

                // Remove from holding
                items[pequisite.Id] -= requiredAmount;
            }

            // Try to remove the tags
            foreach (MyCraftingRecipeDefinition.Item pequisite in recipe.Prerequisites)
            {
                // Only tags
                if (pequisite.Id.TypeId != typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                int requiredAmount = pequisite.Amount * amount;

                var tag = MyDefinitionManager.Get<MyItemTagDefinition>(pequisite.Id);
                if (tag == null || tag.Items == null || tag.Items.Count == 0)
                    return false;

                // Takes greedily, in tag order, from whatever specific items are left over; for
                // example, needing 5 with 3 of A and 4 of B takes 3 of A and then 2 of B.
                foreach (MyInventoryItemDefinition item in tag.Items)
                {
                    if (!items.TryGetValue(item.Id, out int had))
                        continue;

                    int canRemove = Math.Min(had, requiredAmount);
                    items[item.Id] -= canRemove;

                    requiredAmount -= canRemove;
                }

                // Not removed enough
                if (requiredAmount > 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Try to craft with recipe on this container. Will remove items if possible
        /// </summary>
        /// <param name="recipe">Recipe that should be crafted</param>
        /// <param name="amount">How many times should it be crafted</param>
        public static bool TryRemovePrerequisites(this Sandbox.Game.MyInventory inventory, MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            // The check runs first so a failure removes nothing.
            if (!CanCraft(inventory, recipe, amount))
                return false;

            // Specific items are removed before tags, matching the order CanCraft counted them in.
            RemovePrerequisites(inventory, recipe, amount);
            return true;
        }

        /// <summary>
        /// Will remove all the prerequisites in the recipe, just like they were crafted.
        /// Will assume that the items have already been checked for.
        /// </summary>
        static void RemovePrerequisites(this Sandbox.Game.MyInventory inventory, MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            // First try to remove precise items
            foreach (MyCraftingRecipeDefinition.Item requiredItem in recipe.Prerequisites)
            {
                if (requiredItem.Id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                int requestedAmount = requiredItem.Amount * amount;
                if (!inventory.RemoveItems(requiredItem.Id, requestedAmount))
                    MyLog.Default.Error("Fail to remove prerequisite even when it should be possible. Check CanCraft() method.");
            }

            // Then try to remove the tags
            foreach (MyCraftingRecipeDefinition.Item requiredItem in recipe.Prerequisites)
            {
                if (requiredItem.Id.TypeId != typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                int requestedAmount = requiredItem.Amount * amount;
                // Fuzzy removal resolves the tag to matching items, and the tag may pick a
                // different mix than CanCraft assumed.
                if (!inventory.RemoveItemsFuzzy(requiredItem.Id, requestedAmount))
                    MyLog.Default.Error("Fail to remove prerequisite even when it should be possible. Check CanCraft() method.");
            }
        }

        /// <summary>
        /// Try to craft with recipe on this container. Will add new items if possible
        /// </summary>
        /// <param name="recipe">Recipe that should be added</param>
        /// <param name="amount">How many times should it be added</param>
        public static bool TryAddResults(this Sandbox.Game.MyInventory inventory, MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            if (!CanAddResult(inventory, recipe, amount))
                return false;

            bool didAdd = true;
            // Every result is attempted even after one fails, so a failure can leave a partial
            // add.
            foreach (MyCraftingRecipeDefinition.Item givenItem in recipe.Results)
            {
                didAdd &= inventory.AddItemsFuzzy(givenItem.Id, amount * givenItem.Amount);
            }

            if (!didAdd)
                MyLog.Default.Error("Fail to add result even when it should be possible. Check CanAddResult() method.");

            return didAdd;
        }

        /// <summary>
        /// Checks if the recipe can be added to this container
        /// </summary>
        /// <param name="recipe">Recipe that should be added</param>
        /// <param name="amount">How many times should it be added</param>
        public static bool CanAddResult(this Sandbox.Game.MyInventory inventory, MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            // The results share the free slots: each takes the new stacks it starts from what the ones before it left
            int freeSlots = inventory.MaxItemCount - inventory.ItemCount;
            foreach (MyCraftingRecipeDefinition.Item givenItem in recipe.Results)
            {
                // Items first
                if (givenItem.Id.TypeId != typeof(MyObjectBuilder_ItemTagDefinition))
                {
                    // Find how many we can get
                    int freeAmount = inventory.ComputeAmountThatFits(givenItem.Id);

                    // Seek for how much can be fit
                    int requiredAmount = givenItem.Amount * amount;
                    if (freeAmount < requiredAmount)
                        return false;

                    freeSlots -= NewStacks(inventory, givenItem.Id, requiredAmount);
                    if (freeSlots < 0)
                        return false;
                }
            }

            // Only now we do the tags
            // Little different, we don't know the exact id
            // So we use the first item it can become
            foreach (MyCraftingRecipeDefinition.Item givenItem in recipe.Results)
            {
                if (givenItem.Id.TypeId != typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                var tag = MyDefinitionManager.Get<MyItemTagDefinition>(givenItem.Id);
                if (tag == null || tag.Items == null || tag.Items.Count == 0)
                    return false;

                int requiredAmount = givenItem.Amount * amount;
                // A tag is judged only by its first item, as the tag result is assumed to become
                // that item.
                int freeAmount = inventory.ComputeAmountThatFits(tag.Items[0].Id);
                if (requiredAmount > freeAmount)
                    return false;

                freeSlots -= NewStacks(inventory, tag.Items[0].Id, requiredAmount);
                if (freeSlots < 0)
                    return false;
            }

            // Passed if it is empty
            return true;
        }

        /// <summary>
        /// Stacks that adding the amount starts, once it has filled the item's stacks that have room
        /// </summary>
        static int NewStacks(Sandbox.Game.MyInventory inventory, MyDefinitionId id, int amount)
        {
            int stackSize = Math.Max(1, MyInventoryItem.GetDefinition(id)?.MaxStackAmount ?? 1);
            foreach (MyInventoryItem item in inventory.Items)
            {
                if (item.DefinitionId == id)
                    amount -= Math.Max(0, stackSize - item.Amount);
            }

            return amount <= 0 ? 0 : (amount + stackSize - 1) / stackSize;
        }
    }
}
