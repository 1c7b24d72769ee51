// Stand-in for the engine's Sandbox.Game.Entities.Inventory: finding an item by its definition or tag (as the inventory finds it), the amount of an item or tag over several inventories, and the loot bag's container definition id.
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Entity;

namespace Sandbox.Game.Entities.Inventory
{
    public static class MyInventoryTagExtensions
    {
        public static MyInventoryItem FindItemFuzzy(this MyInventoryBase inventory, MyDefinitionId id)
            => inventory?.FindItemFuzzy(id);

        public static int GetItemAmountCombined(this IEnumerable<MyInventoryBase> inventories, MyDefinitionId id)
            => inventories.Sum(inventory => inventory?.GetItemAmountFuzzy(id) ?? 0);
    }

    public static class MyInventoryItemExtensions
    {
        public static readonly MyDefinitionId LootBagDefinition = new MyDefinitionId(typeof(MyObjectBuilder_ContainerDefinition), "LootBag");
    }
}
