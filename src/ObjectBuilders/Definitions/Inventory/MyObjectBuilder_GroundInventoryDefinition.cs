/*
 * Ground inventory component definition with an optional radius and an optional flag for spawning
 * in the world.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GroundInventoryDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public float? Radius;
    public bool? AllowSpawnInWorld;
  }
}
