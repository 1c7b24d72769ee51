/*
 * Data record for a harvest component, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HarvestComponent : MyObjectBuilder_EntityComponent
  {
  }
}
