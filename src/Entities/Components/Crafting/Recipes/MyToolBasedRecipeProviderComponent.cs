using System;
using System.Collections.Generic;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using Sandbox.Game.Multiplayer;
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Inventory;
using Medieval.Inventory;

namespace Medieval.Entities.Components.Crafting.Recipes
{
	/// <inheritdoc cref="IRecipeProvider" />
	/// <summary>
	/// Provides recipes based on the toolheads defined in inventory monitored by an associated <see cref="MyCraftingComponent" />
	/// </summary>
	/// <remarks>
	/// Adding this component as a dependency to a <see cref="MyCraftingComponent" /> will introduce a soft/darkish dependency, in that the crafting component can be added first, and then this component once the crafting station has been constructed.
	/// </remarks>
	[MyComponent(typeof(MyObjectBuilder_ToolBasedRecipeProviderComponent))]
	[MyDependency(typeof(MyInventoryBase))]
	public class MyToolBasedRecipeProviderComponent : MyMultiComponent, IRecipeProvider
	{
		/*===============================================================================================================
		 * Instance Fields
		 *==============================================================================================================*/

		private MyToolBasedRecipeProviderComponentDefinition m_definition;
		/// <summary>
		/// Stays null when no inventory is configured or the configured one is not in the
		/// container, and every use checks for that.
		/// </summary>
		private MyInventoryBase m_monitoredInventory;
		/// <summary>
		/// Rebuilt in full on every inventory change, so it only ever reflects the toolheads
		/// present right now.
		/// </summary>
		private List<MyCraftingRecipeDefinition> m_recipes = new List<MyCraftingRecipeDefinition>();

		/*===============================================================================================================
		 * MyMultiComponent Overrides
		 *==============================================================================================================*/
				
		/// <inheritdoc />
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// A definition of another type leaves this null, and the container hooks below would
			// then throw on first use.
			m_definition = definition as MyToolBasedRecipeProviderComponentDefinition;
		}

