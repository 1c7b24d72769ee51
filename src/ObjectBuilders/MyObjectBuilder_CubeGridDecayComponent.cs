/*
 * Decay component builder for cube grids that adds nothing to the decay base.
 */
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CubeGridDecayComponent : MyObjectBuilder_DecayComponentBase
  {
  }
}
