/*
 * Saved state for a claim block component with one ClaimingTriggered flag, which is false by
 * default.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ClaimBlockComponent : MyObjectBuilder_EntityComponent
  {
    public bool ClaimingTriggered;
  }
}
