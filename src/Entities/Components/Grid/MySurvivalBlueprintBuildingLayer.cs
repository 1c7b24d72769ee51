using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.ObjectBuilder;
using VRage.Scene;
using VRage.Library.Collections;
using VRage.Logging;
using VRageMath;

namespace Medieval.Entities.Components.Grid
{
	/// <summary>
	/// Static layer of a blueprint building: staged, in-construction and finished blocks.
	/// </summary>
	public class MySurvivalBlueprintBuildingLayer
	{
		/// <summary>
		/// Blueprint group this layer belongs to
		/// </summary>
		private readonly MySurvivalBlueprintBuildingGroup m_blueprintGroup;

		/// <summary>
		/// Scene we are part of
		/// </summary>
		private MyScene Scene => m_blueprintGroup.Scene;

		/// <summary>
		/// List of blocks staged for building.
		/// </summary>
		private readonly HashSet<MyAbsoluteBlockId> m_stagedBlocks = new HashSet<MyAbsoluteBlockId>(MyAbsoluteBlockId.DefaultComparer);

		/// <summary>
		/// List of blocks under construction.
		/// </summary>
		private readonly HashSet<MyAbsoluteBlockId> m_constructionBlocks = new HashSet<MyAbsoluteBlockId>(MyAbsoluteBlockId.DefaultComparer);

		/// <summary>
		/// List of built blocks.
		/// </summary>
		private readonly HashSet<MyAbsoluteBlockId> m_finishedBlocks = new HashSet<MyAbsoluteBlockId>(MyAbsoluteBlockId.DefaultComparer);

		/// <summary>
		/// Up vector determining the center movement direction of the blueprint.
		/// </summary>
		private readonly Vector3D m_upVector;

		/// <summary>
		/// If true, this layer is done with its operation and can serve as a new starting point for next layer.
		/// </summary>
		public bool IsDone => m_stagedBlocks.Count == 0 && m_constructionBlocks.Count == 0 && (m_blocksToStage == null || m_blocksToStage.Count == 0);

		/// <summary>
		/// List of currently staged blocks.
		/// </summary>
		public HashSetReader<MyAbsoluteBlockId> StagedBlocks => m_stagedBlocks;

		/// <summary>
		/// List of currently constructed blocks.
		/// </summary>
		public HashSetReader<MyAbsoluteBlockId> ConstructionBlocks => m_constructionBlocks;

		/// <summary>
		/// List of currently finished blocks.
		/// </summary>
		public HashSetReader<MyAbsoluteBlockId> FinishedBlocks => m_finishedBlocks;

		/// <summary>
		/// Enumerates all belonging blocks.
		/// </summary>
		public IEnumerable<MyAbsoluteBlockId> AllBlocks => StagedBlocks.Concat(ConstructionBlocks).Concat(FinishedBlocks);

		/// <summary>
		/// Creates new blueprint building layer.
		/// </summary>
		/// <param name="blueprintGroup">Blueprint group this layer belongs to</param>
		/// <param name="upVector">Up vector to determine "height" of blocks in the grid</param>
		public MySurvivalBlueprintBuildingLayer(MySurvivalBlueprintBuildingGroup blueprintGroup, Vector3 upVector)
		{
			m_blueprintGroup = blueprintGroup ?? throw new ArgumentNullException(nameof(blueprintGroup));
			m_upVector = upVector;
		}

		/// <summary>
		/// Spawns blocks that are "felt" from the previous layer and puts them into staged list.
		/// </summary>
		/// <param name="blocks">Blocks to spawn staging to</param>
		public void Spawn(ICollection<MyAbsoluteBlockId> blocks)
		{
			foreach (var block in blocks)
			{
				// these should not change - staged blocks are always staged
				if (m_constructionBlocks.Contains(block) || m_finishedBlocks.Contains(block))
					continue;
				m_stagedBlocks.Add(block);
				var gridBlock = block.GetGrid(Scene);
				(gridBlock?.Render as MyRenderComponentGrid)?.SetBlockVisibility(block.BlockId, true);
				gridBlock?.Get<MyGridPhysicsShapeComponent>()?.SetBlockEnabled(block.BlockId, true);
			}
		}

