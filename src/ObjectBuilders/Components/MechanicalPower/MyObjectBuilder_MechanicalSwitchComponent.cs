/*
 * Transmission data plus an IsSwitchedOn flag, which is false unless stored true.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSwitchComponent : MyObjectBuilder_MechanicalTransmissionComponent
  {
    public bool IsSwitchedOn;
  }
}
