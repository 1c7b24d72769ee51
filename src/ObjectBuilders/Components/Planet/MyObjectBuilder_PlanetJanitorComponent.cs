/*
 * Data record for a planet janitor component, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components.Planet
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetJanitorComponent : MyObjectBuilder_EntityComponent
  {
  }
}
