/*
 * Hand item builder that saves an optional treasure location, null until one is set.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRageMath;

namespace Medieval.ObjectBuilders.Items
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TreasureMapItem : MyObjectBuilder_HandItem
  {
    public Vector3D? TreasureLocation;
  }
}
