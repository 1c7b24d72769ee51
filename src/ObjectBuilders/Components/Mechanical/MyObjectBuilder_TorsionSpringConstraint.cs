/*
 * Hinge constraint data for a torsion spring, with no extra fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TorsionSpringConstraint : MyObjectBuilder_HingeConstraint
  {
  }
}
