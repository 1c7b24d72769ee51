/*
 * Constraint data record that adds an Angle; the ratchet and torsion spring constraint records
 * derive from it.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HingeConstraint : MyObjectBuilder_Constraint
  {
    public float Angle;
  }
}
