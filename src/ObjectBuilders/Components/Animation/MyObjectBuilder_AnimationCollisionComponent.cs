/*
 * Empty object builder for the animation collision entity component, with no saved fields.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Animation
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AnimationCollisionComponent : MyObjectBuilder_EntityComponent
  {
  }
}
