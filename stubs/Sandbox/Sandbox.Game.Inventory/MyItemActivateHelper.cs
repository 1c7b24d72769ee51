// Stand-in for the engine's Sandbox.Game.Inventory: MyItemActivateHelper, which activates no items.
using VRage.Game.Entity;

namespace Sandbox.Game.Inventory
{
    public static class MyItemActivateHelper
    {
        public static bool CanActivateItem(MyEntity entity, MyInventoryItem item) => false;

        public static void ActivateItem(MyEntity entity, MyInventoryBase inventory, MyInventoryItem item, bool closeScreen = false) { }
    }
}