		/// <summary>
		/// Gets required resources to build blocks (based on current staging mode)
		/// </summary>
		/// <returns>Required resources for BuildStagedBlocks to succeed</returns>
		public bool TryGetRequiredResources(Dictionary<MyDefinitionId, int> requiredItems, out bool isLargeMode)
		{
			// The cache is built lazily on the first query. After that it is refreshed only by
			// BuildStagedBlocks, so changes from Spawn or NotifyBlockBuilt do not show until then.
			if (!m_isRequiredItemsCached)
				UpdateRequirementsCache();
			isLargeMode = m_isInLargeStagingMode;
			requiredItems.Clear();
			foreach (var pair in m_cachedRequiredItems)
				requiredItems[pair.Key] = pair.Value;
			// Returns false when there is nothing to pay, which includes a layer with no staged
			// blocks.
			return requiredItems.Count > 0;
		}

		/// <summary>
		/// Assembles final blocks and grids out of blueprint blocks and starts construction if applicable.
		/// </summary>
		/// <returns>Error when errored out otherwise success</returns>
		public MySurvivalBlueprintBuildingGroup.BlockBuildingResult BuildStagedBlocks(MyEntity builder)
		{
			if (!MySession.Static.IsServer)
				return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.OnlyServerSideCall;
			if (m_stagedBlocks.Count == 0)
				return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.NothingToBuild;
			// The cache is rebuilt here so the cost taken from the builder matches the staged set
			// and the mode used by the loop below.
			UpdateRequirementsCache();
			// Items are removed before anything spawns, so when the removal fails nothing is built
			// and the layer is left unchanged.
			if (((MyObjectBuilder_MedievalSessionSettings)MySession.Static.Settings).BuildingRequiresResources && !MyBlockRequirements.RemoveRequiredItems(builder.Components.GetComponents<MyInventoryBase>(), m_cachedRequiredItems))
				return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.MissingResources;
			PoolManager.Get(out List<MyGridPlacer.MergeScene> mergeDataComponents);
			PoolManager.Get(out List<MyAbsoluteBlockId> alreadyBuilt);
			PoolManager.Get(out List<MyAbsoluteBlockId> inConstruction);
			// Spawn mode
			foreach (var block in m_stagedBlocks)
			{
				bool hasStages = HasConstructionStages(block);
				// In large mode only staged blocks with construction stages are spawned; basic
				// blocks stay staged and are paid for and built in a later call, once no staged
				// block has stages left.
				if (m_isInLargeStagingMode && !hasStages)
					continue;
				var absoluteBlockId = SpawnFinalBlock(block, hasStages);
				if (!absoluteBlockId.IsValid())
					continue;
				mergeDataComponents.Add(new MyGridPlacer.MergeScene(absoluteBlockId.GetGridDataComponent(Scene)));
				if (hasStages)
					inConstruction.Add(block);
				else
					alreadyBuilt.Add(block);
			}
			// Merge newly generated grids
			PoolManager.Get(out List<MyGridDataComponent> mergeResult);
			// Final grids are merged before remapping, so the source grid id is mapped to the
			// merged grid rather than the single-block grid made for it.
			MyGridPlacer.DetermineGridMerges(mergeDataComponents, true, mergeResult);
			UpdateRemapping(mergeResult);
			PoolManager.Return(ref mergeResult);
			// Change blocks to necessary state
			foreach (var block in inConstruction)
			{
				// The block moves from staged to construction only when its final grid was
				// spawned; blocks that failed to spawn stay staged.
				m_stagedBlocks.Remove(block);
				m_constructionBlocks.Add(block);
				block.GetGridBlock(Scene, out var gridDataComponent, out var blockData);
				(gridDataComponent?.Entity.Render as MyRenderComponentGrid)?.SetBlockVisibility(block.BlockId, false);
				gridDataComponent?.Entity.Get<MyGridPhysicsShapeComponent>()?.SetBlockEnabled(block.BlockId, false);
				if (blockData != null)
					m_blueprintGroup.Resources.NotifyBlockConstructed(blockData.DefinitionId);
			}
			MySurvivalBlueprintBuildingGroupSync.BroadcastShowBlocks(m_blueprintGroup, inConstruction, false);
			// Update progress as the blocks are change visibility state
			MySurvivalBlueprintBuildingGroupSync.BroadcastBuildingProgress(m_blueprintGroup);
			// Notify immediately built ones
			foreach (var block in alreadyBuilt)
				NotifyBlockBuilt(null, block);
			// Release
			PoolManager.Return(ref mergeDataComponents);
			PoolManager.Return(ref alreadyBuilt);
			PoolManager.Return(ref inConstruction);
			// Update requirements now that we spawned everything
			UpdateRequirementsCache();
			return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.Ok;
		}

