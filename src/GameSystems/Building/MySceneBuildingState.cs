/*
 * Holds the ghost grids shown as a placement preview and the scene builder they came from. One
 * CreateScene overload builds a single ghost grid around a new block and makes a scene builder
 * with its bounds; the other loads each grid entity of a given scene builder as a ghost through a
 * morphed container. The first grid in the list is the reference: SetTransform places it and
 * carries the others along by the same change, while SetVisible and Clear act on all of them.
 */
using System.Collections.Generic;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Scene;
using VRage.Scene;
using VRage.Serialization;
using VRage.Systems.CoordinateSystem;
using VRageMath;
using Medieval.Entities.Components.Grid;
namespace Medieval.GameSystems.Building;

internal class MySceneBuildingState
{
	private readonly MyGridPlacer m_gridPlacer;

	/// <summary>
	/// Order matters: entry 0 is the reference for CurrentWorldTransform, FirstGhostGrid and
	/// SetTransform.
	/// </summary>
	private readonly List<MyGridBuildingState> m_ghostGridStates = new List<MyGridBuildingState>();

	private MyObjectBuilder_Scene m_originalSceneOb;

	/// <summary>
	/// Starts true and is only lowered by the scene-builder overload, as the AND of each loaded
	/// grid's flag.
	/// </summary>
	internal bool CanBeSupported { get; private set; } = true;

	/// <summary>
	/// Unlike FirstGhostGrid, this indexes the list directly and throws when no ghost grid exists.
	/// </summary>
	internal MatrixD CurrentWorldTransform => m_ghostGridStates[0].GhostGrid.WorldMatrix;

	internal MyEntity FirstGhostGrid
	{
		get
		{
			if (m_ghostGridStates.Count <= 0)
			{
				return null;
			}
			return m_ghostGridStates[0].GhostGrid;
		}
	}

	/// <summary>
	/// Yields lazily from the live list, so changing the list by Clear or CreateScene during
	/// enumeration throws.
	/// </summary>
	internal IEnumerable<MyEntity> GhostGrids
	{
		get
		{
			foreach (MyGridBuildingState ghostGridState in m_ghostGridStates)
			{
				yield return ghostGridState.GhostGrid;
			}
		}
	}

	internal IEnumerable<MyGridBuildingState> GhostGridBuildingStates
	{
		get
		{
			foreach (MyGridBuildingState ghostGridState in m_ghostGridStates)
			{
				yield return ghostGridState;
			}
		}
	}

	internal MyObjectBuilder_Scene OriginalScene => m_originalSceneOb;

	public bool IsValid { get; set; }

	internal MySceneBuildingState(MyGridPlacer gridPlacer)
	{
		m_gridPlacer = gridPlacer;
		IsValid = true;
	}

