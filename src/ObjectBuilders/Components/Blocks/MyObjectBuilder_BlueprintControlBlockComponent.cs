/*
 * Saved state of the blueprint control block component: the id of its blueprint group.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Blocks
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BlueprintControlBlockComponent : MyObjectBuilder_EntityComponent
  {
    public long BlueprintGroupId;
  }
}