		/// <summary>
		/// Request updating of cached requirements.
		/// </summary>
		private void UpdateRequirementsCache()
		{
			if (m_stagedBlocks.Count == 0)
			{
				m_cachedRequiredItems.Clear();
				m_isInLargeStagingMode = false;
				m_isRequiredItemsCached = true;
				return;
			}
			// If there are any staged blocks with construction stages, do large mode (even for the ones that don't have it)
			bool largeMode = false;
			foreach (var block in m_stagedBlocks)
				if (HasConstructionStages(block))
				{
					largeMode = true;
					break;
				}
			PoolManager.Get(out Dictionary<MyDefinitionId, int> accumulatedItems);
			foreach (var block in m_stagedBlocks)
			{
				// Outside large mode, every staged block is counted.
				if (!largeMode || HasConstructionStages(block))
				{
					// Each block adds one requirement item, and amounts for the same item add up.
					// For example, two blocks needing 5 and 3 of one item give 8.
					MyBlockRequirements.GetRequiredConstructionItem(block.GetBlock(Scene).DefinitionId, out var requirement, out _);
					if (!accumulatedItems.ContainsKey(requirement.ItemDefinitionId))
						accumulatedItems[requirement.ItemDefinitionId] = 0;
					accumulatedItems[requirement.ItemDefinitionId] += requirement.ItemAmount;
				}
			}
			m_cachedRequiredItems.Clear();
			m_isInLargeStagingMode = largeMode;
			foreach (var kv in accumulatedItems)
				m_cachedRequiredItems[kv.Key] = kv.Value;
			m_isRequiredItemsCached = true;
			PoolManager.Return(ref accumulatedItems);
		}

		/// <summary>
		/// Computes the highest altitude containing final block
		/// </summary>
		public double ComputeMaxAltitude()
		{
			// Starts at 0, so the result is never negative, even when every block lies below the
			// origin along the up vector.
			double altitude = 0;
			foreach (var block in FinishedBlocks.Concat(ConstructionBlocks).Concat(StagedBlocks))
			{
				var gridData = block.GetGridDataComponent(m_blueprintGroup.Scene);
				if (gridData?.Entity != null)
				{
					var blockData = block.GetBlock(m_blueprintGroup.Scene);
					var boundingBox = gridData.GetBlockWorldBounds(blockData);
					// The altitude is the projection of the block's bounding box center onto the
					// up vector.
					var center = boundingBox.Center.Dot(m_upVector);
					altitude = Math.Max(altitude, center);
				}
			}
			return altitude;
		}

		/// <summary>
		/// Computes block height
		/// </summary>
		public double ComputeBlockAltitude(MyGridDataComponent gridData, MyBlock block)
		{
			OrientedBoundingBoxD boundingBox = gridData.GetBlockWorldBounds(block);
			return boundingBox.Center.Dot(m_upVector);
		}

