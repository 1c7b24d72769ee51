/*
 * Holds a crafting category whose Recipes list is filled by recipe definitions as they initialize,
 * not by the category's own builder.
 */
using Medieval.ObjectBuilders.Definitions.Crafting;
using System.Collections.Generic;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Crafting
{
  [MyDefinitionType(typeof(MyObjectBuilder_CraftingCategoryDefinition), null, IsMain = true)]
  public class MyCraftingCategoryDefinition : MyVisualDefinitionBase
  {
    public readonly List<MyCraftingRecipeDefinition> Recipes = new List<MyCraftingRecipeDefinition>();
  }
}
