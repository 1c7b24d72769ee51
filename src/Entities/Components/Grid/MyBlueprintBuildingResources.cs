/*
 * Tracks how much of a blueprint is still to be built and which items are still owed for it.
 * Initialize or Deserialize set the block totals and a map from item definition id to outstanding
 * count. NotifyBlockConstructed and NotifyBlockBuilt then adjust that map per block and advance
 * the built counter. TryTakeGroupResources pays for the ropes of the blueprint's constraint groups
 * from a builder's inventories. The state round-trips through a BlueprintBuildingStatus object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Inventory;
using VRage.ObjectBuilders.Scene;
using VRage.Serialization;

namespace Medieval.Entities.Components.Grid
{
	public class MyBlueprintBuildingResources
	{
		private int m_totalBlocks;

		private int m_totalBuiltBlocks;

		/// <summary>
		/// Outstanding amount per item definition; Remove drops an entry instead of leaving it at
		/// zero or below.
		/// </summary>
		private readonly Dictionary<MyDefinitionId, int> m_missingResourcesDictionary = new Dictionary<MyDefinitionId, int>();

		/// <summary>
		/// Number of rope constraints found in the blueprint's groups, charged as Rope hand items
		/// by TryTakeGroupResources.
		/// </summary>
		private int m_requiredRopeCountForGroups;

		public float Progress
		{
			get
			{
				// An empty blueprint reports full progress instead of dividing by zero; otherwise,
				// for example, 3 built of 12 gives 0.25.
				if (m_totalBlocks <= 0)
				{
					return 1f;
				}
				return (float)m_totalBuiltBlocks / m_totalBlocks;
			}
		}

		public IReadOnlyDictionary<MyDefinitionId, int> MissingResources => m_missingResourcesDictionary;

		public int TotalBlocks => m_totalBlocks;

		public int TotalBuiltBlocks => m_totalBuiltBlocks;

		public MyBlueprintBuildingResources()
		{
		}

		public MyBlueprintBuildingResources(ICollection<MyObjectBuilder_EntityBase> entities, ICollection<MyObjectBuilder_Group> groups)
		{
			Initialize(entities, groups);
		}

		public void NotifyBlockConstructed(MyDefinitionId blockDefinitionId)
		{
			// Subtracts the block's required construction item from the missing map, but only for
			// blocks whose requirement reports items.
			MyBlockRequirements.GetRequiredConstructionItem(blockDefinitionId, out var requiredItem, out var hasItems);
			if (hasItems)
			{
				Remove(m_missingResourcesDictionary, requiredItem.ItemDefinitionId, requiredItem.ItemAmount);
			}
		}

		public void NotifyBlockBuilt(MyDefinitionId blockDefinitionId)
		{
			MyBlockRequirements.GetRequiredConstructionItem(blockDefinitionId, out var requiredItem, out var hasItems);
			// For blocks with items, the construction item taken by NotifyBlockConstructed is
			// added back and the block's components are subtracted instead. The block counts as
			// built only if every component was still listed as missing.
			if (hasItems)
			{
				Add(m_missingResourcesDictionary, requiredItem.ItemDefinitionId, requiredItem.ItemAmount);
				MyBuildableBlockDefinition myBuildableBlockDefinition = MyDefinitionManager.Get<MyBuildableBlockDefinition>(blockDefinitionId);
				if (myBuildableBlockDefinition?.Components == null)
				{
					return;
				}
				bool allRemoved = true;
				MyBuildableBlockDefinition.BlockComponent[] components = myBuildableBlockDefinition.Components;
				foreach (MyBuildableBlockDefinition.BlockComponent blockComponent in components)
				{
					if (!Remove(m_missingResourcesDictionary, blockComponent.Id, blockComponent.Count))
					{
						allRemoved = false;
					}
				}
				if (allRemoved)
				{
					m_totalBuiltBlocks++;
				}
			}
			else if (requiredItem.ItemAmount == 0 || Remove(m_missingResourcesDictionary, requiredItem.ItemDefinitionId, requiredItem.ItemAmount))
			{
				// A block without items counts as built when it needs nothing, or when its
				// required item was still listed and could be subtracted.
				m_totalBuiltBlocks++;
			}
			// Reaching exactly the total clears all remaining missing entries.
			if (m_totalBuiltBlocks == m_totalBlocks)
			{
				NotifyEverythingBuilt();
			}
		}

		public bool TryTakeGroupResources(MyEntity builder)
		{
			// When the session does not require resources, no ropes are taken and the blueprint is
			// treated as fully supplied.
			if (!(MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings).BuildingRequiresResources)
			{
				NotifyEverythingBuilt();
				return true;
			}
			IEnumerable<MyInventoryBase> components = builder.Components.GetComponents<MyInventoryBase>();
			MyDefinitionId key = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Rope");
			// A pooled dictionary holds the single rope requirement. It goes back to the pool
			// before the result is used, so it must not be kept.
			PoolManager.Get<Dictionary<MyDefinitionId, int>>(out var requiredItems);
			requiredItems[key] = m_requiredRopeCountForGroups;
			bool removed = MyBlockRequirements.RemoveRequiredItems(components, requiredItems);
			PoolManager.Return(ref requiredItems);
			if (removed)
			{
				NotifyEverythingBuilt();
				return true;
			}
			return false;
		}

		public void NotifyEverythingBuilt()
		{
			m_missingResourcesDictionary.Clear();
		}

		public void Serialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
		{
			// Only the missing map and the rope count are written; block totals are rebuilt on
			// load from the saved layer lists.
			ob.MissingResources = new SerializableDictionary<SerializableDefinitionId, int>();
			foreach (KeyValuePair<MyDefinitionId, int> current in m_missingResourcesDictionary)
			{
				ob.MissingResources.Dictionary.Add(current.Key, current.Value);
			}
			ob.RequiredRopeCountForGroups = (uint)m_requiredRopeCountForGroups;
		}

		public void Deserialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
		{
			m_missingResourcesDictionary.Clear();
			foreach (KeyValuePair<SerializableDefinitionId, int> current in ob.MissingResources.Dictionary)
			{
				m_missingResourcesDictionary.Add(current.Key, current.Value);
			}
			// Totals come from the saved block lists, and a missing list counts as zero: 4 staged,
			// 2 under construction and 6 finished give 12 total and 6 built.
			int stagedCount = ob.CurrentLayerStaged?.Count ?? 0;
			int constructionCount = ob.CurrentLayerConstruction?.Count ?? 0;
			int finishedCount = ob.Finished?.Count ?? 0;
			m_totalBuiltBlocks = finishedCount;
			m_totalBlocks = stagedCount + constructionCount + finishedCount;
			m_requiredRopeCountForGroups = (int)ob.RequiredRopeCountForGroups;
		}

		/// <summary>
		/// Restores only the built count, floored at 0, and the missing map; the total and the rope
		/// count keep their current values.
		/// </summary>
		public void Deserialize(int totalBuiltBlocks, Dictionary<SerializableDefinitionId, int> missingResources)
		{
			m_totalBuiltBlocks = Math.Max(totalBuiltBlocks, 0);
			m_missingResourcesDictionary.Clear();
			foreach (KeyValuePair<SerializableDefinitionId, int> missingResource in missingResources)
			{
				m_missingResourcesDictionary.Add(missingResource.Key, missingResource.Value);
			}
		}

		private static void Add(Dictionary<MyDefinitionId, int> dict, MyDefinitionId key, int addValue)
		{
			// Zero amounts leave the map untouched, so no zero entry is created.
			if (addValue != 0)
			{
				int valueOrDefault = dict.GetValueOrDefault(key);
				dict[key] = valueOrDefault + addValue;
			}
		}

		private static bool Remove(Dictionary<MyDefinitionId, int> dict, MyDefinitionId key, int remValue)
		{
			// Returns false and changes nothing for a zero amount or an unlisted item. Otherwise
			// it subtracts and reports true even if the entry held less; for example, 5 minus 7
			// removes the entry.
			if (remValue == 0)
			{
				return false;
			}
			if (!dict.TryGetValue(key, out var value))
			{
				return false;
			}
			if (value - remValue <= 0)
			{
				dict.Remove(key);
			}
			else
			{
				dict[key] = value - remValue;
			}
			return true;
		}

		private void Initialize(ICollection<MyObjectBuilder_EntityBase> entities, ICollection<MyObjectBuilder_Group> groups)
		{
			if (entities != null)
			{
				foreach (MyObjectBuilder_EntityBase entity in entities)
				{
					if (entity.ComponentContainer?.GetComponent<MyObjectBuilder_GridDataComponent>()?.Blocks == null)
					{
						continue;
					}
					foreach (MyObjectBuilder_Block block in entity.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>().Blocks)
					{
						MyContainerDefinition myContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(block.DefinitionId);
						// Blocks whose container definition carries the sub-block tag are neither
						// counted nor charged.
						if (myContainerDefinition != null && myContainerDefinition.Tags.Contains(MyBuildableBlockDefinition.SubBlockTag))
						{
							continue;
						}
						m_totalBlocks++;
						MyBuildableBlockDefinition myBuildableBlockDefinition = MyDefinitionManager.Get<MyBuildableBlockDefinition>(block.DefinitionId);
						MyBlockRequirements.GetRequiredConstructionItem(block.DefinitionId, out var requiredItem, out var hasItems);
						// Blocks with items owe their component list; other blocks owe their
						// single required item when its amount is positive.
						if (hasItems)
						{
							MyBuildableBlockDefinition.BlockComponent[] components = myBuildableBlockDefinition.Components;
							foreach (MyBuildableBlockDefinition.BlockComponent blockComponent in components)
							{
								Add(m_missingResourcesDictionary, blockComponent.Id, blockComponent.Count);
							}
						}
						else if (requiredItem.ItemAmount > 0)
						{
							Add(m_missingResourcesDictionary, requiredItem.ItemDefinitionId, requiredItem.ItemAmount);
						}
					}
				}
			}
			// Without groups the rope requirement stays zero. With groups, every rope constraint
			// across the physics-constraint groups is counted and added to the missing map as Rope
			// hand items.
			m_requiredRopeCountForGroups = 0;
			if (groups != null)
			{
				int ropeCount = 0;
				foreach (MyObjectBuilder_Group group in groups)
				{
					MyObjectBuilder_PhysicsConstraintGroup constraintGroup = group as MyObjectBuilder_PhysicsConstraintGroup;
					if (constraintGroup?.Constraints == null)
					{
						continue;
					}
					foreach (VRage.ObjectBuilders.Components.Physics.MyObjectBuilder_Constraint constraint in constraintGroup.Constraints)
					{
						if (constraint is Medieval.ObjectBuilders.Components.Mechanical.MyObjectBuilder_RopeConstraint)
						{
							ropeCount++;
						}
					}
				}
				MyDefinitionId key = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Rope");
				Add(m_missingResourcesDictionary, key, ropeCount);
				m_requiredRopeCountForGroups = ropeCount;
			}
		}
	}
}
