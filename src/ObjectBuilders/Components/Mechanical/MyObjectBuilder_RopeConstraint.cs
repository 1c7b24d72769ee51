/*
 * Constraint data record holding a single MaxRopeLength float, which is zero unless set.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeConstraint : MyObjectBuilder_Constraint
  {
    public float MaxRopeLength;
  }
}
