/*
 * An inventory item for projectiles that adds a getter returning its definition as the projectile
 * definition type.
 */
using Medieval.Definitions.Inventory;
using Medieval.ObjectBuilders.Definitions.Inventory;
using VRage.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.ObjectBuilders.Inventory;
using VRageMath;

namespace Medieval.Inventory
{
    [MyInventoryItemType(typeof(MyObjectBuilder_ProjectileItem))]
    public class MyProjectileItem : MyInventoryItem
    {
        public MyProjectileItemDefinition GetDefinition()
        {
            // The explicit cast throws if the stored definition is of another type, and a null
            // definition passes through as null.
            return (MyProjectileItemDefinition)base.GetDefinition();
        }
    }
}
