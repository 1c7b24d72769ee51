/*
 * Crank component definition with an optional angular impulse, an optional angular velocity limit,
 * and an action sound name.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CrankComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? AngularImpulse;
    public float? AngularVelocityLimit;
    public string ActionSound;
  }
}
