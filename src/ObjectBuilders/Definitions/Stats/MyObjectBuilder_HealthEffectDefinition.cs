/*
 * Health effect settings: an optional health-to-food ratio and an optional regeneration cooldown,
 * both null when omitted.
 */
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HealthEffectDefinition : MyObjectBuilder_EntityStatEffectDefinition
  {
    public float? HealthToFoodRatio;
    public TimeDefinition? RegenCooldown;
  }
}
