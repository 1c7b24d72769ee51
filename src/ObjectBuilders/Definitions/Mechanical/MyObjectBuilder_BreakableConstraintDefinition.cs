/*
 * Havok constraint definition that adds an optional maximum resisted force and an optional break
 * time. The hinge and rope constraint definitions derive from it.
 */
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BreakableConstraintDefinition : MyObjectBuilder_HavokConstraintDefinition
  {
    public float? MaxResistedForce;
    public TimeDefinition? BreakTime;
  }
}
