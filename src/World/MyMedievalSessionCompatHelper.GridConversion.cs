using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Medieval.Definitions.Components.Block;
using Medieval.ObjectBuilders.Blocks;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Components.Grid.StructuralIntegrityClassic;
using Medieval.ObjectBuilders.Components.Mechanical;
using ObjectBuilders.Components;
using Sandbox.Game.World;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Components.Grid;
using VRage.ObjectBuilders.Components.Physics;
using VRage.ObjectBuilders.Scene;
using VRage.Scene;
using VRageMath;

namespace Medieval.World
{
	public partial class MyMedievalSessionCompatHelper : MySessionCompatHelper
	{
		private void FixBlockColorMask (MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_CubeBlock item in IterateAllBlocks (sector)) {
				// Colour masks are reset to the default on the block and on its model component.
				item.ColorMaskHSV = default (SerializableVector3);
				if (item.ComponentContainer != null) {
					MyObjectBuilder_ModelComponent myObjectBuilder_ModelComponent = item.ComponentContainer.Components.FirstOrDefault ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_ModelComponent) as MyObjectBuilder_ModelComponent;
					if (myObjectBuilder_ModelComponent != null) {
						myObjectBuilder_ModelComponent.ColorMask = default (SerializableVector3);
					}
				}
			}
		}

		public override void CheckAndFixScene (MyObjectBuilder_Scene subScene, Version version)
		{
			if (version >= m_gridRefactorAndWorldChunking) {
				return;
			}
			for (int i = 0; i < subScene.Entities.Count; i++) {
				MyObjectBuilder_CubeGrid myObjectBuilder_CubeGrid = subScene.Entities [i] as MyObjectBuilder_CubeGrid;
				if (myObjectBuilder_CubeGrid != null) {
					// Block, component and inventory fixes run on the legacy grid first, because
					// ConvertPrefab_0_7 later replaces the grid with a new entity.
					FixBlocks_0_6_0 (myObjectBuilder_CubeGrid);
					RemoveLegacyComponents (myObjectBuilder_CubeGrid);
					foreach (MyObjectBuilder_Inventory item in FindInventories (myObjectBuilder_CubeGrid)) {
						FixInventory_0_6_0 (item);
					}
				}
			}
			// Always true here, because the early return above already handles newer versions.
			// Rope drums are fixed before any grid is converted, while the legacy grid objects
			// still exist.
			if (version < m_gridRefactorAndWorldChunking) {
				FixRopeDrums (subScene.Entities);
				ConvertPrefab_0_7 (subScene);
			}
		}

		public virtual void ConvertPrefab_0_7 (MyObjectBuilder_Scene scene)
		{
			// Runs backwards and replaces each slot in place, so the list is never resized during
			// the loop and every index keeps pointing at the same entity.
			for (int num = scene.Entities.Count - 1; num >= 0; num--) {
				MyObjectBuilder_CubeGrid legacyGrid;
				if ((legacyGrid = (scene.Entities [num] as MyObjectBuilder_CubeGrid)) != null) {
					MyObjectBuilder_EntityBase myObjectBuilder_EntityBase = ConvertGrid_0_7 (legacyGrid);
					// ConvertGrid_0_7 always adds a rigid body component. Scene entities drop it
					// here, so prefabs carry no rigid body while grids converted another way keep
					// it.
					MyObjectBuilder_GridRigidBodyComponent component = myObjectBuilder_EntityBase.ComponentContainer.GetComponent<MyObjectBuilder_GridRigidBodyComponent> ();
					myObjectBuilder_EntityBase.ComponentContainer.Components.Remove (component);
					scene.Entities [num] = myObjectBuilder_EntityBase;
				}
			}
		}

		protected virtual MyObjectBuilder_EntityBase ConvertGrid_0_7 (MyObjectBuilder_CubeGrid gridToConvert)
		{
			// The block count only sizes the lists up front. Compound children and dropped blocks
			// make the final counts differ from it.
			int count = gridToConvert.CubeBlocks.Count;
			MyObjectBuilder_EntityBase myObjectBuilder_EntityBase = new MyObjectBuilder_EntityBase {
				ComponentContainer = new MyObjectBuilder_ComponentContainer (),
				SubtypeName = ((gridToConvert.GridSizeEnum == MyCubeSize.Large) ? "LargeGrid" : "SmallGrid"),
				EntityId = gridToConvert.EntityId,
				PersistentFlags = gridToConvert.PersistentFlags,
				EntityDefinitionId = gridToConvert.EntityDefinitionId,
				Name = gridToConvert.Name
			};
			MyObjectBuilder_GridDataComponent myObjectBuilder_GridDataComponent = new MyObjectBuilder_GridDataComponent {
				Blocks = new List<MyObjectBuilder_Block> (count),
				CoordinateSystem = gridToConvert.LocalCoordSys
			};
			MyObjectBuilder_GridHierarchyComponent myObjectBuilder_GridHierarchyComponent = new MyObjectBuilder_GridHierarchyComponent {
				BlockToEntityMap = new MySerializableList<MyObjectBuilder_GridHierarchyComponent.BlockToEntity> (count)
			};
			MyObjectBuilder_GridConnectivityComponent myObjectBuilder_GridConnectivityComponent = new MyObjectBuilder_GridConnectivityComponent ();
			MyObjectBuilder_GridBlockFracturingComponent myObjectBuilder_GridBlockFracturingComponent = new MyObjectBuilder_GridBlockFracturingComponent ();
			MyObjectBuilder_GridDestructionComponent myObjectBuilder_GridDestructionComponent = new MyObjectBuilder_GridDestructionComponent ();
			MyObjectBuilder_GridBuildingComponent myObjectBuilder_GridBuildingComponent = new MyObjectBuilder_GridBuildingComponent {
				StoredStates = new List<MyObjectBuilder_GridBuildingComponent.StoredState> (count)
			};
			Dictionary<int, Vector3I> multiblocksData = new Dictionary<int, Vector3I> ();
			GatherMultiblocksData_0_7 (gridToConvert.CubeBlocks, multiblocksData);
			ConvertBlocks_0_7 (gridToConvert.CubeBlocks, myObjectBuilder_GridDataComponent, myObjectBuilder_GridHierarchyComponent, myObjectBuilder_GridBuildingComponent, multiblocksData);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridDataComponent);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridHierarchyComponent);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridSIComponentClassic ());
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridConnectivityComponent);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridBuildingComponent);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridBlockFracturingComponent);
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (myObjectBuilder_GridDestructionComponent);
			if (gridToConvert.PositionAndOrientation.HasValue) {
				MyPositionAndOrientation value = gridToConvert.PositionAndOrientation.Value;
				// Anchors the world matrix on the saved position, forward and up so the half-cell
				// offset below is turned into grid space.
				MatrixD m = MatrixD.CreateWorld (value.Position, (Vector3)value.Forward, (Vector3)value.Up);
				// Cell edge length per grid size: 2.5 for large grids and 0.25 for small grids.
				float num = (gridToConvert.GridSizeEnum == MyCubeSize.Large) ? 2.5f : 0.25f;
				// Half a cell along each axis. Old grids stored the centre of the origin cell and
				// the new layout expects its corner, so a large grid shifts by (1.25, 1.25, 1.25)
				// before rotation.
				Vector3D vector3D = new Vector3D ((double)num * 0.5);
				vector3D = Vector3D.TransformNormal (vector3D, ref m);
				value.Position -= vector3D;
				myObjectBuilder_EntityBase.PositionAndOrientation = value;
			}
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridRigidBodyComponent {
				IsStatic = gridToConvert.IsStatic
			});
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridPhysicsShapeComponent ());
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridSmallLargeComponent {
				BlockToBlockConnections = new List<ObBlockConnectionData> (),
				NeedCompat = true
			});
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridVoxelSupportComponent {
				BlocksInVoxel = new List<ulong> (),
				NeedCompat = true
			});
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_AdditionalBlocksGeneratorComponent {
				NeedsCompat = true
			});
			myObjectBuilder_EntityBase.ComponentContainer.AddComponent (new MyObjectBuilder_GridTerrainDamageComponent {
				Regenerate = false
			});
			return myObjectBuilder_EntityBase;
		}

		private void GatherMultiblocksData_0_7 (List<MyObjectBuilder_CubeBlock> blocks, Dictionary<int, Vector3I> multiblocksData)
		{
			foreach (MyObjectBuilder_CubeBlock block in blocks) {
				MyObjectBuilder_CompoundCubeBlock myObjectBuilder_CompoundCubeBlock;
				if ((myObjectBuilder_CompoundCubeBlock = (block as MyObjectBuilder_CompoundCubeBlock)) != null) {
					foreach (MyObjectBuilder_CubeBlock block2 in myObjectBuilder_CompoundCubeBlock.Blocks) {
						GatherMultblockData_0_7 (block2, multiblocksData);
					}
				} else {
					GatherMultblockData_0_7 (block, multiblocksData);
				}
			}
		}

		private void GatherMultblockData_0_7 (MyObjectBuilder_CubeBlock block, Dictionary<int, Vector3I> multiblocksData)
		{
			// An id of zero marks a block outside any multiblock, and such blocks are not tracked.
			if (block.MultiBlockId == 0) {
				return;
			}
			Vector3I value;
			if (!multiblocksData.TryGetValue (block.MultiBlockId, out value)) {
				// Records the component-wise minimum over all parts sharing a MultiBlockId, so the
				// corner is correct whichever part is listed first.
				multiblocksData.Add (block.MultiBlockId, (Vector3I)block.Min);
			} else {
				multiblocksData [block.MultiBlockId] = Vector3I.Min (value, (Vector3I)block.Min);
			}
		}

		protected void ConvertBlocks_0_7 (List<MyObjectBuilder_CubeBlock> blocks, MyObjectBuilder_GridDataComponent gridData, MyObjectBuilder_GridHierarchyComponent gridHierarchy, MyObjectBuilder_GridBuildingComponent gridBuilding, Dictionary<int, Vector3I> multiblocksData)
		{
			foreach (MyObjectBuilder_CubeBlock block in blocks) {
				MyObjectBuilder_CompoundCubeBlock myObjectBuilder_CompoundCubeBlock;
				if ((myObjectBuilder_CompoundCubeBlock = (block as MyObjectBuilder_CompoundCubeBlock)) != null) {
					// Compound blocks are flattened, and their children join the same grid lists
					// as top-level blocks.
					ConvertBlocks_0_7 (myObjectBuilder_CompoundCubeBlock.Blocks, gridData, gridHierarchy, gridBuilding, multiblocksData);
					continue;
				}
				MyObjectBuilder_Block newBlock;
				MyObjectBuilder_EntityBase entity;
				if (ConvertBlock_0_7 (block, out newBlock, out entity, multiblocksData)) {
					gridData.Blocks.Add (newBlock);
					if (entity != null) {
						gridHierarchy.BlockToEntityMap.Add (new MyObjectBuilder_GridHierarchyComponent.BlockToEntity {
							BlockId = newBlock.Id,
							Entity = entity
						});
					}
					MyBuildableBlockDefinition definition;
					// A building state is stored only for buildable definitions. Other blocks keep
					// their block entry but no integrity data.
					if (MyDefinitionManager.TryGet (newBlock.DefinitionId, out definition)) {
						gridBuilding.StoredStates.Add (new MyObjectBuilder_GridBuildingComponent.StoredState {
							BlockId = newBlock.Id,
							ActualIntegrity = (uint)((float)block.IntegrityPercent * (float)definition.MaxIntegrity),
							BuildIntegrity = (uint)((float)block.BuildPercent * (float)definition.MaxIntegrity),
							MaxIntegrity = definition.MaxIntegrity
						});
					}
				}
			}
		}

		private bool ConvertBlock_0_7 (MyObjectBuilder_CubeBlock legacyBlock, out MyObjectBuilder_Block newBlock, out MyObjectBuilder_EntityBase entity, Dictionary<int, Vector3I> multiblocksData)
		{
			MyDefinitionId id = legacyBlock.GetId ();
			// Blocks whose subtype contains "Generated" are dropped. The grid is given an
			// AdditionalBlocksGenerator component with NeedsCompat set.
			if (id.SubtypeName.Contains ("Generated")) {
				newBlock = null;
				entity = null;
				return false;
			}
			SerializableDefinitionId serializableDefinitionId = new SerializableDefinitionId (typeof(MyObjectBuilder_Block), id.SubtypeName);
			SerializableDefinitionId? legacyMultiblockId = null;
			if (legacyBlock.MultiBlockId != 0) {
				legacyMultiblockId = legacyBlock.MultiBlockDefinition;
			}
			// The legacy subtype is kept as a plain block id when it exists. Multiblock parts are
			// always mapped, because a part's own subtype is not the merged block.
			if (!MyDefinitionManager.Contains<MyBlockDefinition> (serializableDefinitionId) || legacyBlock.MultiBlockId != 0) {
				MyDefinitionId value;
				if (legacyBlock.MultiBlockId == 0 && m_blockReplacement.TryGetValue (id, out value)) {
					serializableDefinitionId = value;
				} else if (legacyBlock.MultiBlockId != 0 && m_multiBlockReplacement.TryGetValue (new MyMultiblockDefIdCompat ((MyDefinitionId)legacyMultiblockId.Value, id), out value)) {
					serializableDefinitionId = value;
				}
				// If no replacement resolves, the original typed id is tried. When that also has
				// no definition, the block is discarded rather than loaded with an unknown
				// definition.
				if (!MyDefinitionManager.Contains<MyBlockDefinition> (serializableDefinitionId)) {
					if (!MyDefinitionManager.Contains<MyBlockDefinition> (id)) {
						newBlock = null;
						entity = null;
						return false;
					}
					serializableDefinitionId = id;
				}
			}
			Vector3I vector3I = (Vector3I)legacyBlock.Min;
			if (legacyBlock.MultiBlockId != 0) {
				// Only the first part of a multiblock that reaches this point takes the stored
				// minimum and removes the entry. Later parts find no entry and are dropped, so
				// each multiblock becomes one block placed at the smallest corner of all its
				// parts.
				if (multiblocksData.TryGetValue (legacyBlock.MultiBlockId, out vector3I)) {
					multiblocksData.Remove (legacyBlock.MultiBlockId);
				} else {
					newBlock = null;
					entity = null;
					return false;
				}
			}
			newBlock = new MyObjectBuilder_Block {
				Id = (ulong)legacyBlock.EntityId,
				DefinitionId = serializableDefinitionId,
				Orientation = legacyBlock.BlockOrientation,
				Min = (SerializableVector3I)vector3I
			};
			// These component types are stripped before the container is handed to the new block
			// entity.
			legacyBlock.ComponentContainer?.Components.RemoveAll ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_TorsionSpringComponent);
			legacyBlock.ComponentContainer?.Components.RemoveAll ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_RespawnComponent);
			MyContainerDefinition value2;
			// Only definitions with a container definition get an attached entity. Any other block
			// is converted with a null entity and left out of the hierarchy map.
			if (MyDefinitionManager.TryGet (serializableDefinitionId, out value2)) {
				entity = new MyObjectBuilder_EntityBase {
					ComponentContainer = legacyBlock.ComponentContainer,
					EntityId = legacyBlock.EntityId,
					EntityDefinitionId = serializableDefinitionId
				};
				MyObjectBuilder_MechanicalTransferBlock myObjectBuilder_MechanicalTransferBlock = legacyBlock as MyObjectBuilder_MechanicalTransferBlock;
				if (myObjectBuilder_MechanicalTransferBlock != null && myObjectBuilder_MechanicalTransferBlock.SubBlocks != null) {
					MyMechanicalSubBlockComponentDefinition subBlockConstraint = GetSubBlockConstraint (value2);
					if (subBlockConstraint == null) {
						// Without a constraint attachment definition the sub-block links are
						// skipped, but the block itself is still converted.
						return true;
					}
					MyObjectBuilder_MechanicalSubBlockComponent myObjectBuilder_MechanicalSubBlockComponent = new MyObjectBuilder_MechanicalSubBlockComponent ();
					MyObjectBuilder_CubeBlock.MySubBlockId[] subBlocks = myObjectBuilder_MechanicalTransferBlock.SubBlocks;
					for (int i = 0; i < subBlocks.Length; i++) {
						MyObjectBuilder_CubeBlock.MySubBlockId mySubBlockId = subBlocks [i];
						string text = "subblock_" + mySubBlockId.SubGridName;
						// Only sub-grid names declared on the constraint definition are kept, each
						// under the "subblock_" prefix.
						if (subBlockConstraint.SubBlocks.ContainsKey (text)) {
							myObjectBuilder_MechanicalSubBlockComponent.CompatList.Add (new MyObjectBuilder_MechanicalSubBlockComponent.Compat (text, mySubBlockId));
						}
					}
					if (myObjectBuilder_MechanicalSubBlockComponent.CompatList.Count > 0) {
						// The legacy block may have had no component container, so one is created
						// before the compat component is attached.
						if (entity.ComponentContainer == null) {
							entity.ComponentContainer = new MyObjectBuilder_ComponentContainer ();
						}
						entity.ComponentContainer.AddComponent (myObjectBuilder_MechanicalSubBlockComponent);
					}
				}
			} else {
				entity = null;
			}
			return true;
		}

		private MyMechanicalSubBlockComponentDefinition GetSubBlockConstraint (MyContainerDefinition container)
		{
			// The first container component that can be assigned to a constraint attachment is
			// taken as the sub-block definition.
			MyContainerDefinition.Component component = container.Components.FirstOrDefault ((MyContainerDefinition.Component x) => typeof(MyObjectBuilder_ConstraintAttachmentComponent).IsAssignableFrom (x.Type));
			if (component == null) {
				return null;
			}
			return MyDefinitionManager.Get<MyMechanicalSubBlockComponentDefinition> (new MyDefinitionId (component.Type, component.Subtype));
		}

		private IEnumerable<MyObjectBuilder_Inventory> IterateAllInventories (MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_EntityBase sectorObject in sector.SectorObjects) {
				foreach (MyObjectBuilder_Inventory item in FindInventories (sectorObject)) {
					yield return item;
				}
			}
		}

		private IEnumerable<MyObjectBuilder_Inventory> FindInventories (MyObjectBuilder_Base baseOb)
		{
			// Legacy grids hold their inventories in block containers, and compound blocks are
			// searched one level down.
			MyObjectBuilder_CubeGrid g = baseOb as MyObjectBuilder_CubeGrid;
			if (g != null) {
				foreach (MyObjectBuilder_CubeBlock cubeBlock in g.CubeBlocks) {
					MyObjectBuilder_CompoundCubeBlock myObjectBuilder_CompoundCubeBlock = cubeBlock as MyObjectBuilder_CompoundCubeBlock;
					if (myObjectBuilder_CompoundCubeBlock != null) {
						foreach (MyObjectBuilder_CubeBlock block in myObjectBuilder_CompoundCubeBlock.Blocks) {
							if (block.ComponentContainer != null && block.ComponentContainer.Components != null) {
								foreach (MyObjectBuilder_EntityComponent component in block.ComponentContainer.Components) {
									MyObjectBuilder_Inventory myObjectBuilder_Inventory = component as MyObjectBuilder_Inventory;
									if (myObjectBuilder_Inventory != null) {
										yield return myObjectBuilder_Inventory;
									}
								}
							}
						}
					} else if (cubeBlock.ComponentContainer != null && cubeBlock.ComponentContainer.Components != null) {
						foreach (MyObjectBuilder_EntityComponent component2 in cubeBlock.ComponentContainer.Components) {
							MyObjectBuilder_Inventory myObjectBuilder_Inventory2 = component2 as MyObjectBuilder_Inventory;
							if (myObjectBuilder_Inventory2 != null) {
								yield return myObjectBuilder_Inventory2;
							}
						}
					}
				}
				yield break;
			}
			MyObjectBuilder_EntityBase myObjectBuilder_EntityBase = baseOb as MyObjectBuilder_EntityBase;
			if (myObjectBuilder_EntityBase == null || myObjectBuilder_EntityBase.ComponentContainer == null) {
				yield break;
			}
			foreach (MyObjectBuilder_EntityComponent component3 in myObjectBuilder_EntityBase.ComponentContainer.Components) {
				MyObjectBuilder_Inventory myObjectBuilder_Inventory3 = component3 as MyObjectBuilder_Inventory;
				if (myObjectBuilder_Inventory3 != null) {
					yield return myObjectBuilder_Inventory3;
				}
				MyObjectBuilder_GridHierarchyComponent myObjectBuilder_GridHierarchyComponent = component3 as MyObjectBuilder_GridHierarchyComponent;
				if (myObjectBuilder_GridHierarchyComponent == null) {
					continue;
				}
				foreach (MyObjectBuilder_GridHierarchyComponent.BlockToEntity item in myObjectBuilder_GridHierarchyComponent.BlockToEntityMap) {
					// Inventories of converted block entities live inside the hierarchy map
					// entries. Mapped entities without a component container are skipped.
					if (item.Entity.ComponentContainer == null) {
						continue;
					}
					foreach (MyObjectBuilder_EntityComponent component4 in item.Entity.ComponentContainer.Components) {
						MyObjectBuilder_Inventory myObjectBuilder_Inventory4 = component4 as MyObjectBuilder_Inventory;
						if (myObjectBuilder_Inventory4 != null) {
							yield return myObjectBuilder_Inventory4;
						}
					}
				}
			}
		}

		private IEnumerable<MyObjectBuilder_CubeBlock> IterateAllBlocks (MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_EntityBase sectorObject in sector.SectorObjects) {
				MyObjectBuilder_CubeGrid myObjectBuilder_CubeGrid = sectorObject as MyObjectBuilder_CubeGrid;
				if (myObjectBuilder_CubeGrid == null) {
					continue;
				}
				foreach (MyObjectBuilder_CubeBlock block in myObjectBuilder_CubeGrid.CubeBlocks) {
					// The compound block itself is yielded before its children, so callers see
					// both.
					yield return block;
					MyObjectBuilder_CompoundCubeBlock myObjectBuilder_CompoundCubeBlock = block as MyObjectBuilder_CompoundCubeBlock;
					if (myObjectBuilder_CompoundCubeBlock != null) {
						foreach (MyObjectBuilder_CubeBlock block2 in myObjectBuilder_CompoundCubeBlock.Blocks) {
							yield return block2;
						}
					}
				}
			}
		}
	}
}
