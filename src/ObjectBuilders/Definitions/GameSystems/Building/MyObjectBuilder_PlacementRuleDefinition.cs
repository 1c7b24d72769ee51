/*
 * Base definition for building placement rules; it declares no fields of its own.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems.Building
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlacementRuleDefinition : MyObjectBuilder_DefinitionBase
  {
  }
}
