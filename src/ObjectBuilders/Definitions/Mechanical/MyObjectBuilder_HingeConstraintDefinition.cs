/*
 * Breakable constraint definition with optional friction torque, pull distance and pull time
 * limits. The ratchet and torsion spring definitions extend it.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HingeConstraintDefinition : MyObjectBuilder_BreakableConstraintDefinition
  {
    public float? MaxFrictionTorque;
    public float? MaxPullDistance;
    public TimeDefinition? MaxPullTime;
  }
}
