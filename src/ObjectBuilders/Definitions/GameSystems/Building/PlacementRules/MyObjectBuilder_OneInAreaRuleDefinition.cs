/*
 * Placement rule definition subtype with no settings beyond the inherited definition base fields.
 */
using Medieval.ObjectBuilders.Definitions.GameSystems.Building;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems.Building.PlacementRules
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_OneInAreaRuleDefinition : MyObjectBuilder_PlacementRuleDefinition
  {
  }
}
