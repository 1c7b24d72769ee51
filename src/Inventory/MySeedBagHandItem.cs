/*
 * A hand item for seed bags that adds a getter returning its definition as the seed bag definition
 * type.
 */
using Medieval.Definitions.Tools;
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
    [MyInventoryItemType(typeof(MyObjectBuilder_SeedBagHandItem))]
    public class MySeedBagHandItem : Sandbox.Game.Inventory.MyHandItem
    {
        public MySeedBagHandItemDefinition GetDefinition()
        {
            // The explicit cast throws if the stored definition is of another type, and a null
            // definition passes through as null.
            return (MySeedBagHandItemDefinition)base.GetDefinition();
        }
    }
}
