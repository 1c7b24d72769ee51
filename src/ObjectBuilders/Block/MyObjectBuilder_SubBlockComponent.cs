/*
 * Empty object builder for the sub-block entity component, with no saved fields.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SubBlockComponent : MyObjectBuilder_EntityComponent
  {
  }
}
