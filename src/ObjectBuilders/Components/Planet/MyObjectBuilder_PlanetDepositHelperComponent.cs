/*
 * Data record for a planet deposit helper component, with no fields beyond its base type.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Planet
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetDepositHelperComponent : MyObjectBuilder_EntityComponent
  {
  }
}
