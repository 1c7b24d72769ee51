/*
 * Recipe provider whose list is fixed by its definition. NumberOfRecipes and Recipes expose the
 * definition's already filtered list directly, and no extra inventories are offered.
 * CollectRecipesForConstraint walks the same recipes and adds every prerequisite id and result id
 * to the sets passed in.
 */
using System;
using System.Collections.Generic;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using Medieval.Definitions.Crafting;

namespace Medieval.Entities.Components.Crafting.Recipes
{
	/// <inheritdoc cref="IRecipeProvider" />
	/// <summary>
	/// Provides recipes based on a statically configured list.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_ConstantRecipeProviderComponent))]
	public class MyConstantRecipeProviderComponent : MyMultiComponent, IRecipeProvider
	{
		/*===============================================================================================================
		 * Instance Fields
		 *==============================================================================================================*/

		private MyConstantRecipeProviderComponentDefinition m_definition;

		/*===============================================================================================================
		 * MyMultiComponent Overrides
		 *==============================================================================================================*/

		/// <inheritdoc />
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// Every IRecipeProvider member reads m_definition, so Init must have run with a
			// constant recipe provider definition.
			m_definition = definition as MyConstantRecipeProviderComponentDefinition;
		}

		/*===============================================================================================================
		 * IRecipeProvider Members
		 *==============================================================================================================*/

		/// <inheritdoc />
		public int NumberOfRecipes => m_definition.Recipes.Count;

		/// <inheritdoc />
		public IEnumerable<MyCraftingRecipeDefinition> Recipes => m_definition.Recipes;

		/// <inheritdoc />
		public IEnumerable<MyInventoryBase> AdditionalInventories
		{
			get
			{
				// No extra inventories are offered.
				yield break;
			}
		}

		/// <inheritdoc />
		public event Action<IRecipeProvider> OnRecipesChanged;

		/// <inheritdoc />
		/// Enumerates <see cref="MyConstantRecipeProviderComponentDefinition.Recipes"/>.
		public void CollectRecipesForConstraint(HashSet<MyDefinitionId> prereqSet, HashSet<MyDefinitionId> outputSet)
		{
			// The sets are only added to, never cleared, so a caller can gather from several
			// providers into them. Repeated ids collapse in the HashSet.
			foreach (var recipe in m_definition.Recipes)
			{
				foreach (var p in recipe.Prerequisites)
				{
					// Either set may be null to collect only prerequisites or only results.
					prereqSet?.Add(p.Id);
				}
				foreach (var o in recipe.Results)
				{
					outputSet?.Add(o.Id);
				}
			}
		}
	}
}
