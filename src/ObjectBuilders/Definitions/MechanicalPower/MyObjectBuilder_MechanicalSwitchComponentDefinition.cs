/*
 * Mechanical switch component definition with no fields beyond the shared mechanical base.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSwitchComponentDefinition : MyObjectBuilder_MechanicalComponentBaseDefinition
  {
  }
}
