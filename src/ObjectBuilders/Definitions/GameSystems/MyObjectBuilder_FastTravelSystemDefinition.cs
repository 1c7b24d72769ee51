/*
 * Session settings for fast travel: an optional food cost multiplier and the name of the food
 * stat.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FastTravelSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public float? FoodCostMultiplier;
    public string FoodStat;
  }
}
