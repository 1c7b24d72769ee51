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

/// <summary>
/// Holds the ghost grids that make up one preview, from a single block or a saved scene; the first
/// grid is the reference for the others.
/// </summary>
internal class MySceneBuildingState
{
	private readonly MyGridPlacer m_gridPlacer;

	private readonly List<MyGridBuildingState> m_ghostGridStates = new List<MyGridBuildingState>();

	private MyObjectBuilder_Scene m_originalSceneOb;

	internal bool CanBeSupported { get; private set; } = true;

	/// <summary>
	/// Throws if no ghost grid exists; FirstGhostGrid returns null instead.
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
	/// Wraps one block in a new ghost grid and records a one-entity scene with its local bounds so
	/// it can be handled like a pasted scene.
	/// </summary>
	internal void CreateScene(MyDefinitionId blockDefinitionId, MyScene parentScene)
	{
		MyBlock myBlock = MyBlock.Create<MyBlock>(blockDefinitionId, parentScene);
		if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(myBlock.Definition.GridDataDefinitionId, out var definition))
		{
			MyLog.Default.Error("Grid Family does not exist. Cant create grid for block {0}", myBlock.DefinitionId);
			return;
		}
		MyEntity myEntity = m_gridPlacer.Scene.CreateEntity(definition.GhostGridDefinitionId);
		myEntity.Render.CastShadows = false;
		// Ghosts are kept out of saves.
		myEntity.Save = false;
		MyGridDataComponent myGridDataComponent = myEntity.Components.Get<MyGridDataComponent>();
		myGridDataComponent.AddBlock(myBlock, false);
		m_gridPlacer.Scene.ActivateEntity(myEntity);
		MyGridBuildingState myGridBuildingState = new MyGridBuildingState();
		myGridBuildingState.GhostGrid = myEntity;
		m_ghostGridStates.Add(myGridBuildingState);
		myEntity.Render.UpdateDithering(0.5f, force: true);
		MyObjectBuilder_EntityBase objectBuilder = myEntity.GetObjectBuilder(true);
		myGridBuildingState.OriginalGridOb = objectBuilder;
		m_originalSceneOb = new MyObjectBuilder_Scene();
		m_originalSceneOb.Entities.Add(objectBuilder);
		m_originalSceneOb.BoundingBox = new SerializableBoundingBoxD
		{
			Min = (Vector3D)myGridDataComponent.LocalBoundingBox.Min,
			Max = (Vector3D)myGridDataComponent.LocalBoundingBox.Max
		};
		m_originalSceneOb.BoundingSphere = BoundingSphereD.CreateFromBoundingBox(myGridDataComponent.LocalBoundingBox);
	}

	/// <summary>
	/// Entities without grid data are skipped, but a missing container, grid data definition or
	/// grid family stops loading the rest.
	/// </summary>
	internal void CreateScene(MyObjectBuilder_Scene sceneOb, bool ignoreShape = false)
	{
		m_originalSceneOb = sceneOb;
		foreach (MyObjectBuilder_EntityBase entity in m_originalSceneOb.Entities)
		{
			MyObjectBuilder_GridDataComponent myObjectBuilder_GridDataComponent = entity.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>();
			if (myObjectBuilder_GridDataComponent == null)
			{
				continue;
			}
			MyContainerDefinition myContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(entity.GetId());
			if (myContainerDefinition == null)
			{
				break;
			}
			MyGridDataComponentDefinition myGridDataComponentDefinition;
			if ((myGridDataComponentDefinition = myContainerDefinition.Components.Find((MyContainerDefinition.Component x) => x.Definition is MyGridDataComponentDefinition)?.Definition as MyGridDataComponentDefinition) == null)
			{
				break;
			}
			if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(myGridDataComponentDefinition.Id, out var definition))
			{
				MyLog.Default.Error("Grid Family does not exist. Cant create grid for type {0}", myObjectBuilder_GridDataComponent.GetId());
				break;
			}
			MyDefinitionId definitionId;
			// Blueprint grids always use the blueprint ghost; others use the pasting ghost unless
			// ignoreShape asks for the plain one.
			if (myContainerDefinition.Tags.Contains(MyGridFamilyDefinition.BlueprintGridTag))
			{
				definitionId = definition.BlueprintGhostGridDefinitionId;
			}
			else
			{
				definitionId = (ignoreShape ? definition.GhostGridDefinitionId : definition.GhostGridPastingDefinitionId);
			}
			MyContainerDefinition ghostContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(definitionId);
			// Cleared so the ghost is not bound to any existing coordinate system.
			myObjectBuilder_GridDataComponent.CoordinateSystem = MyCoordinateSystem.UNASSIGNED;
			MyObjectBuilder_EntityBase morphedOb = MyObjectBuilder_EntityBase.MorphContainer(entity, ghostContainerDefinition);
			MyEntity myEntity = m_gridPlacer.Scene.LoadEntity(morphedOb);
			myEntity.Render.CastShadows = false;
			myEntity.Save = false;
			MyGridSmallLargeComponent myGridSmallLargeComponent = myEntity.Get<MyGridSmallLargeComponent>();
			MyGridBuildingState myGridBuildingState = new MyGridBuildingState
			{
				OriginalGridOb = entity,
				GhostGrid = myEntity,
				CanBeSupported = myGridSmallLargeComponent?.CanBeSupported() ?? false
			};
			m_gridPlacer.Scene.ActivateEntity(myEntity);
			m_ghostGridStates.Add(myGridBuildingState);
			myEntity.Render.UpdateDithering(0.5f, force: true);
			// The scene can be supported only if every grid can; a grid without the small/large
			// component counts as unsupported.
			CanBeSupported &= myGridBuildingState.CanBeSupported;
		}
	}

	/// <summary>
	/// Moves the first grid and carries the rest by the same relative change, keeping their offsets
	/// to it.
	/// </summary>
	internal void SetTransform(MatrixD newTransform)
	{
		// Read before the first grid moves, since the delta needs its old inverse.
		MatrixD matrix = m_ghostGridStates[0].GhostGrid.PositionComp.WorldMatrixInvScaled;
		m_ghostGridStates[0].GhostGrid.PositionComp.SetWorldMatrix(newTransform);
		if (m_ghostGridStates.Count >= 2)
		{
			for (int i = 1; i < m_ghostGridStates.Count; i++)
			{
				MatrixD matrixD = matrix * newTransform;
				MatrixD newWorldMatrix = m_ghostGridStates[i].GhostGrid.WorldMatrix * matrixD;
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
	/// Closes every ghost grid; the stored scene builder is kept.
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
