/*
 * Hinge constraint definition that adds optional maximum angle and maximum force values.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TorsionSpringConstraintDefinition : MyObjectBuilder_HingeConstraintDefinition
  {
    public float? MaxAngle;
    public float? MaxForce;
  }
}
