/*
 * Data record for a torsion spring component, with no fields beyond its base component type.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TorsionSpringComponent : MyObjectBuilder_EntityComponent
  {
  }
}
