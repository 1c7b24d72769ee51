/*
 * Builds the constant recipe provider's recipe list at definition load from two configured
 * sources: whole crafting categories and individually listed recipes. Both sources feed one
 * HashSet, so a recipe that is in a category and is also listed directly appears once. Categories
 * or recipes that cannot be found are skipped without logging. The collected recipes are then
 * stripped of any that are not Public or not Enabled, and the rest are exposed read-only through
 * Recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Game;
using VRage.Library.Collections;
using VRage.Serialization;
using VRage.Collections;
using VRage.Definitions.Inventory;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using Medieval.Definitions.Crafting;
using VRage.Components;

namespace Medieval.Entities.Components.Crafting.Recipes
{
	/// <inheritdoc />
	[MyDefinitionType(typeof(MyObjectBuilder_ConstantRecipeProviderComponentDefinition))]
	[MyDependency(typeof(MyCraftingRecipeDefinition)), MyDependency(typeof(MyCraftingCategoryDefinition))]
    public class MyConstantRecipeProviderComponentDefinition : MyMultiComponentDefinition
    {
		/*===============================================================================================================
		 * Instance Fields
		 *==============================================================================================================*/

		private List<MyCraftingRecipeDefinition> m_recipes = new List<MyCraftingRecipeDefinition>();

		/*===============================================================================================================
		 * Type Definition
		 *==============================================================================================================*/

		/// <inheritdoc />
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var obj = builder as MyObjectBuilder_ConstantRecipeProviderComponentDefinition;

			// Add the recipe list from the categories and the specified list.
			var recipeSet = new HashSet<MyCraftingRecipeDefinition>();
			// Null when the builder has no Category elements.
			if (obj.Categories != null)
			{
				foreach (var categoryName in obj.Categories)
				{
					MyCraftingCategoryDefinition category = MyDefinitionManager.Get<MyCraftingCategoryDefinition>(categoryName, false);
					// A category that is not found is skipped without an error.
					if (category != null)
					{
						foreach (MyCraftingRecipeDefinition recipe in category.Recipes)
						{
							recipeSet.Add(recipe);
						}
					}
				}
			}
			if (obj.Recipes != null)
			{
				foreach (var recipeName in obj.Recipes)
				{
					// The serialized id is converted to a definition id for lookup; a null result
					// is skipped.
					MyCraftingRecipeDefinition recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>((MyDefinitionId)recipeName);
					if (recipe != null)
					{
						recipeSet.Add(recipe);
					}
				}
			}
			// Clearing allows Init to be rerun. The resulting order is the HashSet's enumeration
			// order, not the configured order.
			m_recipes.Clear();
			m_recipes.AddRange(recipeSet);
			// For example, three collected recipes where one is not Public and another is disabled
			// leave a single recipe.
			m_recipes.RemoveAll(x => !x.Public);
			m_recipes.RemoveAll(x => !x.Enabled);
		}

		/*===============================================================================================================
		 * Type-Specific Definition
		 *==============================================================================================================*/

		/// <summary>
		/// List of recipes provided by this definition.
		/// </summary>
		public IReadOnlyList<MyCraftingRecipeDefinition> Recipes => m_recipes;
	}
}
