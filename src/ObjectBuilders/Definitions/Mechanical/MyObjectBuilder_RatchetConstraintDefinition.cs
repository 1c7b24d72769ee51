/*
 * Hinge constraint definition that adds an optional free winding direction and an optional tooth
 * count.
 */
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RatchetConstraintDefinition : MyObjectBuilder_HingeConstraintDefinition
  {
    public Winding? FreeDirection;
    public int? ToothCount;
  }
}
