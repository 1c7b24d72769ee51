/*
 * Mechanical sink component definition that adds an optional integer friction value.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSinkComponentDefinition : MyObjectBuilder_MechanicalComponentBaseDefinition
  {
    public int? Friction;
  }
}
