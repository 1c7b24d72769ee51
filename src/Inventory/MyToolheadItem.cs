/*
 * A durable item for tool heads that adds a getter returning its definition as the tool head
 * definition type.
 */
using Medieval.Definitions.Inventory;
using Medieval.ObjectBuilders.Definitions.Inventory;
using VRage.Core;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.ObjectBuilders.Inventory;
using VRageMath;

namespace Medieval.Inventory
{
    [MyInventoryItemType(typeof(MyObjectBuilder_ToolheadItem))]
    public class MyToolheadItem : Sandbox.Game.Inventory.MyDurableItem
    {
        public MyToolheadItemDefinition GetDefinition()
        {
            // The explicit cast throws if the stored definition is of another type, and a null
            // definition passes through as null.
            return (MyToolheadItemDefinition)base.GetDefinition();
        }
    }
}
