/*
 * Hinge constraint data that adds a Locked flag to the stored angle.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RatchetConstraint : MyObjectBuilder_HingeConstraint
  {
    public bool Locked;
  }
}
