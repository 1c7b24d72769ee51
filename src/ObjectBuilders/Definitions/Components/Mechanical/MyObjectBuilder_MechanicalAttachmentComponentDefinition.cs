/*
 * Component definition holding Forward and Up direction vectors. Each is the zero vector when not
 * given in the data.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalAttachmentComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3 Forward;
    public Vector3 Up;
  }
}
