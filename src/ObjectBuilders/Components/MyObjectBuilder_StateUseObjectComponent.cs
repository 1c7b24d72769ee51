/*
 * Data record for a state use object component, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StateUseObjectComponent : MyObjectBuilder_EntityComponent
  {
  }
}
