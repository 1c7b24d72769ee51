/*
 * Empty object builder for the buildable block entity component, with no saved fields.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BuildableBlockComponent : MyObjectBuilder_EntityComponent
  {
  }
}
