/*
 * Saved state for a grid SI component with one NeedsCompat flag, false unless set.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridSIComponent : MyObjectBuilder_EntityComponent
  {
    public bool NeedsCompat;
  }
}
