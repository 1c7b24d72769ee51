/*
 * Handles the client's reply to a build request and the grid merging that follows a paste. A
 * server response is matched to a pending request by its reference number. The pasting-ended event
 * is raised, and after a successful placement each placed block gets one or more particle effects:
 * grid contact, voxel or air. DetermineGridMerges collects the created grids and can add nearby
 * static grids as one more scene. It tests every pair of grids drawn from different scenes with
 * IsMergePossible, then applies the accepted merges in order through PerformMerge, using a
 * redirect map to track grids that were absorbed. PostProcessGrid prepares a newly built grid by
 * setting ownership, voxel support and block integrity before replicating it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Constants;
using Medieval.Entities.Block;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Grid;
using Medieval.Entities.UseObject;
using Medieval.Definitions.Block;
using Medieval.Definitions.GameSystems;
using Medieval.ObjectBuilders.GameSystems.Building;
using Medieval.Utils;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Camera;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage;
using VRage.Audio;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Definitions;
using VRage.Entities.Gravity;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.Input;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Models;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems;
using VRage.Systems.CoordinateSystem;
using VRage.Utils;
using VRageMath;
using VRage.Entity.Block;

namespace Medieval.GameSystems.Building
{
	public partial class MyGridPlacer : MySessionComponent
	{
		/// <summary>
		/// Runs on the client when the server answers a build request. A response whose RefNum has
		/// no pending entry is ignored. A matched entry is removed first, so a repeated response
		/// with the same RefNum does nothing.
		/// </summary>
		[Event(null, 1640)]
		[Reliable]
		[Client]
		public static void Client_BuildRequestResponse(MyBuildServerResponse response)
		{
			// If the session has no MyGridPlacer component, the response is dropped without
			// touching any state.
			MyGridPlacer gridPlacer = Sandbox.Game.World.MySession.Static.Components.Get<MyGridPlacer>();
			if (gridPlacer == null)
				return;

			MyBuildServerRequest request;
			if (gridPlacer.m_serverResponseList.TryGetValue(response.RefNum, out request))
			{
				gridPlacer.m_serverResponseList.Remove(response.RefNum);
				// Only these three reasons notify OnPastingEnded; any other reason raises no event
				// and spawns no effects.
				switch (response.Reason)
				{
					case ServerResponseReason.BlockPlacingSuccess:
					case ServerResponseReason.SurvivalBuildFail:
					case ServerResponseReason.BlockPlacingFailed:
						OnPastingEnded?.Invoke(response.Reason);
						break;
				}

				// determine where the grids are touching, raise particle effects
				if(response.Reason == ServerResponseReason.BlockPlacingSuccess && response.EntityIds != null && response.BlockIds != null)
				{
					// This pooled set is keyed by the raw block id alone and is shared across
					// every grid in the response, so each id gets at most one pass of effects.
					HashSet<ulong> placementEffectsSpawnedOnBlocks = PoolManager.Get<HashSet<ulong>>();
					foreach (ulong eid in response.EntityIds)
					{
						// Entity ids that the local scene does not know are skipped.
						if (Sandbox.Game.World.MySession.Static.Scene.TryGetEntity(eid, out MyEntity grid))
						{
							MyGridDataComponent gridData = grid.Get<MyGridDataComponent>();
							if (gridData != null)
							{
								MyGridConnectivityComponent gridConnectivity = grid.Get<MyGridConnectivityComponent>();
								MyGridVoxelSupportComponent gridVoxelSupport = grid.Get<MyGridVoxelSupportComponent>();
								// particle effects from blocks touching other grids
								foreach (ulong bid in response.BlockIds)
								{
									// Every block id in the response is tried against every grid,
									// and GetBlock returning null means the id is not in this
									// grid.
									BlockId id = new BlockId(bid);
									MyBlock block = gridData.GetBlock(id);
									if (block == null || placementEffectsSpawnedOnBlocks.Contains(bid))
										continue;
									MatrixD blockWorldMatrix = gridData.GetBlockWorldMatrix(block, true);
									// Effects are oriented with their up axis opposite to the
									// local gravity, which is sampled at the block's world
									// position.
									Vector3 gravityNormalized = MyGravityProviderSystem.CalculateTotalGravityInPoint(blockWorldMatrix.Translation);
								    gravityNormalized.Normalize();
									bool effectSpawned = false;

									// One effect is created for each valid adjacency connection,
									// so a block touching several neighbours can spawn several
									// grid-contact effects.
									if (gridConnectivity != null && gridPlacer.GridPlacerDefinition.PlacementEffectGrid != MyStringHash.NullOrEmpty)
									{
										foreach (MyGridConnectivityComponent.BlockAdjacencyConnection connection in gridConnectivity.GetBlockAdjacency(block).Connections)
										{
											// Connections whose own side is a generated block give
											// no contact effect.
											if(connection.Adjacency.Self is MyGeneratedBlock)
												continue;
											if (connection.BoundingBox.IsValid())
											{
												// The connection box is in grid-local space and is
												// moved to world space with the grid's world matrix.
												// The effect then faces from the block centre toward
												// that contact point.
												Vector3D localCenter = (Vector3D)connection.BoundingBox.Center;
												MatrixD gridWorld = gridData.Entity.WorldMatrix;
												Vector3D worldCenter = Vector3D.Transform(localCenter, gridWorld);
												Vector3D direction = Vector3D.Normalize(worldCenter - blockWorldMatrix.Translation);
												Vector3D normalDirection = -gravityNormalized;
												// CreateWorld takes the position, the forward
												// direction and the up direction, so the effect sits
												// at the contact point facing outward with its up
												// against gravity.
												MatrixD effectMat = MatrixD.CreateWorld(worldCenter, direction, normalDirection);
												if (MyParticlesManager.TryCreateParticleEffect(gridPlacer.GridPlacerDefinition.PlacementEffectGrid, out MyParticleEffect effect))
												{
													// All placement effects use half scale.
													effect.UserScale = 0.5f;
													effect.WorldMatrix = effectMat;
													effectSpawned = true;
													placementEffectsSpawnedOnBlocks.Add(bid);
												}
											}
										}
									}

									// particle effects from blocks being built into the voxel
									if (gridVoxelSupport != null && gridPlacer.GridPlacerDefinition.PlacementEffectVoxel != MyStringHash.NullOrEmpty && gridVoxelSupport.IsInVoxel(id))
									{
										// Forward is the cross of up and the block's right axis,
										// which gives a direction perpendicular to both. A block
										// in voxel can receive this effect in addition to
										// grid-contact effects.
										Vector3D direction = Vector3D.Cross((-gravityNormalized), blockWorldMatrix.Right);
										Vector3D normalDirection = -gravityNormalized;
										MatrixD effectMat = MatrixD.CreateWorld(blockWorldMatrix.Translation, direction, normalDirection);
										if (MyParticlesManager.TryCreateParticleEffect(gridPlacer.GridPlacerDefinition.PlacementEffectVoxel, out MyParticleEffect effect))
										{
											effect.UserScale = 0.5f;
											effect.WorldMatrix = effectMat;
											effectSpawned = true;
											placementEffectsSpawnedOnBlocks.Add(bid);
										}
									}

									// fallback particle effect on blocks not connected to anything
									if (!effectSpawned && gridPlacer.GridPlacerDefinition.PlacementEffectAir != MyStringHash.NullOrEmpty)
									{
										// The air effect appears only when neither a grid nor a
										// voxel effect was actually created, which includes the
										// case where particle creation failed. It uses the same
										// orientation as the voxel effect.
										Vector3D direction = Vector3D.Cross((-gravityNormalized), blockWorldMatrix.Right);
										Vector3D normalDirection = -gravityNormalized;
										MatrixD effectMat = MatrixD.CreateWorld(blockWorldMatrix.Translation, direction, normalDirection);
										if (MyParticlesManager.TryCreateParticleEffect(gridPlacer.GridPlacerDefinition.PlacementEffectAir, out MyParticleEffect effect))
										{
											effect.UserScale = 0.5f;
											effect.WorldMatrix = effectMat;
											placementEffectsSpawnedOnBlocks.Add(bid);
										}
									}
								}
							}
						}
					}
					// The pooled set goes back to the pool only on the success path, which is the
					// only path that took it.
					PoolManager.Return(ref placementEffectsSpawnedOnBlocks);
				}
			}
		}

		/// <summary>
		/// Figures out the most efficient way to merge grids together
		/// </summary>
		/// <param name="createdScenes">Scenes of grids created during pasting</param>
		/// <param name="outputEntities">Entities remaining after merging</param>
		internal static void DetermineGridMerges(List<MergeScene> createdScenes, bool autoMergeEnvironment = true, List<MyGridDataComponent> outputEntities = null)
		{
			// The build area starts invalid and grows to cover each created grid's world box,
			// inflated by 0.2 times the grid size. For example, a grid of size 2.5 is padded by
			// 0.5 on each side.
			BoundingBoxD buildWorldAABB = BoundingBoxD.CreateInvalid();

			// mergeCommands holds index pairs of grids that can merge. unprocessedDatas is the
			// current set of surviving grids. processedGridDatas maps each absorbed grid to the
			// grid that absorbed it.
			List<MergeCommand> mergeCommands = PoolManager.Get<List<MergeCommand>>();
			HashSet<MyGridDataComponent> unprocessedDatas = PoolManager.Get<HashSet<MyGridDataComponent>>();
			Dictionary<MyGridDataComponent, MyGridDataComponent> processedGridDatas = PoolManager.Get<Dictionary<MyGridDataComponent, MyGridDataComponent>>();

			ProfilerShort.Begin("Grid Placer - Generate unfiltered output");
			foreach (MergeScene scene in createdScenes)
			{
				foreach (MyGridDataComponent gridData in scene.Grids)
				{
					unprocessedDatas.Add(gridData);
					BoundingBoxD gridAABB = gridData.Entity.PositionComp.WorldAABB;
					gridAABB.Inflate(gridData.Size * 0.2f);
					buildWorldAABB.Include(gridAABB);
				}
			}
			ProfilerShort.End();

			ProfilerShort.Begin("Grid Placer - Gather Grids in Area");
			if (autoMergeEnvironment)
			{
				// Static grids in the area that are not already among the created grids form one
				// extra scene, which is appended to the caller's list.
				MergeScene gridSetInBuildArea = GatherStaticGridsInArea(buildWorldAABB, unprocessedDatas);
				createdScenes.Add(gridSetInBuildArea);
			}
			ProfilerShort.End();

			ProfilerShort.Begin("Grid Placer - Test merges");
			// Only grids from different scenes are paired, so two grids in the same scene are
			// never tested against each other.
			for (int s1 = 0; s1 < createdScenes.Count; s1++)
			{
				for (int s2 = s1 + 1; s2 < createdScenes.Count; s2++)
				{
					for (int g1 = 0; g1 < createdScenes[s1].Grids.Count; g1++)
					{
						MyGridDataComponent gridData1 = createdScenes[s1].Grids[g1];
						var mbbg1 = gridData1.Entity.GetGroup<MySurvivalBlueprintBuildingGroup>();
						// Grids belonging to a survival blueprint building group are never merged.
						if (mbbg1 != null)
						{
							continue;
						}
						for (int g2 = 0; g2 < createdScenes[s2].Grids.Count; g2++)
						{
							MyGridDataComponent gridData2 = createdScenes[s2].Grids[g2];
							var mbbg2 = gridData2.Entity.GetGroup<MySurvivalBlueprintBuildingGroup>();
							if (mbbg2 != null)
							{
								continue;
							}

							if (IsMergePossible(gridData1, gridData2))
							{
								// Indices are stored rather than references, so createdScenes must
								// keep its order until all merges are done.
								mergeCommands.Add(new MergeCommand(s1, g1, s2, g2));
							}
						}
					}
				}
			}
			ProfilerShort.End();

			ProfilerShort.Begin("Grid Placer - Perform merges");
			// Merges run only after every pair has been tested, so each test reflects the grids as
			// they were before any merge.
			for (int i = 0; i < mergeCommands.Count; i++)
			{
				MergeCommand mergeCommand = mergeCommands[i];
				MyGridDataComponent gridData1 = createdScenes[mergeCommand.SceneIndex1].Grids[mergeCommand.GridIndex1];
				MyGridDataComponent gridData2 = createdScenes[mergeCommand.SceneIndex2].Grids[mergeCommand.GridIndex2];
				// Follows the redirect chain to the grid that now holds the blocks. For example,
				// if A merged into B and B merged into C, the chain resolves A to C.
				while(processedGridDatas.TryGetValue(gridData1, out MyGridDataComponent processedGrid1))
				{
					gridData1 = processedGrid1;
				}
				while(processedGridDatas.TryGetValue(gridData2, out MyGridDataComponent processedGrid2))
				{
					gridData2 = processedGrid2;
				}

				// Two commands can resolve to the same surviving grid, which means the pair is
				// already merged, so it is skipped.
				if(gridData1 != gridData2)
				{
					MyAdditionalBlocksGeneratorComponent generator1 = gridData1.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
					// Additional-block generation is suspended on both grids during the merge and
					// resumed afterwards. Each entity is also replicated immediately relative to
					// the other before the merge.
					generator1?.SuspendGeneration();
					MyAdditionalBlocksGeneratorComponent generator2 = gridData2.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
					generator2?.SuspendGeneration();

					MyMultiplayer.ReplicateImmediately(gridData1.Entity, gridData2.Entity);
					MyMultiplayer.ReplicateImmediately(gridData2.Entity, gridData1.Entity);

					MyGridDataComponent mergeResult = PerformMerge(gridData1, gridData2);

					// resume generation
					generator1?.ResumeGeneration();
					generator2?.ResumeGeneration();

					// update processed grid data
					if (gridData1 == mergeResult)
					{
						processedGridDatas[gridData2] = mergeResult;
						unprocessedDatas.Remove(gridData2);
					}
					else if(gridData2 == mergeResult)
					{
						processedGridDatas[gridData1] = mergeResult;
						unprocessedDatas.Remove(gridData1);
					}
					unprocessedDatas.Add(mergeResult);
				}
			}

			// regenerate the additional blocks of the remaining grids
			ProfilerShort.Begin("Grid Placer - Regenerate additional blocks");
			// Each surviving grid regenerates its additional blocks, including area static grids
			// that took part in no merge.
			foreach (MyGridDataComponent unprocessedData in unprocessedDatas)
			{
				MyAdditionalBlocksGeneratorComponent generator = unprocessedData.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
				generator?.Regenerate();
			}
			// These two End calls close the regeneration scope and the merge scope, which was
			// opened earlier and left open.
			ProfilerShort.End();
			ProfilerShort.End();

			// The surviving grids are reported to the caller, when an output list is given, before
			// the pooled collections are returned.
			outputEntities?.AddRange(unprocessedDatas);
			PoolManager.Return(ref processedGridDatas);
			PoolManager.Return(ref mergeCommands);
			PoolManager.Return(ref unprocessedDatas);
		}

		/// <summary>
		/// Collects static top-most entities in the box that are not closing, have grid data and a
		/// rigid body, and are not in ignoreSet. The returned scene's list is freshly allocated and
		/// not pooled.
		/// </summary>
		private static MergeScene GatherStaticGridsInArea(BoundingBoxD worldBoundingBox, HashSet<MyGridDataComponent> ignoreSet)
		{
			List<MyEntity> gridsInArea = PoolManager.Get<List<MyEntity>>();
			MyGamePruningStructure.GetTopmostEntitiesInBox(ref worldBoundingBox, gridsInArea, MyEntityQueryType.Static);

			MergeScene gridSet = new MergeScene
			{
				Grids = new List<MyGridDataComponent>()
			};

			foreach (MyEntity ge in gridsInArea)
			{
				if(ge.MarkedForClose)
					continue;
				MyGridDataComponent grid = ge.Get<MyGridDataComponent>();
				if(grid == null)
					continue;
				if(ignoreSet != null && ignoreSet.Contains(grid))
					continue;
				if (ge.Get<MyGridRigidBodyComponent>() == null)
					continue;
				gridSet.Grids.Add(grid);
			}
			PoolManager.Return(ref gridsInArea);
			return gridSet;
		}

		/// <summary>
		/// Expects the grid to have grid data, building and rigid-body components, since all three
		/// are used without null checks. Returns whether the rigid body is static.
		/// </summary>
		internal static bool PostProcessGrid(MyScene scene, MyEntity grid, long builderIdentityId, bool buildWithMinIntegrity, bool checkVoxelSupport = true)
		{
			// Each direct child entity that has an ownership component is assigned to the builder
			// identity.
			foreach (var entityChild in grid.Hierarchy.Children)
			{
				var ownershipComponent = entityChild.Entity.Get<MyEntityOwnershipComponent>();
				if (ownershipComponent != null)
				{
					ownershipComponent.OwnerId = builderIdentityId;
				}
			}

			MyGridDataComponent gridData = grid.Get<MyGridDataComponent>();
			// Voxel support is evaluated over the grid's world bounding box before the entity is
			// activated in the scene.
			if (checkVoxelSupport)
			{
				// evaluate voxel support component, to ensure grid is somewhat flush with the voxel surface
				grid.Get<MyGridVoxelSupportComponent>()?.UpdateVoxelSupport(gridData.WorldBoundingBox);
			}
			scene.ActivateEntity(grid);

			// building component contains block structural and integrity data
			MyGridBuildingComponent buildingComp = grid.Components.Get<MyGridBuildingComponent>();
			 
			foreach (MyBlock block in gridData.Blocks)
			{
				// create building state entries for blocks not possessing them
				MyBlockStructuralState state = buildingComp.GetBlockState(block.Id) ?? buildingComp.CreateBlockState(block.Id, false);
				// With minimum integrity every block is set to 1. Otherwise only blocks without a
				// fractured compound model are raised to their maximum, and fractured blocks keep
				// their current integrity.
				if (buildWithMinIntegrity)
				{
					// MinIntegrity means the blocks are at the lowest integrity value possible
					buildingComp.SetBuildIntegrity(block.Id, 1);
				}
				else if (!(block.Model is MyFracturedCompoundModel))
				{
					// blocks without a fracture model are built to full integrity
					buildingComp.SetBuildIntegrity(block.Id, state.MaxIntegrity);
				}
			}

			// The finished grid is replicated immediately with no dependency entity.
			MyMultiplayer.ReplicateImmediately(grid, null);

			return grid.Components.Get<MyGridRigidBodyComponent>().IsStatic;
		}

		/// <summary>
		/// Picks the merge base: a static grid wins over a dynamic one. Otherwise the grid with
		/// strictly more blocks wins, and on equal counts gridData2 is the base. For example, two
		/// dynamic grids with 10 blocks each make gridData2 the base. The absorbed entity is
		/// closed, and the base is returned.
		/// </summary>
		private static MyGridDataComponent PerformMerge(MyGridDataComponent gridData1, MyGridDataComponent gridData2)
		{
			bool gridData1Static = gridData1.Entity.Physics != null && gridData1.Entity.Physics.IsStatic,
				gridData2Static = gridData2.Entity.Physics != null && gridData2.Entity.Physics.IsStatic;

			// merge the smaller grid into larger grid
			MyGridDataComponent gridDataBase, gridDataMerge;
			if(!gridData1Static && gridData2Static)
			{
				// prefer static grids as the base of a merge operation
				gridDataBase = gridData2;
				gridDataMerge = gridData1;
			}
			else if(gridData1Static && !gridData2Static)
			{
				// prefer static grids as the base of a merge operation
				gridDataBase = gridData1;
				gridDataMerge = gridData2;
			}
			else if (gridData1.BlockCount > gridData2.BlockCount)
			{
				gridDataBase = gridData1;
				gridDataMerge = gridData2;
			}
			else
			{
				gridDataBase = gridData2;
				gridDataMerge = gridData1;
			}

			gridDataBase.Merge(gridDataMerge);
			ProfilerShort.Begin("Grid merge - replicables");
			// On a server replication layer, the children of both grids' replicables are pushed
			// after the merge and before the absorbed entity closes.
			if (Sync.IsMultiplayerActive)
			{
				MyReplicationServer serverrepl = MyMultiplayer.Static.ReplicationLayer as MyReplicationServer;
				if (serverrepl != null)
				{
					serverrepl.PushChildren(serverrepl.GetProxyTarget(gridDataMerge.Entity) as IMyReplicable);
					serverrepl.PushChildren(serverrepl.GetProxyTarget(gridDataBase.Entity) as IMyReplicable);
				}
			}
			ProfilerShort.End();
			gridDataMerge.Entity.Close();
			return gridDataBase;
		}

		/// <summary>
		/// Allows a merge only when grid sizes match within 1e-3, the coordinate systems align, and
		/// some pair of non-generated neighbouring blocks connects by mountpoints. No blocks that
		/// share positions may overlap as compounds.
		/// </summary>
		private static bool IsMergePossible(MyGridDataComponent thisGridData, MyGridDataComponent otherGridData)
		{
			// if the grid sizes don't match, or if the LCS alignment is not possible, early out
			if (Math.Abs(otherGridData.Size - thisGridData.Size) > 1E-3f)
			{
				return false;
			}
			else if (!CheckLCSAligned(thisGridData, otherGridData))
			{
				return false;
			}

			// find all blocks inside the other grid bounding box, sans block grid size offset in either direction
			Matrix localMatrix = (Matrix)(otherGridData.Entity.WorldMatrix * thisGridData.Entity.PositionComp.WorldMatrixInvScaled);
			// drop scale value of transform
			localMatrix.Translation = localMatrix.Translation / otherGridData.Size;
			// get bounding box in other grid coord system
			Vector3I otherGridLocalAABBMin = otherGridData.Min - Vector3I.One;
			// The other grid's padded min and max cells are moved into this grid's cell space. The
			// translation was divided by the grid size to turn metres into cells; for example, 5 m
			// at size 2.5 becomes 2 cells.
			Vector3I.Transform(ref otherGridLocalAABBMin, ref localMatrix, out otherGridLocalAABBMin);
			Vector3I otherGridLocalAABBMax = otherGridData.Max + Vector3I.One;
			Vector3I.Transform(ref otherGridLocalAABBMax, ref localMatrix, out otherGridLocalAABBMax);
			// Transform changes the min-max ordering, re-establish it
			var gridLocalAABBMinSave = otherGridLocalAABBMin;
			// A rotation can swap components between the two corners, so min and max are rebuilt
			// per axis.
			otherGridLocalAABBMin = Vector3I.Min(otherGridLocalAABBMin, otherGridLocalAABBMax);
			otherGridLocalAABBMax = Vector3I.Max(gridLocalAABBMinSave, otherGridLocalAABBMax);
			// truncate the bounding box from this grid to other grid's bounding box
			BoundingBoxI thisGridLocalAABB = new BoundingBoxI(thisGridData.Min - Vector3I.One, thisGridData.Max + Vector3I.One);
			BoundingBoxI otherGridLocalAABB = new BoundingBoxI(otherGridLocalAABBMin, otherGridLocalAABBMax);
			BoundingBoxI ioBB = thisGridLocalAABB.Intersect(otherGridLocalAABB);
			// Grids whose padded boxes do not meet cannot connect.
			if (!ioBB.IsValid)
			{
				return false;
			}

			// find overlapped blocks from the main grid
			List<MyBlock> overlappedBlocks = PoolManager.Get<List<MyBlock>>();
			// Finds this grid's blocks inside the intersection, in this grid's cells.
			thisGridData.GetBlocksInRange(ioBB.Min, ioBB.Max, overlappedBlocks);
			// find overlappedable blocks from the other grid
			Matrix worldToGridInverted = Matrix.Invert(localMatrix);
			Vector3I transformedAABBMin;
			Vector3I.Transform(ref ioBB.Min, ref worldToGridInverted, out transformedAABBMin);
			Vector3I transformedAABBMax;
			Vector3I.Transform(ref ioBB.Max, ref worldToGridInverted, out transformedAABBMax);
			// Transform changes the min-max ordering, re-establish it
			var localAABBMinSave = transformedAABBMin;
			transformedAABBMin = Vector3I.Min(transformedAABBMin, transformedAABBMax);
			transformedAABBMax = Vector3I.Max(localAABBMinSave, transformedAABBMax);
			List<MyBlock> overlappedOtherBlocks = PoolManager.Get<List<MyBlock>>();
			otherGridData.GetBlocksInRange(transformedAABBMin, transformedAABBMax, overlappedOtherBlocks);

			// find connected/aligned grids
			MatrixD otherGridWorldMatrix = otherGridData.GetGridPositionWorldMatrix(Vector3I.Zero, MyBlockOrientation.Identity);
			MatrixD thisGridWorldMatrix = thisGridData.GetGridPositionWorldMatrix(Vector3I.Zero, MyBlockOrientation.Identity);
			MatrixD gridWorldMatrixInverted = MatrixD.Invert(otherGridWorldMatrix);
			MatrixD transformMatrix = thisGridWorldMatrix * gridWorldMatrixInverted;
			Matrix transformMatrixScaled = (Matrix)transformMatrix;
			transformMatrixScaled.Translation = transformMatrixScaled.Translation / otherGridData.Size;
			bool isConnected = false;
			// Each non-generated block of this grid has its cells mapped into the other grid, and
			// its neighbours there are collected as a filter.
			foreach (MyBlock overlappedBlock in overlappedBlocks)
			{
				if(overlappedBlock.Definition is MyGeneratedBlockDefinition)
					continue;

				// These lists are allocated per block rather than taken from the pool.
				List<Vector3I> transformedBlockCoords = new List<Vector3I>();
				List<MyBlock> neighborsFilter = new List<MyBlock>();
				// get the grid coords in the other grid's coordinate system
				foreach (Vector3I localCoord in overlappedBlock.GetBlockGridCoords())
				{
					Vector3I c = localCoord;
					Vector3I transformedBlockCoord;
					Vector3I.Transform(ref c, ref transformMatrixScaled, out transformedBlockCoord);
					transformedBlockCoords.Add(transformedBlockCoord);
				}
				// create list of neighbors to filter for in other grid
				otherGridData.GetNeighbors(transformedBlockCoords, neighborsFilter, null, overlappedBlock.Definition.CheckNeighbouringEdges);
				// iterate overlapped blocks in other grid
				foreach (MyBlock otherBlock in overlappedOtherBlocks)
				{
					if(otherBlock.Definition is MyGeneratedBlockDefinition)
						continue;

					// test if the block is a neighbor of the overlapped block
					if (neighborsFilter.Contains(otherBlock))
					{
						// test individual mountpoint connection
						ProfilerShort.Begin("Check mountpoints Valid");
						BoundingBox transformedBB;
						// Once a mountpoint connection is found, isConnected stays true and the
						// inner loop stops.
						isConnected |= MyGridBuildingComponent.IsMountpointsConnect(overlappedBlock, thisGridData, otherBlock, otherGridData, out transformedBB);
						ProfilerShort.End();
						if (isConnected)
						{
							break;
						}
					}
				}
			}

			// didn't find any aligned connected grids
			if (!isConnected)
			{
				return false;
			}

			// The pooled lists are emptied and reused to receive blocks whose positions collide.
			overlappedOtherBlocks.Clear();
			overlappedBlocks.Clear();
			// find overlapping coordinates
			if (CheckGridsBlockPosCollision(thisGridData, otherGridData,
				overlappedBlocks, overlappedOtherBlocks))
			{
				// iterate over all overlapping blocks and check if compound volume/vertex overlap occurs
				foreach (MyBlock block1 in overlappedBlocks)
				{
					if(block1.Definition is MyGeneratedBlockDefinition)
						continue;
					foreach (MyBlock block2 in overlappedOtherBlocks)
					{
						if(block2.Definition is MyGeneratedBlockDefinition)
							continue;
						// The first pair of colliding blocks that overlap as compounds sets
						// isConnected to false and ends both loops. If no positions collide, the
						// earlier true result stands.
						isConnected = !MyGridBuildingComponent.IsCompoundOverlap(block1, thisGridData, block2, otherGridData);
						if (!isConnected)
						{
							break;
						}
					}
					if (!isConnected)
					{
						break;
					}
				}
			}

			// Both lists are emptied before going back to the pool.
			overlappedBlocks.Clear();
			PoolManager.Return(ref overlappedBlocks);
			overlappedOtherBlocks.Clear();
			PoolManager.Return(ref overlappedOtherBlocks);

			// merge only if no overlapping blocks of the grids actually overlap
			return isConnected;
		}

		/// <summary>
		/// Returns true when both grids share an assigned coordinate system.
		/// </summary>
		private static bool CheckLCSAligned(MyGridDataComponent thisGridData, MyGridDataComponent otherGridData)
		{
			if (thisGridData.CoordinateSystem != otherGridData.CoordinateSystem)
			{
				// see if either tile is aligned to the lcs of the other
				MyLocalCoordSys lcs = MyCoordinateSystem.Static.GetCoordSysById(otherGridData.CoordinateSystem) ?? MyCoordinateSystem.Static.GetCoordSysById(thisGridData.CoordinateSystem);
				// With different coordinate systems, the other grid's system is used first, then
				// this grid's. If neither resolves, the grids are not aligned.
				if (lcs == null)
				{
					// no lcs alignment
					return false;
				}
				// test alignment of the grids, one grid should be 'connected' to the other if alignment works out
				var wm = thisGridData.Entity.WorldMatrix;
				// Only this grid's world matrix is tested against the chosen coordinate system.
				if (!MyCoordinateSystem.Static.IsTransformAlignedToLCS(ref wm, thisGridData.Size, lcs, true))
				{
					return false;
				}
			}
			// both LCSs are unassigned, do non-aligned intersection test
			else if (thisGridData.CoordinateSystem == MyCoordinateSystem.UNASSIGNED && otherGridData.CoordinateSystem == MyCoordinateSystem.UNASSIGNED)
			{
				// When both systems are unassigned, the grid-origin positions are combined with
				// each entity's own rotation axes and compared directly at this grid's size.
				MatrixD thisWorldMatrix = thisGridData.GetGridPositionWorldMatrix(Vector3I.Zero);
				MatrixD otherWorldMatrix = otherGridData.GetGridPositionWorldMatrix(Vector3I.Zero);

				thisWorldMatrix.Forward = thisGridData.Entity.WorldMatrix.Forward;
				thisWorldMatrix.Up = thisGridData.Entity.WorldMatrix.Up;
				thisWorldMatrix.Right = thisGridData.Entity.WorldMatrix.Right;

				otherWorldMatrix.Forward = otherGridData.Entity.WorldMatrix.Forward;
				otherWorldMatrix.Up = otherGridData.Entity.WorldMatrix.Up;
				otherWorldMatrix.Right = otherGridData.Entity.WorldMatrix.Right;

				return MyCoordinateSystem.Static.IsTransformsAligned(thisWorldMatrix, otherWorldMatrix, thisGridData.Size);
			}
			// both grids' lcs' match, fall through
			return true;
		}

		/// <summary>
		/// An input action that cancels building by deactivating the placer.
		/// </summary>
		private void BuildingCancel(ref MyInputContext.ActionEvent action)
		{
			Deactivate();
		}
	}
}
