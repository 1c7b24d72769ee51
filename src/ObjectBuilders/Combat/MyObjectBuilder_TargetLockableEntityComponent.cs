/*
 * Empty object builder for the target-lockable entity component, with no saved fields.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Combat
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TargetLockableEntityComponent : MyObjectBuilder_EntityComponent
  {
  }
}
