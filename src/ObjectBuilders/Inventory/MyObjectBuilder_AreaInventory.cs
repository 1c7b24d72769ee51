/*
 * Entity component builder for an area inventory, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaInventory : MyObjectBuilder_EntityComponent
  {
  }
}
