// Stand-in for the engine's VRage.Inventory: the interface of components that handle activating an inventory item.
using VRage.Game.Entity;

namespace VRage.Inventory
{
    public interface IMyItemActivateHandler
    {
        bool CanHandle(MyInventoryItem item);
        bool Activate(MyEntity target, MyInventoryBase inventory, MyInventoryItem item, bool activate);
    }
}