	/// <summary>
	/// If the block's grid family is missing, logs and returns with no ghost grid added.
	/// </summary>
	internal void CreateScene(MyDefinitionId blockDefinitionId, MyScene parentScene)
	{
		MyBlock block = MyBlock.Create<MyBlock>(blockDefinitionId, parentScene);
		if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(block.Definition.GridDataDefinitionId, out var definition))
		{
			MyLog.Default.Error("Grid Family does not exist. Cant create grid for block {0}", block.DefinitionId);
			return;
		}
		MyEntity ghostGrid = m_gridPlacer.Scene.CreateEntity(definition.GhostGridDefinitionId);
		ghostGrid.Render.CastShadows = false;
		// The ghost is kept out of saves and casts no shadows.
		ghostGrid.Save = false;
		MyGridDataComponent gridData = ghostGrid.Components.Get<MyGridDataComponent>();
		gridData.AddBlock(block, false);
		m_gridPlacer.Scene.ActivateEntity(ghostGrid);
		MyGridBuildingState gridState = new MyGridBuildingState();
		gridState.GhostGrid = ghostGrid;
		m_ghostGridStates.Add(gridState);
		ghostGrid.Render.UpdateDithering(0.5f, force: true);
		// Captured after the block is added and the grid activated, so the builder includes the
		// block.
		MyObjectBuilder_EntityBase objectBuilder = ghostGrid.GetObjectBuilder(true);
		gridState.OriginalGridOb = objectBuilder;
		// Each call replaces OriginalScene with a scene holding only this grid, with bounds taken
		// from the grid's local box and a sphere enclosing that box.
		m_originalSceneOb = new MyObjectBuilder_Scene();
		m_originalSceneOb.Entities.Add(objectBuilder);
		m_originalSceneOb.BoundingBox = new SerializableBoundingBoxD
		{
			Min = (Vector3D)gridData.LocalBoundingBox.Min,
			Max = (Vector3D)gridData.LocalBoundingBox.Max
		};
		m_originalSceneOb.BoundingSphere = BoundingSphereD.CreateFromBoundingBox(gridData.LocalBoundingBox);
	}

	/// <summary>
	/// Entities without grid data are skipped; a missing container, grid data definition or family
	/// stops the loop, keeping the grids loaded so far.
	/// </summary>
	internal void CreateScene(MyObjectBuilder_Scene sceneOb, bool ignoreShape = false)
	{
		m_originalSceneOb = sceneOb;
		foreach (MyObjectBuilder_EntityBase entity in m_originalSceneOb.Entities)
		{
			MyObjectBuilder_GridDataComponent gridDataOb = entity.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>();
			if (gridDataOb == null)
			{
				continue;
			}
			MyContainerDefinition containerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(entity.GetId());
			if (containerDefinition == null)
			{
				break;
			}
			MyGridDataComponentDefinition gridDataDefinition;
			if ((gridDataDefinition = containerDefinition.Components.Find((MyContainerDefinition.Component x) => x.Definition is MyGridDataComponentDefinition)?.Definition as MyGridDataComponentDefinition) == null)
			{
				break;
			}
			if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(gridDataDefinition.Id, out var definition))
			{
				MyLog.Default.Error("Grid Family does not exist. Cant create grid for type {0}", gridDataOb.GetId());
				break;
			}
			MyDefinitionId definitionId;
			// Blueprint-tagged containers get the blueprint ghost; otherwise ignoreShape picks the
			// plain ghost over the pasting ghost.
			if (containerDefinition.Tags.Contains(MyGridFamilyDefinition.BlueprintGridTag))
			{
				definitionId = definition.BlueprintGhostGridDefinitionId;
			}
			else
			{
				definitionId = (ignoreShape ? definition.GhostGridDefinitionId : definition.GhostGridPastingDefinitionId);
			}
			MyContainerDefinition ghostContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(definitionId);
			gridDataOb.CoordinateSystem = MyCoordinateSystem.UNASSIGNED;
			MyObjectBuilder_EntityBase morphedOb = MyObjectBuilder_EntityBase.MorphContainer(entity, ghostContainerDefinition);
			MyEntity ghostGrid = m_gridPlacer.Scene.LoadEntity(morphedOb);
			ghostGrid.Render.CastShadows = false;
			ghostGrid.Save = false;
			// A grid without the small/large component counts as unsupported, which also clears
			// the scene-wide flag.
			MyGridSmallLargeComponent smallLargeComponent = ghostGrid.Get<MyGridSmallLargeComponent>();
			MyGridBuildingState gridState = new MyGridBuildingState
			{
				OriginalGridOb = entity,
				GhostGrid = ghostGrid,
				CanBeSupported = smallLargeComponent?.CanBeSupported() ?? false
			};
			m_gridPlacer.Scene.ActivateEntity(ghostGrid);
			m_ghostGridStates.Add(gridState);
			ghostGrid.Render.UpdateDithering(0.5f, force: true);
			CanBeSupported &= gridState.CanBeSupported;
		}
	}

	/// <summary>
	/// The old inverse is read before grid 0 moves; the delta maps its old pose to the new one, so
	/// if grid 0 moves 5 m along X without turning, every other grid also moves 5 m along X and
	/// keeps its offset.
	/// </summary>
	internal void SetTransform(MatrixD newTransform)
	{
		MatrixD oldInverse = m_ghostGridStates[0].GhostGrid.PositionComp.WorldMatrixInvScaled;
		m_ghostGridStates[0].GhostGrid.PositionComp.SetWorldMatrix(newTransform);
		if (m_ghostGridStates.Count >= 2)
		{
			for (int i = 1; i < m_ghostGridStates.Count; i++)
			{
				MatrixD delta = oldInverse * newTransform;
				MatrixD newWorldMatrix = m_ghostGridStates[i].GhostGrid.WorldMatrix * delta;
				m_ghostGridStates[i].GhostGrid.PositionComp.SetWorldMatrix(newWorldMatrix);
			}
		}
	}

	internal void SetVisible(bool visible)
	{
		foreach (MyGridBuildingState ghostGridState in m_ghostGridStates)
		{
			ghostGridState.GhostGrid.Render.Visible = visible;
		}
	}

	/// <summary>
	/// Closes each ghost entity and empties the list; CanBeSupported and OriginalScene are left as
	/// they were.
	/// </summary>
	internal void Clear()
	{
		foreach (MyGridBuildingState ghostGridState in m_ghostGridStates)
		{
			ghostGridState.GhostGrid.Close();
		}
		m_ghostGridStates.Clear();
	}
}
