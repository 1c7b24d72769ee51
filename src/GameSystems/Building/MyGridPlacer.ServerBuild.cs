/*
 * Handles a build request on the server. It converts survival blueprint scenes, identifies the
 * requester, and checks permissions, resources, copy-paste settings and paste size. It then either
 * places individual blocks or loads the pasted scenes, groups the resulting grids into merge
 * scenes and merges them. Both paths post-process the grids and give static ones a local
 * coordinate system. Whatever path runs, the finally block answers the requester with a reason,
 * the created grid entity ids and block ids, and the request's RefNum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Entities.Components.Grid;
using Medieval.Entities.Components.Mechanical;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.GameSystems.Building;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Camera;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entity.Block;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Scene;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using VRageMath;

namespace Medieval.GameSystems.Building
{
	[UpdateAfter(typeof(MyFirstPersonControllerComponent))]
	public partial class MyGridPlacer : MySessionComponent
	{
		/// <summary>
		/// Server event for one build request. Every failed check returns early, but the finally
		/// block still runs and, when no reason was recorded, picks one from the request kind and
		/// from whether any grids were created.
		/// </summary>
		[Event(null, 1182)]
		[Reliable]
		[Server]
		public void Server_BuildRequest(MyBuildServerRequest buildRequest)
		{
			// Pooled lists that fill the response; both are returned to the pool at the end of the
			// finally block.
			List<BlockId> createdBlocks = PoolManager.Get<List<BlockId>>();
			List<MyGridDataComponent> createdGrids = PoolManager.Get<List<MyGridDataComponent>>();
			// Stays null unless a check records a specific failure; the finally block fills in the
			// default.
			ServerResponseReason? serverResponseReason = new ServerResponseReason?();
			try
			{
				bool anyConverted = false;
				bool anyUnconverted = false;
				List<MyObjectBuilder_Scene> convertedScenes = PoolManager.Get<List<MyObjectBuilder_Scene>>();
				// A scene is converted only if its first group is a survival blueprint group
				// flagged for conversion. Every other scene passes through and counts as
				// unconverted, which the copy-paste check below depends on.
				foreach (MyObjectBuilder_Scene sceneToConvert in buildRequest.Scenes)
				{
					MyObjectBuilder_SurvivalBlueprintBuildingGroup blueprintGroup = sceneToConvert.Groups.ElementAtOrDefault(0) as MyObjectBuilder_SurvivalBlueprintBuildingGroup;
					if (blueprintGroup == null || !blueprintGroup.NeedsConverting)
					{
						convertedScenes.Add(sceneToConvert);
						anyUnconverted = true;
					}
					else
					{
						// The blueprint group is removed before conversion, and its control block,
						// descriptor and owner identity are passed to the converter separately.
						sceneToConvert.Groups.Remove(blueprintGroup);
						MyObjectBuilder_Scene convertedScene = MyBlueprintConverter.ConvertToBlueprintGridsServerSide(sceneToConvert, blueprintGroup.ControlBlockId, blueprintGroup.Descriptor, blueprintGroup.OwnerIdentityId);
						// A scene that cannot be converted fails the whole request.
						if (convertedScene == null)
						{
							PoolManager.Return(ref convertedScenes);
							return;
						}
						convertedScenes.Add(convertedScene);
						anyConverted = true;
					}
				}
				// The request's own list is refilled in place so that later steps see the
				// converted scenes.
				buildRequest.Scenes.Clear();
				buildRequest.Scenes.AddRange(convertedScenes);
				PoolManager.Return(ref convertedScenes);
				MyEntity myCharacter = null;
				long identityId;
				// A locally invoked event belongs to the local player. Otherwise the requester is
				// the player behind the sender id, and an unknown player ends the request.
				if (MyEventContext.Current.IsLocallyInvoked)
				{
					identityId = MySession.Static.LocalIdentityId;
					myCharacter = MySession.Static.LocalCharacter;
				}
				else
				{
					MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
					MyPlayer player = MyPlayers.Static.GetPlayer(playerId);
					if (player == null)
					{
						return;
					}
					identityId = player.Identity.Id;
					myCharacter = player.ControlledEntity;
				}
				bool isAdmin = MySession.Static.IsAdminModeEnabled(identityId);
				bool generatedNotStone = false;
				List<MyObjectBuilder_Scene> toAdd = buildRequest.Scenes;
				// Block placement needs a character, both for its inventories and as the entity
				// passed to OnBlockPlaced.
				if (!buildRequest.Pasting)
				{
					if (myCharacter == null)
					{
						return;
					}
					// Building is free unless the medieval settings require resources and the
					// requester is not an admin.
					bool freeBuilding = true;
					MyObjectBuilder_MedievalSessionSettings medievalSettings = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
					if (medievalSettings != null && medievalSettings.BuildingRequiresResources && !isAdmin)
					{
						freeBuilding = false;
					}
					if (!freeBuilding)
					{
						// When resources are required, only the scenes whose item could be paid go
						// into this new list. Unpaid scenes are dropped without failing the
						// request.
						toAdd = new List<MyObjectBuilder_Scene>();
						foreach (MyObjectBuilder_Scene requestedScene in buildRequest.Scenes)
						{
							MyObjectBuilder_GridDataComponent gridDataBuilder = null;
							// Finds the first grid data component on the scene's first entity.
							using (List<MyObjectBuilder_EntityComponent>.Enumerator componentEnumerator = requestedScene.Entities[0].ComponentContainer.Components.GetEnumerator())
							{
								while (componentEnumerator.MoveNext())
								{
									if (componentEnumerator.Current is MyObjectBuilder_GridDataComponent)
									{
										gridDataBuilder = (componentEnumerator.Current as MyObjectBuilder_GridDataComponent);
										break;
									}
								}
							}
							// Any failed permission check aborts the whole request.
							foreach (MyObjectBuilder_EntityBase requestedEntity in requestedScene.Entities)
							{
								if (!IsPermissionsValid(identityId, requestedScene.Entities[0].PositionAndOrientation.Value.Position, new MyDefinitionId?(gridDataBuilder.Blocks[0].DefinitionId)))
								{
									return;
								}
							}
							if (gridDataBuilder != null)
							{
								if (!myCharacter.Components.GetComponents<MyInventoryBase>().Any<MyInventoryBase>())
								{
									return;
								}
								IEnumerable<MyInventoryBase> availableInventories = myCharacter.Components.GetComponents<MyInventoryBase>();
								MyBlockRequirements.ItemAndAmount itemAmount;
								bool isGenerated;
								// The first block's definition decides which item is charged. A
								// generated requirement sets generatedNotStone, which later
								// reaches placement as buildWithMinimumIntegrity.
								MyBlockRequirements.GetRequiredConstructionItem(gridDataBuilder.Blocks[0].DefinitionId, out itemAmount, out isGenerated);
								generatedNotStone |= isGenerated;
								// A scene is kept only when the required item was actually removed
								// from the character's inventories.
								if (MyBlockRequirements.RemoveRequiredItem(availableInventories, itemAmount))
								{
									toAdd.Add(requestedScene);
								}
							}
						}
					}
				}
				else
				{
					// Pasting is refused unless every scene was a converted blueprint, copy-paste
					// is enabled, or the requester is an admin. For example, one converted scene
					// plus one plain scene is refused without the setting.
					if ((!anyConverted || anyUnconverted) && !MySession.Static.Settings.EnableCopyPaste && !isAdmin)
					{
						return;
					}
					// checkSize starts true only when something was converted, and
					// GetBlueprintSize may change it through the ref.
					bool checkSize = anyConverted;
					BoundingBoxD blueprintSize = MyBlueprintConverter.GetBlueprintSize(buildRequest.Scenes, ref checkSize);
					if (checkSize && !isAdmin)
					{
						MyPlanetAreasComponent planetAreas = MyGamePruningStructureSandbox.GetClosestPlanet(blueprintSize.Center)?.Get<MyPlanetAreasComponent>();
						// A paste is too big when the largest side of its bounding box exceeds 80%
						// of the nearest planet's approximate sector size; for a sector of 1000
						// that means anything over 800. Without a planet there is no limit.
						if (planetAreas != null && blueprintSize.Size.Max() > planetAreas.ApproximateSectorSize * 0.8)
						{
							serverResponseReason = new ServerResponseReason?(ServerResponseReason.PastingFailedTooBig);
							return;
						}
					}
				}
				// Scenes given relative to a parent entity are moved into world space before
				// either processing path uses them.
				if (buildRequest.ParentRelativeEntId != null)
				{
					this.UpdatePosToWorld(buildRequest, toAdd);
				}
				List<MergeScene> mergeScenes = PoolManager.Get<List<MergeScene>>();
				if (buildRequest.Pasting)
				{
					this.ProcessPasting(buildRequest, identityId, generatedNotStone, toAdd, mergeScenes);
				}
				else
				{
					this.ProcessBlockPlacement(buildRequest, myCharacter, identityId, generatedNotStone, toAdd, mergeScenes, createdBlocks);
				}
				// No grids were queued, so no merge runs and createdGrids stays empty.
				if (mergeScenes.Count == 0)
				{
					PoolManager.Return(ref createdBlocks);
					PoolManager.Return(ref mergeScenes);
				}
				else
				{
					ProfilerShort.Begin("Grid Placer - Determine Grid Merges", 0f);
					// Merging fills createdGrids, which decides whether pasting succeeded and
					// supplies the entity ids in the response.
					MyGridPlacer.DetermineGridMerges(mergeScenes, true, createdGrids);
					ProfilerShort.End(0f, null);
					mergeScenes.Clear();
					PoolManager.Return(ref mergeScenes);
				}
			}
			finally
			{
				if (serverResponseReason == null)
				{
					// Pasting succeeds only if merging produced at least one grid. A non-pasting
					// request with no recorded reason reports placement success.
					if (buildRequest.Pasting && createdGrids.Count > 0)
					{
						serverResponseReason = new ServerResponseReason?(ServerResponseReason.PastingSuccess);
					}
					else if (buildRequest.Pasting)
					{
						serverResponseReason = new ServerResponseReason?(ServerResponseReason.PastingFailed);
					}
					else
					{
						serverResponseReason = new ServerResponseReason?(ServerResponseReason.BlockPlacingSuccess);
					}
				}
				MyBuildServerResponse response = default(MyBuildServerResponse);
				List<MyGridDataComponent> grids = createdGrids;
				ulong[] entityIds;
				if (grids == null)
				{
					entityIds = null;
				}
				else
				{
					// Entity ids are sent as their raw ulong values, and block ids are sent the
					// same way below.
					IEnumerable<ulong> entityIdQuery = from x in grids
					select (ulong)x.Entity.Id.Value;
					entityIds = ((entityIdQuery != null) ? entityIdQuery.ToArray<ulong>() : null);
				}
				response.EntityIds = entityIds;
				List<BlockId> blocks = createdBlocks;
				ulong[] blockIds;
				if (blocks == null)
				{
					blockIds = null;
				}
				else
				{
					IEnumerable<ulong> blockIdQuery = from x in blocks
					select (ulong)x.Value;
					blockIds = ((blockIdQuery != null) ? blockIdQuery.ToArray<ulong>() : null);
				}
				response.BlockIds = blockIds;
				response.RefNum = buildRequest.RefNum;
				response.Reason = serverResponseReason.Value;
				// A local request gets its response through a direct call; a remote response is
				// sent back only to the sender.
				if (MyEventContext.Current.IsLocallyInvoked)
				{
					Client_BuildRequestResponse(response);
				}
				else
				{
					MyMultiplayer.RaiseStaticEvent<MyBuildServerResponse>((IMyEventOwner e) => Client_BuildRequestResponse, response, MyEventContext.Current.Sender);
				}
				PoolManager.Return(ref createdBlocks);
				PoolManager.Return(ref createdGrids);
			}
		}

		/// <summary>
		/// Converts each entity's parent-relative position and orientation into world space. If the
		/// parent entity cannot be found, the scenes stay relative to it.
		/// </summary>
		private void UpdatePosToWorld(in MyBuildServerRequest buildRequest, List<MyObjectBuilder_Scene> toAdd)
		{
			MyEntity parentEntity;
			if (!base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out parentEntity))
			{
				return;
			}
			MatrixD worldMatrix = parentEntity.PositionComp.WorldMatrix;
			using (List<MyObjectBuilder_Scene>.Enumerator sceneEnumerator = toAdd.GetEnumerator())
			{
				while (sceneEnumerator.MoveNext())
				{
					MyObjectBuilder_Scene sceneToAdd = sceneEnumerator.Current;
					using (List<MyObjectBuilder_EntityBase>.Enumerator entityEnumerator = sceneToAdd.Entities.GetEnumerator())
					{
						while (entityEnumerator.MoveNext())
						{
							MyObjectBuilder_EntityBase entityBuilder = entityEnumerator.Current;
							MyPositionAndOrientation? positionAndOrientation = entityBuilder.PositionAndOrientation;
							Vector3D localPosition = positionAndOrientation.Value.Position;
							// The position takes the parent's full transform, while forward and up
							// take only its rotation. For example, a parent at (10, 0, 0) with no
							// rotation maps local (1, 2, 3) to (11, 2, 3) and leaves the
							// directions unchanged.
							Vector3D position = Vector3D.Transform(ref localPosition, ref worldMatrix);
							Vector3D forward = Vector3D.TransformNormal((Vector3)positionAndOrientation.Value.Forward, worldMatrix);
							Vector3D up = Vector3D.TransformNormal((Vector3)positionAndOrientation.Value.Up, worldMatrix);
							entityBuilder.PositionAndOrientation = new MyPositionAndOrientation?(new MyPositionAndOrientation(position, (Vector3)forward, (Vector3)up));
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates one grid entity per scene from its first entity's grid builder and adds every
		/// block to it. It then post-processes the grid and queues it as a merge scene, along with
		/// any grids joined to its first block by mechanical constraints.
		/// </summary>
		private void ProcessBlockPlacement(MyBuildServerRequest buildRequest, MyEntity builderEntity, long builderIdentityId, bool buildWithMinimumIntegrity, List<MyObjectBuilder_Scene> toAdd, List<MergeScene> createdScenes, List<BlockId> createdBlocks = null)
		{
			bool anyLargeCreated = false;
			// Grids default to static unless they are placed relative to a parent whose physics is
			// dynamic.
			bool isStatic = true;
			MyEntity parent;
			if (buildRequest.ParentRelativeEntId != null && base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out parent))
			{
				isStatic = parent.Physics.IsStatic;
			}
			using (List<MyObjectBuilder_Scene>.Enumerator sceneEnumerator = toAdd.GetEnumerator())
			{
				while (sceneEnumerator.MoveNext())
				{
					MyObjectBuilder_Scene sceneToAdd = sceneEnumerator.Current;
					base.Scene.RemapObject(sceneToAdd);
					MyObjectBuilder_EntityBase entityBuilder = sceneToAdd.Entities[0];
					MyObjectBuilder_GridDataComponent gridDataBuilder = entityBuilder.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>();
					MyContainerDefinition containerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(entityBuilder.GetId());
					MyGridDataComponentDefinition foundGridDataDefinition = null;
					// The grid data definition is found in the entity's container definition, and
					// its id names the grid family to build.
					foreach (MyContainerDefinition.Component containerComponent in containerDefinition.Components)
					{
						MyGridDataComponentDefinition gridDataDefinition = containerComponent.Definition as MyGridDataComponentDefinition;
						if (gridDataDefinition != null)
						{
							foundGridDataDefinition = gridDataDefinition;
							break;
						}
					}
					if (foundGridDataDefinition != null)
					{
						MyGridFamilyDefinition gridFamily;
						if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(foundGridDataDefinition.Id, out gridFamily))
						{
							MyLog.Default.Error("Grid Family does not exist. Cant create grid for type {0}", new object[]
							{
								gridDataBuilder.GetId()
							});
						}
						else
						{
							// The entity is created from the grid family's final grid definition,
							// not from the requested entity's own definition.
							MyEntity gridEntity = base.Scene.CreateEntity(gridFamily.FinalGridDefinitionId, null);
							MatrixD worldMatrix = MatrixD.CreateWorld(entityBuilder.PositionAndOrientation.Value.Position, entityBuilder.PositionAndOrientation.Value.Forward, entityBuilder.PositionAndOrientation.Value.Up);
							gridEntity.PositionComp.SetWorldMatrix(worldMatrix, null, false);
							MyGridDataComponent newGridData = gridEntity.Get<MyGridDataComponent>();
							foreach (MyObjectBuilder_Block blockBuilder in gridDataBuilder.Blocks)
							{
								MyBlock newBlock = MyObjectFactoryExtensions.CreateAndDeserialize<MyBlockTypeAttribute, MyBlock>(MyBlock.Factory, blockBuilder);
								MyAdditionalBlocksGeneratorComponent blocksGenerator = gridEntity.Get<MyAdditionalBlocksGeneratorComponent>();
								if (blocksGenerator != null)
								{
									blocksGenerator.SuspendGeneration();
								}
								newGridData.AddBlock(newBlock, false);
								if (createdBlocks != null)
								{
									createdBlocks.Add(newBlock.Id);
								}
								if (blocksGenerator != null)
								{
									blocksGenerator.ResumeGeneration();
								}
							}
							MyEntity smallToLargeEntity;
							// Without a small-to-large target the grid is always processed. With
							// one, it is processed only when that entity exists and has grid data;
							// otherwise the created grid gets no post-processing, merge scene or
							// OnBlockPlaced calls.
							if (buildRequest.SmallToLargeId == null || (base.Scene.TryGetEntity((EntityId)buildRequest.SmallToLargeId.Value, out smallToLargeEntity) && smallToLargeEntity.Get<MyGridDataComponent>() != null && newGridData != null))
							{
								// A true result from PostProcessGrid marks that a large grid was
								// created, which later makes every queued grid static.
								anyLargeCreated |= PostProcessGrid(base.Scene, gridEntity, builderIdentityId, buildWithMinimumIntegrity, isStatic);
								MyGridDataComponent placedGrid = gridEntity.Get<MyGridDataComponent>();
								createdScenes.Add(new MergeScene(placedGrid));
								MyGridHierarchyComponent gridHierarchy = gridEntity.Get<MyGridHierarchyComponent>();
								if (gridHierarchy != null)
								{
									MyBlock firstBlock = placedGrid.GetFirstBlock();
									if (firstBlock != null)
									{
										MyEntity blockEntity = gridHierarchy.GetBlockEntity(firstBlock.Id);
										if (blockEntity != null)
										{
											MyMechanicalSubBlockComponent subBlockComponent = blockEntity.Get<MyMechanicalSubBlockComponent>();
											if (subBlockComponent != null)
											{
												MyPhysicsConstraintGroup group = subBlockComponent.GetGroup<MyPhysicsConstraintGroup>();
												if (group != null)
												{
													// Every other grid in the first block's constraint
													// group becomes its own merge scene, so it is
													// considered for merging too.
													foreach (MyPhysicsComponentBase connectedPhysics in group.ParentEntities)
													{
														MyGridDataComponent connectedGrid = connectedPhysics.Entity.Get<MyGridDataComponent>();
														if (connectedGrid != placedGrid)
														{
															createdScenes.Add(new MergeScene(connectedGrid));
														}
													}
												}
											}
										}
									}
								}
								if (OnBlockPlaced != null)
								{
									foreach (MyObjectBuilder_Block placedBlock in gridDataBuilder.Blocks)
									{
										// OnBlockPlaced fires once for each block builder in the
										// scene and receives the building character.
										OnBlockPlaced.Invoke(builderEntity, placedBlock.DefinitionId);
									}
								}
							}
						}
					}
				}
			}
			// If any large grid was created, each merge scene's first grid is converted to static
			// and given a coordinate system.
			if (anyLargeCreated)
			{
				foreach (MergeScene mergeScene in createdScenes)
				{
					MyEntity entity = mergeScene.Grids[0].Entity;
					if (!entity.Physics.IsStatic)
					{
						(mergeScene.Grids[0].Entity.Physics as MyGridRigidBodyComponent).ConvertToStatic();
					}
					MyGridDataComponent grid = mergeScene.Grids[0];
					MyGridPlacer.UpdateGridLCS(entity, grid);
				}
			}
		}

		/// <summary>
		/// Gives a grid a local coordinate system when its building component allows one. An
		/// existing system aligned with the grid's transform and matching its size is reused;
		/// otherwise a new system is created at the grid's transform.
		/// </summary>
		public static void UpdateGridLCS(MyEntity grid, MyGridDataComponent gridData)
		{
			long coordSystemId = 0L;
			if (grid.Get<MyGridBuildingComponent>().CanCreateLCS())
			{
				MatrixD worldMatrix = grid.WorldMatrix;
				if (!MyCoordinateSystem.Static.IsTransformAlignedToAnyLCS(ref worldMatrix, (double)gridData.Size, ref coordSystemId))
				{
					MatrixD gridWorldMatrix = grid.WorldMatrix;
					MyTransformD transformation = new MyTransformD(ref gridWorldMatrix);
					coordSystemId = MyCoordinateSystem.Static.CreateCoordSys(transformation, gridData.Size, 0L, true).Id;
				}
				// A grid already in the scene is registered with the system at once; a grid not
				// yet in the scene only stores the id on its grid data.
				if (grid.InScene)
				{
					MyCoordinateSystem.Static.RegisterCubeGrid(grid, coordSystemId);
					return;
				}
				gridData.SetCoordSystem(coordSystemId);
			}
		}

		/// <summary>
		/// Loads each pasted scene whole and collects every loaded grid into one merge scene per
		/// source scene. Static grids get a coordinate system, and OnGridPlaced reports the loaded
		/// entities.
		/// </summary>
		private void ProcessPasting(MyBuildServerRequest buildRequest, long builderIdentityId, bool buildWithMinimumIntegrity, List<MyObjectBuilder_Scene> toAdd, List<MergeScene> createdScenes)
		{
			List<MyEntity> loadedEntities = new List<MyEntity>();
			bool isStatic = true;
			MyEntity parent;
			if (buildRequest.ParentRelativeEntId != null && base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out parent))
			{
				isStatic = parent.Physics.IsStatic;
			}
			using (List<MyObjectBuilder_Scene>.Enumerator sceneEnumerator = toAdd.GetEnumerator())
			{
				while (sceneEnumerator.MoveNext())
				{
					MyObjectBuilder_Scene sceneToAdd = sceneEnumerator.Current;
					base.Scene.RemapObject(sceneToAdd);
					MyGridPlacer.MergeScene mergeScene = new MyGridPlacer.MergeScene
					{
						Grids = new List<MyGridDataComponent>()
					};
					base.Scene.Load(sceneToAdd, loadedEntities, null);
					using (List<MyEntity>.Enumerator entityEnumerator = loadedEntities.GetEnumerator())
					{
						while (entityEnumerator.MoveNext())
						{
							MyEntity loadedEntity = entityEnumerator.Current;
							MyGridDataComponent loadedGridData;
							if (loadedEntity.Components.TryGet<MyGridDataComponent>(out loadedGridData))
							{
								// Each loaded grid is post-processed for the builder, and only
								// grids whose rigid body is static get a coordinate system.
								PostProcessGrid(base.Scene, loadedEntity, builderIdentityId, buildWithMinimumIntegrity, isStatic);
								MyGridRigidBodyComponent rigidBody = loadedEntity.Components.Get<MyGridRigidBodyComponent>();
								if (rigidBody != null && rigidBody.IsStatic)
								{
									MyGridPlacer.UpdateGridLCS(loadedEntity, loadedGridData);
								}
								mergeScene.Grids.Add(loadedGridData);
							}
						}
					}
					// A scene that loaded no grids adds no merge scene.
					if (mergeScene.Grids.Count > 0)
					{
						createdScenes.Add(mergeScene);
					}
					MyIdentity identity = MyIdentities.Static.GetIdentity(builderIdentityId);
					GridPlaced onGridPlaced = OnGridPlaced;
					if (onGridPlaced != null)
					{
						// The event receives the identity's controlled entity, or null for an
						// unknown identity, along with the entities loaded from this scene only.
						onGridPlaced((identity != null) ? identity.ControlledEntity : null, loadedEntities);
					}
					// The list is reused for every scene, so clearing it keeps one scene's
					// entities out of the next scene's report.
					loadedEntities.Clear();
				}
			}
		}
	}
}
