// Stand-in for the engine's VRage.Definitions.Inventory: MyBlockItemDefinition, the item definition that stands for a block carried in an inventory.
namespace VRage.Definitions.Inventory
{
    public class MyBlockItemDefinition : MyInventoryItemDefinition
    {
    }
}
