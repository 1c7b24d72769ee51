// Stand-in for the engine's Sandbox.Game.Entities.Inventory: finding an item by its definition, and the loot bag's container definition id.
using System.Linq;
using VRage.Game;
using VRage.Game.Entity;

namespace Sandbox.Game.Entities.Inventory
{
    public static class MyInventoryTagExtensions
    {
        public static MyInventoryItem FindItemFuzzy(this MyInventoryBase inventory, MyDefinitionId id)
            => inventory?.Items.FirstOrDefault(item => item.DefinitionId == id);
    }

    public static class MyInventoryItemExtensions
    {
        public static readonly MyDefinitionId LootBagDefinition = new MyDefinitionId(typeof(MyObjectBuilder_ContainerDefinition), "LootBag");
    }
}
