// Stand-in for the engine's VRage.ObjectBuilders: the saved floating object, an entity holding one item stack.
using VRage.ObjectBuilders.Inventory;

namespace VRage.ObjectBuilders
{
    public class MyObjectBuilder_FloatingObject : MyObjectBuilder_EntityBase
    {
        public MyObjectBuilder_InventoryItem Item;
    }
}