		/// <summary>
		/// Notifies this layer that a certain blueprint block has been built and is no longer responsible for managing its state.
		/// </summary>
		/// <param name="blockSources">Grid that raised the event, may be null</param>
		/// <param name="blueprintBlock">Blueprint architect block.</param>
		internal bool NotifyBlockBuilt(MyGridBlockSourcesComponent blockSources, MyAbsoluteBlockId blueprintBlock)
		{
			if (!MySession.Static.IsServer)
				return false;
			// Only blocks this layer still manages count; a repeated or unknown notification
			// returns false and is not counted twice.
			if (!m_stagedBlocks.Contains(blueprintBlock) && !m_constructionBlocks.Contains(blueprintBlock))
				return false;
			var data = blueprintBlock.GetBlock(Scene);
			if (data != null)
				m_blueprintGroup.Resources.NotifyBlockBuilt(data.DefinitionId);
			MySurvivalBlueprintBuildingGroupSync.BroadcastBuildingProgress(m_blueprintGroup);
			m_stagedBlocks.Remove(blueprintBlock);
			m_constructionBlocks.Remove(blueprintBlock);
			m_finishedBlocks.Add(blueprintBlock);
			// When empty, move to next layer automatically
			if (IsDone)
				m_blueprintGroup.NextLayer(false);
			return true;
		}

		/// <summary>
		/// Queries blueprint grid entity to determine whether a definition in a certain block has required stages to be constructed or is a basic one.
		/// </summary>
		private bool HasConstructionStages(MyAbsoluteBlockId blueprintBlock)
		{
			var grid = blueprintBlock.GetGridDataComponent(Scene);
			if (grid == null)
			{
				MyLog.Default.Error("Grid data component cannot be found. Cant create grid for block.");
				// A missing grid or block is treated as having no stages, so it is charged and
				// spawned as a basic block.
				return false;
			}
			var block = grid.GetBlock(blueprintBlock.BlockId);
			if (block == null)
			{
				MyLog.Default.Error("Grid block cannot be found. Cant create grid for block.");
				return false;
			}
			return MyDefinitionManager.Get<MyBuildableBlockDefinition>(block.DefinitionId)?.BuildProgressModels.Count > 0;
		}

