/*
 * Rope drum definition subtype that adds no fields to MyObjectBuilder_RopeDrumComponentDefinition.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LockableRopeDrumComponentDefinition : MyObjectBuilder_RopeDrumComponentDefinition
  {
  }
}
