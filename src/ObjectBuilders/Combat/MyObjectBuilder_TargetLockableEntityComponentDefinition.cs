/*
 * Definition data for a target-lockable component: an optional targeting offset vector.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Combat
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TargetLockableEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3? TargetingOffset;
  }
}
