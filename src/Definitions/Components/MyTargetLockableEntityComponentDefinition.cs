/*
 * Holds one setting for a target-lockable entity component: a targeting offset copied from the
 * builder, or Vector3.Zero when the builder leaves it unset.
 */
using Medieval.ObjectBuilders.Combat;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_TargetLockableEntityComponentDefinition), null)]
  public class MyTargetLockableEntityComponentDefinition : MyEntityComponentDefinition
  {
    public Vector3 TargetingOffset { get; private set; }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      // The direct cast throws InvalidCastException for a builder of another type.
      var lockable = (MyObjectBuilder_TargetLockableEntityComponentDefinition)builder;

      TargetingOffset = Vector3.Zero;
      if (lockable.TargetingOffset.HasValue)
        TargetingOffset = lockable.TargetingOffset.Value;
    }
  }
}
