/*
 * Saved state for an additional blocks generator component, holding one NeedsCompat flag.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AdditionalBlocksGeneratorComponent : MyObjectBuilder_EntityComponent
  {
    public bool NeedsCompat;
  }
}
