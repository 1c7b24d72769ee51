// Stand-in for the engine's VRage.Game.Entity: the inventory look-ups of an entity (its first inventory, one by id, one by index).
using System.Linq;
using Sandbox.Game;
using VRage.Utils;

namespace VRage.Game.Entity
{
    public static class MyEntityInventoryExtensions
    {
        public static MyInventory GetInventory(this MyEntity entity) => entity?.Components?.GetComponents<MyInventory>().FirstOrDefault();

        public static MyInventoryBase GetInventory(this MyEntity entity, MyStringHash id)
            => entity?.Components?.GetComponents<MyInventoryBase>().FirstOrDefault(x => x.InventoryId == id);

        public static MyInventory GetInventory(this MyEntity entity, int index)
            => entity?.Components?.GetComponents<MyInventory>().ElementAtOrDefault(index);

        public static bool HasInventory(this MyEntity entity) => entity.GetInventory() != null;
    }
}
