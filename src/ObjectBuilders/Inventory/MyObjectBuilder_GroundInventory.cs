/*
 * Entity component builder for a ground inventory, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GroundInventory : MyObjectBuilder_EntityComponent
  {
  }
}
