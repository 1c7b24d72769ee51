// Stand-in for the engine's VRage.Components: MyInventoryItemComponent, the component of an entity that stands for an inventory item.
using VRage.Game.Components;
using VRage.Game.Entity;

namespace VRage.Components
{
    public class MyInventoryItemComponent : MyEntityComponent
    {
        public MyInventoryItemComponent()
        {
        }

        public MyInventoryItemComponent(MyInventoryItem item) => Item = item;

        public MyInventoryItem Item { get; private set; }
        public MyInventoryBase ItemContainer { get; private set; }

        public void SetItemAndContainer(MyInventoryItem item, MyInventoryBase container)
        {
            Item = item;
            ItemContainer = container;
        }
    }
}
