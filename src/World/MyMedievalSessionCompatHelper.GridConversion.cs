/*
 * Upgrades saved medieval-world data from older versions by rewriting object builders in place.
 * CheckAndFixScene drives the upgrade for a scene: it runs per-grid block, component and inventory
 * fixes, then ConvertPrefab_0_7 replaces each legacy cube grid with a component-based grid entity.
 * Conversion first gathers the lowest cell of every multiblock, then flattens compound blocks into
 * individual blocks. Definitions, replacement tables and mechanical sub-block data decide which
 * blocks survive and what they carry. The iterator helpers walk sectors, grids, compound children
 * and grid hierarchy maps so callers can reach every block or inventory.
 */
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
		/// <summary>
		/// Clears the HSV color of every block the iterator yields, including compound blocks and
		/// their children, and also clears the ColorMask of each block's first model component.
		/// </summary>
		private void FixBlockColorMask (MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_CubeBlock blockOb in IterateAllBlocks (sector)) {
				blockOb.ColorMaskHSV = default (SerializableVector3);
				if (blockOb.ComponentContainer != null) {
					MyObjectBuilder_ModelComponent modelComponentOb = blockOb.ComponentContainer.Components.FirstOrDefault ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_ModelComponent) as MyObjectBuilder_ModelComponent;
					if (modelComponentOb != null) {
						modelComponentOb.ColorMask = default (SerializableVector3);
					}
				}
			}
		}

		public override void CheckAndFixScene (MyObjectBuilder_Scene subScene, Version version)
		{
			// Scenes saved at or after the grid refactor version already use the new layout and
			// need no changes.
			if (version >= m_gridRefactorAndWorldChunking) {
				return;
			}
			// These per-grid fixes run while the entities are still cube grid builders, because
			// ConvertPrefab_0_7 below replaces them with plain entity builders that this loop
			// would no longer match.
			for (int i = 0; i < subScene.Entities.Count; i++) {
				MyObjectBuilder_CubeGrid gridOb = subScene.Entities [i] as MyObjectBuilder_CubeGrid;
				if (gridOb != null) {
					FixBlocks_0_6_0 (gridOb);
					RemoveLegacyComponents (gridOb);
					foreach (MyObjectBuilder_Inventory inventoryOb in FindInventories (gridOb)) {
						FixInventory_0_6_0 (inventoryOb);
					}
				}
			}
			if (version < m_gridRefactorAndWorldChunking) {
				FixRopeDrums (subScene.Entities);
				ConvertPrefab_0_7 (subScene);
			}
		}

		/// <summary>
		/// Each grid is swapped for its converted entity at the same index, so entity order in the
		/// scene is preserved.
		/// </summary>
		public virtual void ConvertPrefab_0_7 (MyObjectBuilder_Scene scene)
		{
			for (int entityIndex = scene.Entities.Count - 1; entityIndex >= 0; entityIndex--) {
				MyObjectBuilder_CubeGrid legacyGrid;
				if ((legacyGrid = (scene.Entities [entityIndex] as MyObjectBuilder_CubeGrid)) != null) {
					MyObjectBuilder_EntityBase convertedEntity = ConvertGrid_0_7 (legacyGrid);
					// ConvertGrid_0_7 adds a rigid body component, and prefab conversion takes it
					// back out of the converted entity.
					MyObjectBuilder_GridRigidBodyComponent component = convertedEntity.ComponentContainer.GetComponent<MyObjectBuilder_GridRigidBodyComponent> ();
					convertedEntity.ComponentContainer.Components.Remove (component);
					scene.Entities [entityIndex] = convertedEntity;
				}
			}
		}

		/// <summary>
		/// Builds a new entity with grid subtype LargeGrid or SmallGrid, keeping the legacy id,
		/// flags, definition and name. It creates data, hierarchy, building and other grid
		/// components and fills the first three from the legacy blocks. Several components are
		/// marked NeedCompat or NeedsCompat so their contents can be filled in later.
		/// </summary>
		protected virtual MyObjectBuilder_EntityBase ConvertGrid_0_7 (MyObjectBuilder_CubeGrid gridToConvert)
		{
			int count = gridToConvert.CubeBlocks.Count;
			MyObjectBuilder_EntityBase gridEntity = new MyObjectBuilder_EntityBase {
				ComponentContainer = new MyObjectBuilder_ComponentContainer (),
				SubtypeName = ((gridToConvert.GridSizeEnum == MyCubeSize.Large) ? "LargeGrid" : "SmallGrid"),
				EntityId = gridToConvert.EntityId,
				PersistentFlags = gridToConvert.PersistentFlags,
				EntityDefinitionId = gridToConvert.EntityDefinitionId,
				Name = gridToConvert.Name
			};
			MyObjectBuilder_GridDataComponent gridDataOb = new MyObjectBuilder_GridDataComponent {
				Blocks = new List<MyObjectBuilder_Block> (count),
				CoordinateSystem = gridToConvert.LocalCoordSys
			};
			MyObjectBuilder_GridHierarchyComponent gridHierarchyOb = new MyObjectBuilder_GridHierarchyComponent {
				BlockToEntityMap = new MySerializableList<MyObjectBuilder_GridHierarchyComponent.BlockToEntity> (count)
			};
			MyObjectBuilder_GridConnectivityComponent connectivityOb = new MyObjectBuilder_GridConnectivityComponent ();
			MyObjectBuilder_GridBlockFracturingComponent fracturingOb = new MyObjectBuilder_GridBlockFracturingComponent ();
			MyObjectBuilder_GridDestructionComponent destructionOb = new MyObjectBuilder_GridDestructionComponent ();
			MyObjectBuilder_GridBuildingComponent gridBuildingOb = new MyObjectBuilder_GridBuildingComponent {
				StoredStates = new List<MyObjectBuilder_GridBuildingComponent.StoredState> (count)
			};
			// The multiblock map must be filled completely before any block is converted, since
			// conversion reads and removes its entries.
			Dictionary<int, Vector3I> multiblocksData = new Dictionary<int, Vector3I> ();
			GatherMultiblocksData_0_7 (gridToConvert.CubeBlocks, multiblocksData);
			ConvertBlocks_0_7 (gridToConvert.CubeBlocks, gridDataOb, gridHierarchyOb, gridBuildingOb, multiblocksData);
			gridEntity.ComponentContainer.AddComponent (gridDataOb);
			gridEntity.ComponentContainer.AddComponent (gridHierarchyOb);
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridSIComponentClassic ());
			gridEntity.ComponentContainer.AddComponent (connectivityOb);
			gridEntity.ComponentContainer.AddComponent (gridBuildingOb);
			gridEntity.ComponentContainer.AddComponent (fracturingOb);
			gridEntity.ComponentContainer.AddComponent (destructionOb);
			// Moves the grid origin back by half a cell in the grid's own orientation. For a large
			// grid the 2.5 cell gives an offset of (1.25, 1.25, 1.25); TransformNormal rotates it
			// without adding translation, and the result is subtracted from the position.
			if (gridToConvert.PositionAndOrientation.HasValue) {
				MyPositionAndOrientation positionAndOrientation = gridToConvert.PositionAndOrientation.Value;
				MatrixD m = MatrixD.CreateWorld (positionAndOrientation.Position, (Vector3)positionAndOrientation.Forward, (Vector3)positionAndOrientation.Up);
				float cellSize = (gridToConvert.GridSizeEnum == MyCubeSize.Large) ? 2.5f : 0.25f;
				Vector3D halfCellOffset = new Vector3D (cellSize * 0.5);
				halfCellOffset = Vector3D.TransformNormal (halfCellOffset, ref m);
				positionAndOrientation.Position -= halfCellOffset;
				gridEntity.PositionAndOrientation = positionAndOrientation;
			}
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridRigidBodyComponent {
				IsStatic = gridToConvert.IsStatic
			});
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridPhysicsShapeComponent ());
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridSmallLargeComponent {
				BlockToBlockConnections = new List<ObBlockConnectionData> (),
				NeedCompat = true
			});
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridVoxelSupportComponent {
				BlocksInVoxel = new List<ulong> (),
				NeedCompat = true
			});
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_AdditionalBlocksGeneratorComponent {
				NeedsCompat = true
			});
			gridEntity.ComponentContainer.AddComponent (new MyObjectBuilder_GridTerrainDamageComponent {
				Regenerate = false
			});
			return gridEntity;
		}

		/// <summary>
		/// Visits plain blocks and the children of compound blocks; the compound block itself never
		/// carries multiblock data here.
		/// </summary>
		private void GatherMultiblocksData_0_7 (List<MyObjectBuilder_CubeBlock> blocks, Dictionary<int, Vector3I> multiblocksData)
		{
			foreach (MyObjectBuilder_CubeBlock block in blocks) {
				MyObjectBuilder_CompoundCubeBlock compoundBlock;
				if ((compoundBlock = (block as MyObjectBuilder_CompoundCubeBlock)) != null) {
					foreach (MyObjectBuilder_CubeBlock childBlock in compoundBlock.Blocks) {
						GatherMultblockData_0_7 (childBlock, multiblocksData);
					}
				} else {
					GatherMultblockData_0_7 (block, multiblocksData);
				}
			}
		}

		/// <summary>
		/// Keeps, for each nonzero MultiBlockId, the component-wise minimum Min over all its parts.
		/// Parts at (2,0,1) and (1,0,3) give (1,0,1).
		/// </summary>
		private void GatherMultblockData_0_7 (MyObjectBuilder_CubeBlock block, Dictionary<int, Vector3I> multiblocksData)
		{
			if (block.MultiBlockId == 0) {
				return;
			}
			Vector3I storedMin;
			if (!multiblocksData.TryGetValue (block.MultiBlockId, out storedMin)) {
				multiblocksData.Add (block.MultiBlockId, (Vector3I)block.Min);
			} else {
				multiblocksData [block.MultiBlockId] = Vector3I.Min (storedMin, (Vector3I)block.Min);
			}
		}

		/// <summary>
		/// Compound blocks are flattened by recursion: their children become separate blocks, and
		/// the compound wrapper itself is not added.
		/// </summary>
		protected void ConvertBlocks_0_7 (List<MyObjectBuilder_CubeBlock> blocks, MyObjectBuilder_GridDataComponent gridData, MyObjectBuilder_GridHierarchyComponent gridHierarchy, MyObjectBuilder_GridBuildingComponent gridBuilding, Dictionary<int, Vector3I> multiblocksData)
		{
			foreach (MyObjectBuilder_CubeBlock block in blocks) {
				MyObjectBuilder_CompoundCubeBlock compoundBlock;
				if ((compoundBlock = (block as MyObjectBuilder_CompoundCubeBlock)) != null) {
					ConvertBlocks_0_7 (compoundBlock.Blocks, gridData, gridHierarchy, gridBuilding, multiblocksData);
					continue;
				}
				MyObjectBuilder_Block newBlock;
				MyObjectBuilder_EntityBase entity;
				if (ConvertBlock_0_7 (block, out newBlock, out entity, multiblocksData)) {
					gridData.Blocks.Add (newBlock);
					// Only blocks that produced an entity get a hierarchy entry linking the new
					// block id to that entity.
					if (entity != null) {
						gridHierarchy.BlockToEntityMap.Add (new MyObjectBuilder_GridHierarchyComponent.BlockToEntity {
							BlockId = newBlock.Id,
							Entity = entity
						});
					}
					// Integrity is stored as absolute values by scaling the legacy fractions by
					// the definition maximum; 0.5 of 200 gives 100, and the uint cast drops any
					// fraction.
					MyBuildableBlockDefinition definition;
					if (MyDefinitionManager.TryGet (newBlock.DefinitionId, out definition)) {
						gridBuilding.StoredStates.Add (new MyObjectBuilder_GridBuildingComponent.StoredState {
							BlockId = newBlock.Id,
							ActualIntegrity = (uint)(block.IntegrityPercent * (float)definition.MaxIntegrity),
							BuildIntegrity = (uint)(block.BuildPercent * (float)definition.MaxIntegrity),
							MaxIntegrity = definition.MaxIntegrity
						});
					}
				}
			}
		}

		/// <summary>
		/// Returns false to drop a legacy block, leaving both outputs null; on true, newBlock is
		/// set and entity may still be null.
		/// </summary>
		private bool ConvertBlock_0_7 (MyObjectBuilder_CubeBlock legacyBlock, out MyObjectBuilder_Block newBlock, out MyObjectBuilder_EntityBase entity, Dictionary<int, Vector3I> multiblocksData)
		{
			MyDefinitionId id = legacyBlock.GetId ();
			// Blocks whose subtype contains "Generated" are never carried over.
			if (id.SubtypeName.Contains ("Generated")) {
				newBlock = null;
				entity = null;
				return false;
			}
			// The legacy subtype is first tried under the MyObjectBuilder_Block type.
			SerializableDefinitionId serializableDefinitionId = new SerializableDefinitionId (typeof(MyObjectBuilder_Block), id.SubtypeName);
			SerializableDefinitionId? legacyMultiblockId = null;
			if (legacyBlock.MultiBlockId != 0) {
				legacyMultiblockId = legacyBlock.MultiBlockDefinition;
			}
			// Multiblock parts always go through the replacement lookup, keyed by the multiblock
			// definition plus the part id; plain blocks use it only when the retyped id is
			// undefined.
			if (!MyDefinitionManager.Contains<MyBlockDefinition> (serializableDefinitionId) || legacyBlock.MultiBlockId != 0) {
				MyDefinitionId replacementId;
				if (legacyBlock.MultiBlockId == 0 && m_blockReplacement.TryGetValue (id, out replacementId)) {
					serializableDefinitionId = replacementId;
				} else if (legacyBlock.MultiBlockId != 0 && m_multiBlockReplacement.TryGetValue (new MyMultiblockDefIdCompat ((MyDefinitionId)legacyMultiblockId.Value, id), out replacementId)) {
					serializableDefinitionId = replacementId;
				}
				// If neither the retyped nor the replacement id is defined, the original legacy id
				// is used; if that is undefined too, the block is dropped.
				if (!MyDefinitionManager.Contains<MyBlockDefinition> (serializableDefinitionId)) {
					if (!MyDefinitionManager.Contains<MyBlockDefinition> (id)) {
						newBlock = null;
						entity = null;
						return false;
					}
					serializableDefinitionId = id;
				}
			}
			// A multiblock is emitted once, by the first part met, placed at the gathered minimum;
			// removing the entry makes every later part of the same multiblock return false.
			Vector3I blockMin = (Vector3I)legacyBlock.Min;
			if (legacyBlock.MultiBlockId != 0) {
				if (multiblocksData.TryGetValue (legacyBlock.MultiBlockId, out blockMin)) {
					multiblocksData.Remove (legacyBlock.MultiBlockId);
				} else {
					newBlock = null;
					entity = null;
					return false;
				}
			}
			// The legacy EntityId becomes the block id, which the hierarchy map and stored
			// building states also use.
			newBlock = new MyObjectBuilder_Block {
				Id = (ulong)legacyBlock.EntityId,
				DefinitionId = serializableDefinitionId,
				Orientation = legacyBlock.BlockOrientation,
				Min = (SerializableVector3I)blockMin
			};
			// Torsion spring and respawn components are stripped from the legacy container before
			// it is moved onto the block entity.
			legacyBlock.ComponentContainer?.Components.RemoveAll ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_TorsionSpringComponent);
			legacyBlock.ComponentContainer?.Components.RemoveAll ((MyObjectBuilder_EntityComponent x) => x is MyObjectBuilder_RespawnComponent);
			MyContainerDefinition blockContainerDefinition;
			// A block entity is created only when a container definition exists for the chosen id;
			// otherwise the block is kept without an entity.
			if (MyDefinitionManager.TryGet (serializableDefinitionId, out blockContainerDefinition)) {
				entity = new MyObjectBuilder_EntityBase {
					ComponentContainer = legacyBlock.ComponentContainer,
					EntityId = legacyBlock.EntityId,
					EntityDefinitionId = serializableDefinitionId
				};
				MyObjectBuilder_MechanicalTransferBlock transferBlock = legacyBlock as MyObjectBuilder_MechanicalTransferBlock;
				// Mechanical transfer blocks carry sub-grid links that are kept only when the
				// block's container has a constraint attachment component.
				if (transferBlock != null && transferBlock.SubBlocks != null) {
					MyMechanicalSubBlockComponentDefinition subBlockConstraint = GetSubBlockConstraint (blockContainerDefinition);
					if (subBlockConstraint == null) {
						return true;
					}
					MyObjectBuilder_MechanicalSubBlockComponent subBlockComponentOb = new MyObjectBuilder_MechanicalSubBlockComponent ();
					MyObjectBuilder_CubeBlock.MySubBlockId[] subBlocks = transferBlock.SubBlocks;
					for (int i = 0; i < subBlocks.Length; i++) {
						MyObjectBuilder_CubeBlock.MySubBlockId subBlockId = subBlocks [i];
						// Legacy sub-grid names are prefixed with "subblock_" to match keys in the
						// constraint definition; unmatched names are dropped.
						string subBlockName = "subblock_" + subBlockId.SubGridName;
						if (subBlockConstraint.SubBlocks.ContainsKey (subBlockName)) {
							subBlockComponentOb.CompatList.Add (new MyObjectBuilder_MechanicalSubBlockComponent.Compat (subBlockName, subBlockId));
						}
					}
					// The compat component is added only when at least one sub-block matched,
					// creating a container if the legacy block had none.
					if (subBlockComponentOb.CompatList.Count > 0) {
						if (entity.ComponentContainer == null) {
							entity.ComponentContainer = new MyObjectBuilder_ComponentContainer ();
						}
						entity.ComponentContainer.AddComponent (subBlockComponentOb);
					}
				}
			} else {
				entity = null;
			}
			return true;
		}

		/// <summary>
		/// Finds the first container component whose type is assignable to the constraint
		/// attachment builder and loads its definition by that type and subtype; returns null when
		/// there is none.
		/// </summary>
		private MyMechanicalSubBlockComponentDefinition GetSubBlockConstraint (MyContainerDefinition container)
		{
			MyContainerDefinition.Component component = container.Components.FirstOrDefault ((MyContainerDefinition.Component x) => typeof(MyObjectBuilder_ConstraintAttachmentComponent).IsAssignableFrom (x.Type));
			if (component == null) {
				return null;
			}
			return MyDefinitionManager.Get<MyMechanicalSubBlockComponentDefinition> (new MyDefinitionId (component.Type, component.Subtype));
		}

		/// <summary>
		/// Lazily yields inventories from every sector object, one object at a time.
		/// </summary>
		private IEnumerable<MyObjectBuilder_Inventory> IterateAllInventories (MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_EntityBase sectorObject in sector.SectorObjects) {
				foreach (MyObjectBuilder_Inventory foundInventory in FindInventories (sectorObject)) {
					yield return foundInventory;
				}
			}
		}

		/// <summary>
		/// Handles legacy grids through their blocks and compound children, and other entities
		/// through their own components and the block entities in any grid hierarchy map.
		/// </summary>
		private IEnumerable<MyObjectBuilder_Inventory> FindInventories (MyObjectBuilder_Base baseOb)
		{
			MyObjectBuilder_CubeGrid g = baseOb as MyObjectBuilder_CubeGrid;
			if (g != null) {
				foreach (MyObjectBuilder_CubeBlock cubeBlock in g.CubeBlocks) {
					MyObjectBuilder_CompoundCubeBlock compoundBlock = cubeBlock as MyObjectBuilder_CompoundCubeBlock;
					if (compoundBlock != null) {
						foreach (MyObjectBuilder_CubeBlock block in compoundBlock.Blocks) {
							if (block.ComponentContainer != null && block.ComponentContainer.Components != null) {
								foreach (MyObjectBuilder_EntityComponent component in block.ComponentContainer.Components) {
									MyObjectBuilder_Inventory childInventoryOb = component as MyObjectBuilder_Inventory;
									if (childInventoryOb != null) {
										yield return childInventoryOb;
									}
								}
							}
						}
					} else if (cubeBlock.ComponentContainer != null && cubeBlock.ComponentContainer.Components != null) {
						foreach (MyObjectBuilder_EntityComponent blockComponent in cubeBlock.ComponentContainer.Components) {
							MyObjectBuilder_Inventory blockInventoryOb = blockComponent as MyObjectBuilder_Inventory;
							if (blockInventoryOb != null) {
								yield return blockInventoryOb;
							}
						}
					}
				}
				// A cube grid builder is also an entity builder, so this stops grids from going
				// through the entity path below as well.
				yield break;
			}
			MyObjectBuilder_EntityBase entityOb = baseOb as MyObjectBuilder_EntityBase;
			if (entityOb == null || entityOb.ComponentContainer == null) {
				yield break;
			}
			foreach (MyObjectBuilder_EntityComponent entityComponent in entityOb.ComponentContainer.Components) {
				MyObjectBuilder_Inventory entityInventoryOb = entityComponent as MyObjectBuilder_Inventory;
				if (entityInventoryOb != null) {
					yield return entityInventoryOb;
				}
				MyObjectBuilder_GridHierarchyComponent hierarchyOb = entityComponent as MyObjectBuilder_GridHierarchyComponent;
				if (hierarchyOb == null) {
					continue;
				}
				foreach (MyObjectBuilder_GridHierarchyComponent.BlockToEntity mapping in hierarchyOb.BlockToEntityMap) {
					// Inventories of converted block entities live inside the hierarchy map
					// entries. Mapped entities without a component container are skipped.
					if (mapping.Entity.ComponentContainer == null) {
						continue;
					}
					foreach (MyObjectBuilder_EntityComponent mappedComponent in mapping.Entity.ComponentContainer.Components) {
						MyObjectBuilder_Inventory mappedInventoryOb = mappedComponent as MyObjectBuilder_Inventory;
						if (mappedInventoryOb != null) {
							yield return mappedInventoryOb;
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields each compound block first and then its children, so callers see both the wrapper
		/// and every child block.
		/// </summary>
		private IEnumerable<MyObjectBuilder_CubeBlock> IterateAllBlocks (MyObjectBuilder_Sector sector)
		{
			foreach (MyObjectBuilder_EntityBase sectorObject in sector.SectorObjects) {
				MyObjectBuilder_CubeGrid gridOb = sectorObject as MyObjectBuilder_CubeGrid;
				if (gridOb == null) {
					continue;
				}
				foreach (MyObjectBuilder_CubeBlock block in gridOb.CubeBlocks) {
					yield return block;
					MyObjectBuilder_CompoundCubeBlock compoundBlock = block as MyObjectBuilder_CompoundCubeBlock;
					if (compoundBlock != null) {
						foreach (MyObjectBuilder_CubeBlock childBlock in compoundBlock.Blocks) {
							yield return childBlock;
						}
					}
				}
			}
		}
	}
}
