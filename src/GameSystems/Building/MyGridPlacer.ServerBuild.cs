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
		[Event(null, 1182)]
		[Reliable]
		[Server]
		public void Server_BuildRequest(MyBuildServerRequest buildRequest)
		{
			List<BlockId> createdBlocks = PoolManager.Get<List<BlockId>>();
			List<MyGridDataComponent> createdGrids = PoolManager.Get<List<MyGridDataComponent>>();
			ServerResponseReason? serverResponseReason = new ServerResponseReason?();
			try
			{
				bool anyConverted = false;
				bool anyUnconverted = false;
				List<MyObjectBuilder_Scene> convertedScenes = PoolManager.Get<List<MyObjectBuilder_Scene>>();
				foreach (MyObjectBuilder_Scene myObjectBuilder_Scene in buildRequest.Scenes)
				{
					MyObjectBuilder_SurvivalBlueprintBuildingGroup myObjectBuilder_SurvivalBlueprintBuildingGroup = myObjectBuilder_Scene.Groups.ElementAtOrDefault(0) as MyObjectBuilder_SurvivalBlueprintBuildingGroup;
					if (myObjectBuilder_SurvivalBlueprintBuildingGroup == null || !myObjectBuilder_SurvivalBlueprintBuildingGroup.NeedsConverting)
					{
						convertedScenes.Add(myObjectBuilder_Scene);
						anyUnconverted = true;
					}
					else
					{
						myObjectBuilder_Scene.Groups.Remove(myObjectBuilder_SurvivalBlueprintBuildingGroup);
						MyObjectBuilder_Scene item = MyBlueprintConverter.ConvertToBlueprintGridsServerSide(myObjectBuilder_Scene, myObjectBuilder_SurvivalBlueprintBuildingGroup.ControlBlockId, myObjectBuilder_SurvivalBlueprintBuildingGroup.Descriptor, myObjectBuilder_SurvivalBlueprintBuildingGroup.OwnerIdentityId);
						// A scene that cannot be converted fails the whole request.
						if (item == null)
						{
							PoolManager.Return(ref convertedScenes);
							return;
						}
						convertedScenes.Add(item);
						anyConverted = true;
					}
				}
				buildRequest.Scenes.Clear();
				buildRequest.Scenes.AddRange(convertedScenes);
				PoolManager.Return(ref convertedScenes);
				MyEntity myCharacter = null;
				long identityId;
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
				if (!buildRequest.Pasting)
				{
					if (myCharacter == null)
					{
						return;
					}
					bool freeBuilding = true;
					MyObjectBuilder_MedievalSessionSettings myObjectBuilder_MedievalSessionSettings = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
					if (myObjectBuilder_MedievalSessionSettings != null && myObjectBuilder_MedievalSessionSettings.BuildingRequiresResources && !isAdmin)
					{
						freeBuilding = false;
					}
					if (!freeBuilding)
					{
						toAdd = new List<MyObjectBuilder_Scene>();
						foreach (MyObjectBuilder_Scene requestedScene in buildRequest.Scenes)
						{
							MyObjectBuilder_GridDataComponent myObjectBuilder_GridDataComponent = null;
							using (List<MyObjectBuilder_EntityComponent>.Enumerator enumerator3 = requestedScene.Entities[0].ComponentContainer.Components.GetEnumerator())
							{
								while (enumerator3.MoveNext())
								{
									if (enumerator3.Current is MyObjectBuilder_GridDataComponent)
									{
										myObjectBuilder_GridDataComponent = (enumerator3.Current as MyObjectBuilder_GridDataComponent);
										break;
									}
								}
							}
							foreach (MyObjectBuilder_EntityBase myObjectBuilder_EntityBase in requestedScene.Entities)
							{
								if (!IsPermissionsValid(identityId, requestedScene.Entities[0].PositionAndOrientation.Value.Position, new MyDefinitionId?(myObjectBuilder_GridDataComponent.Blocks[0].DefinitionId)))
								{
									return;
								}
							}
							if (myObjectBuilder_GridDataComponent != null)
							{
								if (!myCharacter.Components.GetComponents<MyInventoryBase>().Any<MyInventoryBase>())
								{
									return;
								}
								IEnumerable<MyInventoryBase> availableInventories = myCharacter.Components.GetComponents<MyInventoryBase>();
								MyBlockRequirements.ItemAndAmount itemAmount;
								bool isGenerated;
								MyBlockRequirements.GetRequiredConstructionItem(myObjectBuilder_GridDataComponent.Blocks[0].DefinitionId, out itemAmount, out isGenerated);
								generatedNotStone |= isGenerated;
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
					if ((!anyConverted || anyUnconverted) && !MySession.Static.Settings.EnableCopyPaste && !isAdmin)
					{
						return;
					}
					bool checkSize = anyConverted;
					BoundingBoxD blueprintSize = MyBlueprintConverter.GetBlueprintSize(buildRequest.Scenes, ref checkSize);
					if (checkSize && !isAdmin)
					{
						MyPlanetAreasComponent myPlanetAreasComponent = MyGamePruningStructureSandbox.GetClosestPlanet(blueprintSize.Center)?.Get<MyPlanetAreasComponent>();
						if (myPlanetAreasComponent != null && blueprintSize.Size.Max() > (double)myPlanetAreasComponent.ApproximateSectorSize * 0.8)
						{
							serverResponseReason = new ServerResponseReason?(ServerResponseReason.PastingFailedTooBig);
							return;
						}
					}
				}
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
				if (mergeScenes.Count == 0)
				{
					PoolManager.Return(ref createdBlocks);
					PoolManager.Return(ref mergeScenes);
				}
				else
				{
					ProfilerShort.Begin("Grid Placer - Determine Grid Merges", 0f);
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
				MyBuildServerResponse myBuildServerResponse = default(MyBuildServerResponse);
				MyBuildServerResponse arg = myBuildServerResponse;
				List<MyGridDataComponent> grids = createdGrids;
				ulong[] entityIds;
				if (grids == null)
				{
					entityIds = null;
				}
				else
				{
					IEnumerable<ulong> entityIdQuery = from x in grids
					select (ulong)x.Entity.Id.Value;
					entityIds = ((entityIdQuery != null) ? entityIdQuery.ToArray<ulong>() : null);
				}
				arg.EntityIds = entityIds;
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
				arg.BlockIds = blockIds;
				arg.RefNum = buildRequest.RefNum;
				arg.Reason = serverResponseReason.Value;
				if (MyEventContext.Current.IsLocallyInvoked)
				{
					Client_BuildRequestResponse(arg);
				}
				else
				{
					MyMultiplayer.RaiseStaticEvent<MyBuildServerResponse>((IMyEventOwner e) => Client_BuildRequestResponse, arg, MyEventContext.Current.Sender);
				}
				PoolManager.Return(ref createdBlocks);
				PoolManager.Return(ref createdGrids);
			}
		}

		private void UpdatePosToWorld(in MyBuildServerRequest buildRequest, List<MyObjectBuilder_Scene> toAdd)
		{
			MyEntity myEntity;
			if (!base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out myEntity))
			{
				return;
			}
			MatrixD worldMatrix = myEntity.PositionComp.WorldMatrix;
			using (List<MyObjectBuilder_Scene>.Enumerator enumerator = toAdd.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MyObjectBuilder_Scene myObjectBuilder_Scene = enumerator.Current;
					using (List<MyObjectBuilder_EntityBase>.Enumerator enumerator2 = myObjectBuilder_Scene.Entities.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							MyObjectBuilder_EntityBase myObjectBuilder_EntityBase = enumerator2.Current;
							MyPositionAndOrientation? positionAndOrientation = myObjectBuilder_EntityBase.PositionAndOrientation;
							Vector3D localPosition = positionAndOrientation.Value.Position;
							Vector3D position = Vector3D.Transform(ref localPosition, ref worldMatrix);
							Vector3D forward = Vector3D.TransformNormal((Vector3)positionAndOrientation.Value.Forward, worldMatrix);
							Vector3D up = Vector3D.TransformNormal((Vector3)positionAndOrientation.Value.Up, worldMatrix);
							myObjectBuilder_EntityBase.PositionAndOrientation = new MyPositionAndOrientation?(new MyPositionAndOrientation(position, (Vector3)forward, (Vector3)up));
						}
					}
				}
			}
		}

		private void ProcessBlockPlacement(MyBuildServerRequest buildRequest, MyEntity builderEntity, long builderIdentityId, bool buildWithMinimumIntegrity, List<MyObjectBuilder_Scene> toAdd, List<MergeScene> createdScenes, List<BlockId> createdBlocks = null)
		{
			bool anyLargeCreated = false;
			bool isStatic = true;
			MyEntity parent;
			if (buildRequest.ParentRelativeEntId != null && base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out parent))
			{
				isStatic = parent.Physics.IsStatic;
			}
			using (List<MyObjectBuilder_Scene>.Enumerator enumerator = toAdd.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MyObjectBuilder_Scene myObjectBuilder_Scene = enumerator.Current;
					base.Scene.RemapObject(myObjectBuilder_Scene);
					MyObjectBuilder_EntityBase myObjectBuilder_EntityBase = myObjectBuilder_Scene.Entities[0];
					MyObjectBuilder_GridDataComponent component = myObjectBuilder_EntityBase.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>();
					MyContainerDefinition myContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(myObjectBuilder_EntityBase.GetId());
					MyGridDataComponentDefinition myGridDataComponentDefinition = null;
					foreach (MyContainerDefinition.Component containerComponent in myContainerDefinition.Components)
					{
						MyGridDataComponentDefinition gridDataDefinition = containerComponent.Definition as MyGridDataComponentDefinition;
						if (gridDataDefinition != null)
						{
							myGridDataComponentDefinition = gridDataDefinition;
							break;
						}
					}
					if (myGridDataComponentDefinition != null)
					{
						MyGridFamilyDefinition myGridFamilyDefinition;
						if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(myGridDataComponentDefinition.Id, out myGridFamilyDefinition))
						{
							MyLog.Default.Error("Grid Family does not exist. Cant create grid for type {0}", new object[]
							{
								component.GetId()
							});
						}
						else
						{
							MyEntity myEntity = base.Scene.CreateEntity(myGridFamilyDefinition.FinalGridDefinitionId, null);
							MatrixD worldMatrix = MatrixD.CreateWorld(myObjectBuilder_EntityBase.PositionAndOrientation.Value.Position, myObjectBuilder_EntityBase.PositionAndOrientation.Value.Forward, myObjectBuilder_EntityBase.PositionAndOrientation.Value.Up);
							myEntity.PositionComp.SetWorldMatrix(worldMatrix, null, false);
							MyGridDataComponent myGridDataComponent = myEntity.Get<MyGridDataComponent>();
							foreach (MyObjectBuilder_Block myObjectBuilder_Block in component.Blocks)
							{
								MyBlock myBlock = MyObjectFactoryExtensions.CreateAndDeserialize<MyBlockTypeAttribute, MyBlock>(MyBlock.Factory, myObjectBuilder_Block);
								MyAdditionalBlocksGeneratorComponent myAdditionalBlocksGeneratorComponent = myEntity.Get<MyAdditionalBlocksGeneratorComponent>();
								if (myAdditionalBlocksGeneratorComponent != null)
								{
									myAdditionalBlocksGeneratorComponent.SuspendGeneration();
								}
								myGridDataComponent.AddBlock(myBlock, false);
								if (createdBlocks != null)
								{
									createdBlocks.Add(myBlock.Id);
								}
								if (myAdditionalBlocksGeneratorComponent != null)
								{
									myAdditionalBlocksGeneratorComponent.ResumeGeneration();
								}
							}
							MyEntity smallToLargeEntity;
							if (buildRequest.SmallToLargeId == null || (base.Scene.TryGetEntity((EntityId)buildRequest.SmallToLargeId.Value, out smallToLargeEntity) && smallToLargeEntity.Get<MyGridDataComponent>() != null && myGridDataComponent != null))
							{
								anyLargeCreated |= PostProcessGrid(base.Scene, myEntity, builderIdentityId, buildWithMinimumIntegrity, isStatic);
								MyGridDataComponent placedGrid = myEntity.Get<MyGridDataComponent>();
								createdScenes.Add(new MergeScene(placedGrid));
								MyGridHierarchyComponent myGridHierarchyComponent = myEntity.Get<MyGridHierarchyComponent>();
								if (myGridHierarchyComponent != null)
								{
									MyBlock firstBlock = placedGrid.GetFirstBlock();
									if (firstBlock != null)
									{
										MyEntity blockEntity = myGridHierarchyComponent.GetBlockEntity(firstBlock.Id);
										if (blockEntity != null)
										{
											MyMechanicalSubBlockComponent myMechanicalSubBlockComponent = blockEntity.Get<MyMechanicalSubBlockComponent>();
											if (myMechanicalSubBlockComponent != null)
											{
												MyPhysicsConstraintGroup group = myMechanicalSubBlockComponent.GetGroup<MyPhysicsConstraintGroup>();
												if (group != null)
												{
													foreach (MyPhysicsComponentBase myPhysicsComponentBase in group.ParentEntities)
													{
														MyGridDataComponent connectedGrid = myPhysicsComponentBase.Entity.Get<MyGridDataComponent>();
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
									foreach (MyObjectBuilder_Block placedBlock in component.Blocks)
									{
										OnBlockPlaced.Invoke(builderEntity, placedBlock.DefinitionId);
									}
								}
							}
						}
					}
				}
			}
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

		public static void UpdateGridLCS(MyEntity grid, MyGridDataComponent gridData)
		{
			long coordSystemId = 0L;
			if (grid.Get<MyGridBuildingComponent>().CanCreateLCS())
			{
				MatrixD worldMatrix = grid.WorldMatrix;
				if (!MyCoordinateSystem.Static.IsTransformAlignedToAnyLCS(ref worldMatrix, (double)gridData.Size, ref coordSystemId))
				{
					MatrixD worldMatrix2 = grid.WorldMatrix;
					MyTransformD transformation = new MyTransformD(ref worldMatrix2);
					coordSystemId = MyCoordinateSystem.Static.CreateCoordSys(transformation, gridData.Size, 0L, true).Id;
				}
				if (grid.InScene)
				{
					MyCoordinateSystem.Static.RegisterCubeGrid(grid, coordSystemId);
					return;
				}
				gridData.SetCoordSystem(coordSystemId);
			}
		}

		private void ProcessPasting(MyBuildServerRequest buildRequest, long builderIdentityId, bool buildWithMinimumIntegrity, List<MyObjectBuilder_Scene> toAdd, List<MergeScene> createdScenes)
		{
			List<MyEntity> loadedEntities = new List<MyEntity>();
			bool isStatic = true;
			MyEntity parent;
			if (buildRequest.ParentRelativeEntId != null && base.Scene.TryGetEntity(buildRequest.ParentRelativeEntId.Value, out parent))
			{
				isStatic = parent.Physics.IsStatic;
			}
			using (List<MyObjectBuilder_Scene>.Enumerator enumerator = toAdd.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MyObjectBuilder_Scene myObjectBuilder_Scene = enumerator.Current;
					base.Scene.RemapObject(myObjectBuilder_Scene);
					MyGridPlacer.MergeScene mergeScene = new MyGridPlacer.MergeScene
					{
						Grids = new List<MyGridDataComponent>()
					};
					base.Scene.Load(myObjectBuilder_Scene, loadedEntities, null);
					using (List<MyEntity>.Enumerator enumerator2 = loadedEntities.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							MyEntity myEntity = enumerator2.Current;
							MyGridDataComponent myGridDataComponent;
							if (myEntity.Components.TryGet<MyGridDataComponent>(out myGridDataComponent))
							{
								PostProcessGrid(base.Scene, myEntity, builderIdentityId, buildWithMinimumIntegrity, isStatic);
								MyGridRigidBodyComponent myGridRigidBodyComponent = myEntity.Components.Get<MyGridRigidBodyComponent>();
								if (myGridRigidBodyComponent != null && myGridRigidBodyComponent.IsStatic)
								{
									MyGridPlacer.UpdateGridLCS(myEntity, myGridDataComponent);
								}
								mergeScene.Grids.Add(myGridDataComponent);
							}
						}
					}
					if (mergeScene.Grids.Count > 0)
					{
						createdScenes.Add(mergeScene);
					}
					MyIdentity identity = MyIdentities.Static.GetIdentity(builderIdentityId);
					GridPlaced onGridPlaced = OnGridPlaced;
					if (onGridPlaced != null)
					{
						onGridPlaced((identity != null) ? identity.ControlledEntity : null, loadedEntities);
					}
					loadedEntities.Clear();
				}
			}
		}
	}
}