		/// <summary>
		/// Spawns a "final block" - a separate grid that represents normal physical block.
		/// Blueprint block on top of blueprint itself is simply "overlayed" in render and a separate grid is its own
		/// entity with all the properties.
		/// </summary>
		/// <param name="blueprintBlock">Blueprint grid block to spawn a final blueprint from.</param>
		/// <param name="construction">Whether the block is a construction block (has stages) or not.</param>
		/// <returns>Spawned result</returns>
		private MyAbsoluteBlockId SpawnFinalBlock(MyAbsoluteBlockId blueprintBlock, bool construction)
		{
			blueprintBlock.GetGridBlock(Scene, out var blueprintGrid, out var blueprintBlockData);
			if (blueprintGrid == null)
			{
				MyLog.Default.Error("Grid data component cannot be found. Cant create grid for block.");
				// An invalid id makes BuildStagedBlocks skip the block, which then stays staged.
				return new MyAbsoluteBlockId(null, null);
			}
			if (blueprintBlockData == null)
			{
				MyLog.Default.Error("Grid block cannot be found. Cant create grid for block.");
				return new MyAbsoluteBlockId(null, null);
			}
			// Check build progress requirements for the construction phase
			if (construction)
			{
				var buildableDef = MyDefinitionManager.Get<MyBuildableBlockDefinition>(blueprintBlockData.DefinitionId);
				if (!(buildableDef?.BuildProgressModels.Count > 0))
				{
					MyLog.Default.Error("Grid block has no build progression models. Cant create the block.");
					return new MyAbsoluteBlockId(null, null);
				}
			}
			// Create the final block - a lonely grid with the block in it
			if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(blueprintGrid.GridFamilyId, out var gridFamilyDef))
			{
				MyLog.Default.Error("Grid Family does not exist. Cant create grid for block {0}", blueprintBlockData.DefinitionId);
				return new MyAbsoluteBlockId(null, null);
			}
			var grid = Scene.CreateEntity(gridFamilyDef.FinalGridDefinitionId);
			// The final grid takes the blueprint grid's world matrix so the block's grid position
			// lands in the same world spot.
			grid.PositionComp.SetWorldMatrix(blueprintGrid.Entity.PositionComp.WorldMatrix);
			var block = MyBlock.Create<MyBlock>(blueprintBlockData.DefinitionId, Scene);
			block.Position = blueprintBlockData.Position;
			block.Orientation = blueprintBlockData.Orientation;
			// For the final grid, add tag that will tell us where did it come from (for remapping)
			var blockSources = grid.Get<MyGridBlockSourcesComponent>() ?? grid.Components.Add(new MyGridBlockSourcesComponent());
			// The source tag is set before the block is added, so UpdateRemapping can trace the
			// final grid back to its blueprint grid.
			blockSources.SetBlockSource(block.Id, blueprintBlock);
			var gridData = grid.Get<MyGridDataComponent>();
			var gridHierarchy = grid.Get<MyGridHierarchyComponent>();
			if (gridData == null)
			{
				MyLog.Default.Error("Grid data component does not exist in newly created grid. Cant create grid for block {0}", blueprintBlockData.DefinitionId);
				return new MyAbsoluteBlockId(null, null);
			}
			if (gridHierarchy == null)
			{
				MyLog.Default.Error("Grid hierarchy component does not exist in newly created grid. Cant create grid for block {0}", blueprintBlockData.DefinitionId);
				return new MyAbsoluteBlockId(null, null);
			}
			Scene.ActivateEntity(grid);
			// Make sure additional generator for this grid doesn't run untill it should (important for construction)
			// (this removes additional blocks if there are any)
			var additional = grid.Get<MyAdditionalBlocksGeneratorComponent>();
			// Generation is suspended around AddBlock so the additional blocks generator does not
			// add blocks to the new grid while construction is pending.
			additional?.SuspendGeneration();
			gridData.AddBlock(block, true);
			additional?.ResumeGeneration();
			// Record active mapping to know how to change IDs
			m_blueprintGroup.RemapperGroups.SetMapping(MyBlock.SceneType, blueprintBlock.BlockId.Value, block.Id.Value);
			// we need to remap also the references on other entities to this entity
			m_blueprintGroup.RemapperGroups.SetMapping(SceneObjectTypeId.Entity, blueprintBlock.GridId.Value, grid.Id.Value);
			var fatBlock = gridHierarchy.GetBlockEntity(block.Id);
			if (fatBlock != null)
			{
				var hierarchyIdsComponent = blueprintGrid.Entity.Get<MyGridHierarchyIdsComponent>();

				// Remap fat block from blueprint grid
				EntityId originalEntityId = default;
				if (hierarchyIdsComponent != null && hierarchyIdsComponent.TryGetEntityId(blueprintBlock.BlockId, ref originalEntityId))
				{
					m_blueprintGroup.RemapperGroups.SetMapping(SceneObjectTypeId.Entity, originalEntityId.Value, fatBlock.Id.Value);
				}
				else
					MyLog.Default.Error("Cannot set fat block mapping for {0} from blueprint grid to final grid", blueprintBlockData.DefinitionId);
			}
			// Update LCS and post-process the grid
			MyGridPlacer.PostProcessGrid(Scene, grid, 0, construction, true);
			MyGridPlacer.UpdateGridLCS(grid, gridData);
			// For construction blocks, add the state watcher to notify us when the block has been built
			if (construction)
				gridData.Entity.Get<MyGridBlockSourcesComponent>()?.RegisterGroupStateWatcher(block.Id, m_blueprintGroup.Id);
			return new MyAbsoluteBlockId(gridData, block);
		}

		/// <summary>
		/// Updates remapper mappings
		/// </summary>
		private void UpdateRemapping(List<MyGridDataComponent> grids)
		{
			foreach (var grid in grids)
			{
				var blockSources = grid.Entity.Get<MyGridBlockSourcesComponent>();
				if (blockSources == null)
					continue;
				foreach (var block in grid.Blocks)
					// Iterate until we find a non-empty link - all the blocks come from one grid so we want just one
					if (blockSources.TryGetBlockSource(block.Id, out var sourceBlock))
					{
						m_blueprintGroup.RemapperGroups.SetMapping(SceneObjectTypeId.Entity, sourceBlock.GridId.Value, grid.Entity.Id.Value);
						break;
					}
			}
		}

