/*
 * A stat effect with one optional CostIncrease value, which is null when the XML omits it.
 */
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ExponentialStatEffectDefinition : MyObjectBuilder_EntityStatEffectDefinition
  {
    public float? CostIncrease;
  }
}
