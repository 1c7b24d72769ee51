// Stand-in for the engine's VRage.Game.ObjectBuilders: the object builder of a usable inventory item's definition.
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.Game.ObjectBuilders
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_UsableItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        public string UseSound;
    }
}
