/*
 * Inventory component definition with an optional radius and an optional flag that allows output.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaInventoryDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public float? Radius;
    public bool? AllowOutput;
  }
}
