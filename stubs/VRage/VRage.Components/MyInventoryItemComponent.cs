// Stand-in for the engine's VRage.Components: MyInventoryItemComponent, the component of an entity that stands for an inventory item.
using VRage.Game.Components;
using VRage.Game.Entity;

namespace VRage.Components
{
    public class MyInventoryItemComponent : MyEntityComponent
    {
    }
}
