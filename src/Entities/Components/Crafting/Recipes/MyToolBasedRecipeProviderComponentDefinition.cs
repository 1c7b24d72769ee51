/*
 * Resolves the tool-based recipe provider's builder into runtime values: an optional monitored
 * inventory id, an optional inventory constraint for filtering toolheads, and the crafting
 * component ids whose completed crafts wear down toolheads. Each value is reset before it is
 * filled, so running Init again keeps nothing stale. The component reads these values when it
 * joins a container, when it joins or leaves the scene, and when it collects recipes for a
 * constraint.
 */
using System;
using System.Collections.Generic;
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
using Sandbox.Game.Entities.Inventory.Constraints;

namespace Medieval.Entities.Components.Crafting.Recipes
{
    [MyDefinitionType(typeof(MyObjectBuilder_ToolBasedRecipeProviderComponentDefinition))]
	[MyDependency(typeof(MyCraftingRecipeDefinition))]
	[MyDependency(typeof(MyCraftingCategoryDefinition))]
	[MyDependency(typeof(MyInventoryConstraint), Recursive = true)]
	public class MyToolBasedRecipeProviderComponentDefinition : MyMultiComponentDefinition
    {
		/*===============================================================================================================
		 * Type Definition
		 *==============================================================================================================*/

		/// <inheritdoc />
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var obj = builder as MyObjectBuilder_ToolBasedRecipeProviderComponentDefinition;
			// An absent builder value gives null, and the component then monitors no inventory.
			MonitoredInventory = obj.MonitoredInventory.HasValue ? (MyDefinitionId?)(MyDefinitionId)obj.MonitoredInventory.Value : null;
			// Null lets every toolhead that has a crafting category count when the component
			// collects recipes for a constraint.
			ToolheadConstraint = null;
			if (obj.ToolheadConstraint.HasValue)
			{
				ToolheadConstraint = MyDefinitionManager.Get<MyInventoryConstraint>((MyDefinitionId)obj.ToolheadConstraint.Value);
			}
			// Ids keep their configured order, and duplicates are not removed.
			m_damagingCraftingComponents.Clear();
			if (obj.DamagingCraftingComponents != null)
			{
				foreach (var x in obj.DamagingCraftingComponents)
				{
					m_damagingCraftingComponents.Add((MyDefinitionId)x);
				}
			}
		}

		/*===============================================================================================================
		 * Type-Specific Definition
		 *==============================================================================================================*/

		/// <summary>
		/// Inventory to monitor for toolheads. Must be an item in the entity this component is added to!
		/// </summary>
		public MyDefinitionId? MonitoredInventory { get; private set; }

		/// <summary>
		/// Constraint to limit displayed toolheads through.
		/// </summary>
		public MyInventoryConstraint ToolheadConstraint { get; private set; }

		/// <summary>
		/// Backing list for DamagingCraftingComponents; Init refills it.
		/// </summary>
		private List<MyDefinitionId> m_damagingCraftingComponents = new List<MyDefinitionId>();

		/// <summary>
		/// List of crafting components whose completed crafts wear down the toolhead in the monitored inventory.
		/// </summary>
		public IReadOnlyList<MyDefinitionId> DamagingCraftingComponents => m_damagingCraftingComponents;
	}
}
