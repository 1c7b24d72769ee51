/*
 * Object builder for the simple decay component, adding nothing to its decay base.
 */
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace Medieval
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SimpleDecayComponent : MyObjectBuilder_DecayComponentBase
  {
  }
}
