/*
 * Durable item object builder for tool heads, with no fields of its own.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ToolheadItem : MyObjectBuilder_DurableItem
  {
  }
}
