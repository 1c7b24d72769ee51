/*
 * Hand item object builder for a seed bag, adding no fields.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SeedBagHandItem : MyObjectBuilder_HandItem
  {
  }
}
