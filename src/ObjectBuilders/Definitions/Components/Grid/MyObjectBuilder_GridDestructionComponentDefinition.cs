/*
 * Grid destruction component definition whose values are all nullable. It covers damage
 * propagation distance and exponent, linear and angular impulse multipliers, an FP count soft
 * limit, and whether generated blocks count toward that limit.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridDestructionComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? DamagePropagationDistance;
    public float? DamagePropagationExponent;
    public float? LinearImpulseMulti;
    public float? AngularImpulseMulti;
    public int? FPCountSoftLimit;
    public bool? IncludeGenBlocksInFPLimit;
  }
}