		/// <summary>
		/// Serializes this layer to a provided object builder
		/// </summary>
		/// <param name="ob">Object builder to serialize to</param>
		public void Serialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
		{
			ob.Stage = MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.Static;
			// Each set is written with its grid and block ids, so one block goes into exactly one
			// of the three lists.
			ob.CurrentLayerStaged = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(StagedBlocks.Count);
			foreach (var block in StagedBlocks)
			{
				var data = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(block.GridId.Value, block.BlockId.Value);
				ob.CurrentLayerStaged.Add(data);
			}
			ob.CurrentLayerConstruction = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(ConstructionBlocks.Count);
			foreach (var block in ConstructionBlocks)
			{
				var data = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(block.GridId.Value, block.BlockId.Value);
				ob.CurrentLayerConstruction.Add(data);
			}
			ob.CurrentLayerFinished = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(FinishedBlocks.Count);
			foreach (var block in FinishedBlocks)
			{
				var data = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(block.GridId.Value, block.BlockId.Value);
				ob.CurrentLayerFinished.Add(data);
			}
		}

		/// <summary>
		/// Deserializes this layer from a provided object builder
		/// </summary>
		/// <param name="ob">Object builder to deserialize from</param>
		/// <remarks>
		/// This should be called on construction after the layer is activated.
		/// </remarks>
		public void Deserialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
		{
			if (ob.Stage != MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.Static)
				throw new InvalidOperationException("Cannot deserialize to static layer when the blueprint building stage in object builder is not static.");
			// Staged blocks are only held in m_blocksToStage here and get staged in OnActivate,
			// where their grids can be looked up in the scene. Until then IsDone stays false.
			m_blocksToStage = new List<MyAbsoluteBlockId>();
			foreach (var block in ob.CurrentLayerStaged)
			{
				var blockId = new MyAbsoluteBlockId((EntityId)block.GridId, (BlockId)block.BlockId);
				m_blocksToStage.Add(blockId);
			}
			foreach (var block in ob.CurrentLayerConstruction)
			{
				var blockId = new MyAbsoluteBlockId((EntityId)block.GridId, (BlockId)block.BlockId);
				m_constructionBlocks.Add(blockId);
			}
			foreach (var block in ob.CurrentLayerFinished)
			{
				var blockId = new MyAbsoluteBlockId((EntityId)block.GridId, (BlockId)block.BlockId);
				m_finishedBlocks.Add(blockId);
			}
		}

		/// <summary>
		/// Belated activation to spawn blocks.
		/// </summary>
		public void OnActivate()
		{
			if (m_blocksToStage == null || m_blocksToStage.Count == 0)
				return;
			Spawn(m_blocksToStage);
			// Clearing it to null lets IsDone depend only on the three block sets.
			m_blocksToStage.Clear();
			m_blocksToStage = null;
		}

		/// <summary>
		/// Stringifies this layer to a human readable debug string.
		/// </summary>
		public override string ToString()
		{
			int staged = StagedBlocks.Count;
			int construction = ConstructionBlocks.Count;
			int finished = FinishedBlocks.Count;
			return $"Blueprint Static Layer (staged/construction/finished {staged}/{construction}/{finished})";
		}

		#region Requirements computation

		/// <summary>
		/// Currently cached required items: everything needed to build a block.
		/// </summary>
		private readonly Dictionary<MyDefinitionId, int> m_cachedRequiredItems = new Dictionary<MyDefinitionId, int>();

		/// <summary>
		/// True if required items are already computed.
		/// </summary>
		private bool m_isRequiredItemsCached;

		/// <summary>
		/// If true, required items are computed for construction
		/// </summary>
		private bool m_isInLargeStagingMode;

		#endregion

		/// <summary>
		/// List of blocks to stage (waiting activation)
		/// </summary>
		private List<MyAbsoluteBlockId> m_blocksToStage;
	}
}
