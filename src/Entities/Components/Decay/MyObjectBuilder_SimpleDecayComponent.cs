using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Decay
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SimpleDecayComponent : MyObjectBuilder_DecayComponentBase
  {
  }
}