		/// <inheritdoc />
		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			if (m_definition.MonitoredInventory.HasValue)
			{
				// The inventory is looked up by subtype only, so it must already be in the same
				// container when this component is added.
				m_monitoredInventory = Container.Get<MyInventoryBase>(m_definition.MonitoredInventory.Value.SubtypeId);
				if (m_monitoredInventory == null)
				{
					MyLog.Default.Error($"ToolBasedRecipeProviderComponent {m_definition.Id} cannot find monitored inventory {m_definition.MonitoredInventory.Value}!");
				}
			}
			if (m_monitoredInventory != null)
			{
				// Inspect before subscribing so the recipe list already matches the inventory when
				// the station is placed with toolheads inside.
				InspectInventory();
				m_monitoredInventory.ContentsChanged += HandleInventoryChanged;
			}
		}

		/// <inheritdoc />
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			// Crafting components are resolved when added to the scene, so a crafting component
			// added to the container after that is never hooked.
			foreach (MyDefinitionId craftingComponentId in m_definition.DamagingCraftingComponents)
			{
				MyCraftingComponent component = Container.Get<MyCraftingComponent>(craftingComponentId.SubtypeId);
				if (component != null)
				{
					component.OnCraftingCompleted += HandleCraftCompleted;
				}
			}
		}

		/// <inheritdoc />
		private void HandleCraftCompleted(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, CraftingAuthor? author, bool completed)
		{
			// Cancelled crafts and empty inventories cost no durability.
			if (completed && m_monitoredInventory != null && m_monitoredInventory.ItemCount != 0)
			{
				foreach (MyInventoryItem item in m_monitoredInventory.Items)
				{
					if (!(item is MyToolheadItem toolhead))
						continue;
					MyToolheadItemDefinition toolheadDefinition = toolhead.GetDefinition();
					// The first toolhead whose category holds the recipe takes the wear, so with
					// two matching heads only the earlier one in the inventory is worn.
					if (toolheadDefinition?.CraftingCategory != null && toolheadDefinition.CraftingCategory.Recipes.Contains(recipe))
					{
						--toolhead.Durability;
						if (toolhead.Durability <= 0)
						{
							// Only the server removes the worn-out head; a client clamps
							// durability to zero and waits for the server's removal to reach it.
							if (Sync.IsServer)
								m_monitoredInventory.Remove(toolhead);
							else
								toolhead.Durability = 0;
						}
						// One completed craft wears down at most one toolhead.
						break;
					}
				}
			}
		}

		/// <inheritdoc />
		public override void OnRemovedFromScene()
		{
			// Detach from the same components that were hooked on entering the scene, so a
			// re-added entity does not take double wear per craft.
			foreach (MyDefinitionId craftingComponentId in m_definition.DamagingCraftingComponents)
			{
				MyCraftingComponent component = Container.Get<MyCraftingComponent>(craftingComponentId.SubtypeId);
				if (component != null)
				{
					component.OnCraftingCompleted -= HandleCraftCompleted;
				}
			}
			base.OnRemovedFromScene();
		}

		/// <inheritdoc />
		public override void OnBeforeRemovedFromContainer()
		{
			if (m_monitoredInventory != null)
			{
				// Unsubscribe before dropping the reference so the inventory does not keep calling
				// back into a detached component.
				m_monitoredInventory.ContentsChanged -= HandleInventoryChanged;
				m_monitoredInventory = null;
			}
			base.OnBeforeRemovedFromContainer();
		}

		/// <summary>
		/// Iterates <see cref="MyInventoryBase.Items"/> of the <see cref="MyInventoryBase"/> referenced by <see cref="m_monitoredInventory"/> and adds their <see cref="MyCraftingCategoryDefinition"/> recipes to the available <see cref="Recipes"/>.
		/// Filters all processed recipes for public and <see cref="MyDefinitionBase.Enabled"/>.
		/// </summary>
		private void InspectInventory()
		{
			m_recipes.Clear();
			foreach (MyInventoryItem item in m_monitoredInventory.Items)
			{
				if (!(item is MyToolheadItem toolhead))
					continue;
				MyToolheadItemDefinition definition = toolhead.GetDefinition();
				if (definition != null)
				{
					if (definition.CraftingCategory != null)
					{
						m_recipes.AddRange(definition.CraftingCategory.Recipes);
					}
				}
			}

			// Non-public and disabled recipes are filtered after collection, so a recipe listed by
			// two toolheads may still show up twice.
			m_recipes.RemoveAll(x => !x.Public);
			m_recipes.RemoveAll(x => !x.Enabled);
			// Raised on every inventory change, even when the recipe set is unchanged.
			OnRecipesChanged?.Invoke(this);
		}

		/// <summary>
		/// Handle <see cref="MyInventoryBase.ContentsChanged" /> for the monitored inventory.
		/// </summary>
		private void HandleInventoryChanged(MyInventoryBase obj)
		{
			InspectInventory();
		}

		/*===============================================================================================================
		 * IRecipeProvider Members
		 *==============================================================================================================*/

		/// <inheritdoc />
		public int NumberOfRecipes => m_recipes.Count;

		/// <inheritdoc />
		public IEnumerable<MyCraftingRecipeDefinition> Recipes => m_recipes;

		/// <inheritdoc />
		public IEnumerable<MyInventoryBase> AdditionalInventories
		{
			get
			{
				// Yields a null entry when no inventory is monitored, so callers may receive one
				// null element.
				yield return m_monitoredInventory;
			}
		}

		/// <inheritdoc />
		public event Action<IRecipeProvider> OnRecipesChanged;

		/// <inheritdoc />
		public void CollectRecipesForConstraint(HashSet<MyDefinitionId> prereqSet, HashSet<MyDefinitionId> outputSet)
		{
			// Covers every toolhead definition allowed by the constraint, not just those in the
			// inventory, so the sets describe what the station could ever craft.
			foreach (var toolhead in MyDefinitionManager.GetOfType<MyToolheadItemDefinition>())
			{
				if ((m_definition.ToolheadConstraint == null || m_definition.ToolheadConstraint.Check(toolhead.Id)) && toolhead.CraftingCategory != null)
				{
					// Allowed toolheads without a crafting category are skipped, as they add no
					// recipes.
					foreach (var recipe in toolhead.CraftingCategory.Recipes)
					{
						foreach (var p in recipe.Prerequisites)
						{
							// Either set may be null to collect only prerequisites or only
							// results.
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
	}
}
