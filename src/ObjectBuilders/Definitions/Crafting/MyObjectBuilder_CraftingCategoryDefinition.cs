/*
 * Crafting category definition that adds nothing to MyObjectBuilder_VisualDefinitionBase.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingCategoryDefinition : MyObjectBuilder_VisualDefinitionBase
  {
  }
}
