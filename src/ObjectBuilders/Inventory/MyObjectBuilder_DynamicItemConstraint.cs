/*
 * Inventory constraint builder with an optional UniqueId definition that is null when absent.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DynamicItemConstraint : VRage.ObjectBuilders.Inventory.MyObjectBuilder_InventoryConstraint
  {
    public SerializableDefinitionId? UniqueId;
  }
}
