/*
 * Entity component definition for the mechanical power system, with an optional transmission
 * friction multiplier.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalPowerSystemDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? TransmissionFrictionMultiplier;
  }
}
