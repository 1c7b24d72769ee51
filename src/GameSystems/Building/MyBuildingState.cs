/*
 * Keeps the state of a building ghost: a primary preview scene, optional copies placed on an
 * integer offset grid, and the Havok shapes that stand in for them. A ghost is created either from
 * a block definition or from a saved scene, and most other members read m_primaryScene, so one of
 * the CreateGhostGrid overloads must run first. For a block, the ghost stays hidden while a worker
 * pass works out neighbour cells and rotated mount points for every allowed orientation. Callback
 * then publishes those lists and shows the ghost. Dispose releases the shape references this class
 * created.
 */
using System;
using System.Collections.Generic;
using Havok;
using Medieval.Definitions.Block;
using Medieval.Entities.Components.Grid;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions;
using VRage.Definitions.Block;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Logging;
using VRage.ModAPI;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Scene;
using VRage.ParallelWorkers;
using VRage.Profiler;
using VRage.Scene;
using VRage.Serialization;
using VRageMath;

namespace Medieval.GameSystems.Building
{
  class MyBuildingState : IDisposable
  {
    internal bool IsCompounding { get; set; } = true;

    /// <summary>
    /// Snapshot handed to the worker pass; the block definition stored here is what Callback
    /// compares against the current one to spot a stale pass.
    /// </summary>
    private class WorkData
    {
      public MyBlockDefinition BlockDefinition;
      public MyGridDataComponentDefinition GridDataDefinition;
      public List<NeighbourData> Neighbours = new List<NeighbourData>();
      public List<MountPointData> MountPoints = new List<MountPointData>();
    }

    public struct NeighbourData
    {
      public Vector3I GridPosition;
      public MyBlockOrientation BlockOrientation;
    }

    public struct MountPointData
    {
      public Medieval.Definitions.Block.BlockMountPoint MountPoint;
      public MyBlockOrientation BlockOrientation;
    }

    /// <summary>
    /// Placer supplied by the constructor; it provides the target scene, the rotation handler and
    /// the scene remapping used by copies.
    /// </summary>
    private readonly MyGridPlacer m_gridPlacer;

    /// <summary>
    /// Assigned only by CreateGhostGrid; members that dereference it fail if called before a ghost
    /// was created.
    /// </summary>
    private MySceneBuildingState m_primaryScene;

    /// <summary>
    /// True when any ghost grid's building component asks to snap; recomputed by
    /// ShouldSnapDefaultCheck on each CreateGhostGrid.
    /// </summary>
    private bool m_shouldSnapByDefault;
    /// <summary>
    /// When true, m_sceneShape owns a reference that GeneratePhysicalShape and Dispose must
    /// release.
    /// </summary>
    private bool m_customShape = false;

    /// <summary>
    /// Copies keyed by their integer offset from the primary ghost, measured in multiples of the
    /// primary grid's local bounding box size.
    /// </summary>
    private Dictionary<Vector3I, MySceneBuildingState> m_secondaryScenes = new Dictionary<Vector3I, MySceneBuildingState>();

    private bool m_shouldSnap = true;

    /// <summary>
    /// Replaced wholesale by Callback with the worker's lists, so readers never see a partially
    /// filled list.
    /// </summary>
    private List<NeighbourData> m_neighbours = new List<NeighbourData>();
    private List<MountPointData> m_mountPoints = new List<MountPointData>();

    /// <summary>
    /// Set on each ghost creation so the next highlighted UpdateDithering call reaches every ghost
    /// grid once.
    /// </summary>
    private bool m_pendingDitheringUpdate = true;

    /// <summary>
    /// Box around every ghost grid, built without the support filter; also the last fallback for
    /// m_sceneShape.
    /// </summary>
    private HkShape m_boxShape = HkShape.Empty;

    /// <summary>
    /// Box around the ghost grids that pass the support filter in GetGhostGridsBoundingBox;
    /// returned for submersion outside block mode.
    /// </summary>
    private HkShape m_submersionBoxShape = HkShape.Empty;

    private HkShape m_sceneShape = HkShape.Empty;

    #region Properties

    internal double CurrentBuildingDistance { get; set; }

    internal MyBlockDefinition CurrentBlockDefinition { get; private set; }

    internal MyGridDataComponentDefinition CurrentGridDataDefinition { get; private set; }

    internal bool ShouldSnap
    {
      get => m_shouldSnap;
      set => m_shouldSnap = value;
    }

    internal bool ShouldSnapByDefault => m_shouldSnapByDefault;

    internal bool LastSnap { get; set; }

    internal bool Snap { get; set; }

    internal bool IsFreeMode { get; set; }

    internal MatrixD CurrentWorldTransform => m_primaryScene.FirstGhostGrid.WorldMatrix;

    internal MatrixD StartTransform { get; set; }

    internal MyEntity FirstGhostGrid => m_primaryScene.FirstGhostGrid;

    internal MySceneBuildingState PrimaryScene => m_primaryScene;

    /// <summary>
    /// Yields the primary scene first and then the copies, in dictionary order.
    /// </summary>
    internal IEnumerable<MySceneBuildingState> Scenes
    {
      get
      {
        yield return m_primaryScene;
        foreach (var scene in m_secondaryScenes.Values)
        {
          yield return scene;
        }
      }
    }

    internal IEnumerable<NeighbourData> Neighbours => m_neighbours;

    internal IEnumerable<MountPointData> MountPoints => m_mountPoints;

    internal MatrixD LastOrientationFreeMode { get; set; }

    internal MatrixD LastOrientationSnappedMode { get; set; }

    internal MyBuildingMode BuildingMode { get; set; }

    internal MyPlacementMode PlacementMode { get; private set; }

    internal bool IsDataReady { get; private set; }

    #endregion

    internal MyBuildingState(MyGridPlacer gridPlacer)
    {
      m_gridPlacer = gridPlacer;
      // Both remembered orientations start as identity, and LastSnap starts from m_shouldSnap,
      // which is initially true.
      LastOrientationSnappedMode = MatrixD.Identity;
      LastOrientationFreeMode = MatrixD.Identity;
      LastSnap = m_shouldSnap;

      BuildingMode = MyBuildingMode.None;
    }

    /// <summary>
    /// Drops the references held on the two box shapes. The scene shape is released only when
    /// m_customShape marks it as owned here; otherwise it refers to a model's, a definition's or
    /// the box's shape.
    /// </summary>
    public void Dispose()
    {
      if (m_boxShape.IsValid)
      {
        m_boxShape.RemoveReference();
        m_boxShape = HkShape.Empty;
      }

      if (m_submersionBoxShape.IsValid)
      {
        m_submersionBoxShape.RemoveReference();
        m_submersionBoxShape = HkShape.Empty;
      }

      if (m_customShape)
      {
        if (m_sceneShape.IsValid)
        {
          m_sceneShape.RemoveReference();
          m_sceneShape = HkShape.Empty;
        }
      }

      m_customShape = false;
    }

    /// <summary>
    /// Block path: the ghost is built from one block definition and kept hidden until the
    /// background pass in GenerateNeighbours finishes and Callback accepts it.
    /// </summary>
    internal void CreateGhostGrid(MyDefinitionId blockDefinitionId)
    {
      PlacementMode = MyPlacementMode.Block;

      // does not add ghost grid to the scene
      m_primaryScene = new MySceneBuildingState(m_gridPlacer);
      m_primaryScene.CreateScene(blockDefinitionId, m_gridPlacer.Scene);

      // Unlike the scene overload, this one does not copy the default into m_shouldSnap, so the
      // current snap setting carries over.
      ShouldSnapDefaultCheck();

      m_primaryScene.SetVisible(false);

      var gridData = m_primaryScene.FirstGhostGrid.Get<MyGridDataComponent>();
      CurrentGridDataDefinition = gridData.Definition;

      var blockDef = MyDefinitionManager.Get<MyBlockDefinition>(blockDefinitionId);
      CurrentBlockDefinition = blockDef;

      var workData = new WorkData
      {
        BlockDefinition = CurrentBlockDefinition,
        GridDataDefinition = CurrentGridDataDefinition
      };

      // Marked not ready until Callback; a newer call with a different block makes an older pass's
      // results be ignored.
      IsDataReady = false;
      m_pendingDitheringUpdate = true;
      // The box must be rebuilt before GeneratePhysicalShape, which may fall back to m_boxShape.
      RecreateBoxShape();
      GeneratePhysicalShape();
      // GenerateNeighbours runs on a worker with workData; Callback then receives the same object.
      Workers.Do(workData, GenerateNeighbours, Callback);
    }

    /// <summary>
    /// Scene path: no worker pass, so the ghost is shown and marked ready at once, and neighbour
    /// and mount point lists keep their previous contents.
    /// </summary>
    internal void CreateGhostGrid(MyObjectBuilder_Scene scene)
    {
      PlacementMode = MyPlacementMode.Scene;

      // does not add ghost grid to the scene
      m_primaryScene = new MySceneBuildingState(m_gridPlacer);
      m_primaryScene.CreateScene(scene, false);

      ShouldSnapDefaultCheck();

      m_shouldSnap = m_shouldSnapByDefault;

      // A scene without a first ghost grid leaves shapes, visibility and readiness untouched.
      if (m_primaryScene.FirstGhostGrid == null) return;

      var gridData = m_primaryScene.FirstGhostGrid.Get<MyGridDataComponent>();
      CurrentGridDataDefinition = gridData.Definition;

      m_primaryScene.SetVisible(true);

      IsDataReady = true;

      m_pendingDitheringUpdate = true;

      RecreateBoxShape();
      GeneratePhysicalShape();
    }

    /// <summary>
    /// OR over all primary ghost grids: one grid whose building component asks to snap is enough;
    /// grids without the component are skipped, and with none the default stays false.
    /// </summary>
    private void ShouldSnapDefaultCheck()
    {
      m_shouldSnapByDefault = false;

      foreach (var grid in m_primaryScene.GhostGrids)
      {
        var gridBuilding = grid.Get<MyGridBuildingComponent>();
        if (gridBuilding != null)
          m_shouldSnapByDefault = m_shouldSnapByDefault || gridBuilding.ShouldSnapByDefault();
      }
    }

    /// <summary>
    /// Picks the collision shape in order: the block model's collision shape, then the definition's
    /// fallback shape, then the box from RecreateBoxShape. Without a current block definition it
    /// goes straight to the box.
    /// </summary>
    private void GeneratePhysicalShape()
    {
      if (m_customShape)
      {
        if (m_sceneShape.IsValid)
        {
          m_sceneShape.RemoveReference();
        }
      }
      m_customShape = false;
      // Cleared first so a shape from a previous ghost is never reused when no source below is
      // valid.
      m_sceneShape = HkShape.Empty;

      if (CurrentBlockDefinition != null)
      {
        // Generate physical shape from physical model
        if (!string.IsNullOrEmpty(((MyPhysicalModelDefinition)CurrentBlockDefinition).Model))
        {
          MyModel modelData = MyModels.GetModelOnlyData(((MyPhysicalModelDefinition)CurrentBlockDefinition).Model);
          m_sceneShape = modelData.CollisionShape;
        }

        // Generate physical shape from positions if model was invalid
        if (!m_sceneShape.IsValid)
        {
          m_sceneShape = CurrentBlockDefinition.GetFallbackShape();
        }
      }

      // Use simple box shape if all else has failed
      if (!m_sceneShape.IsValid)
      {
        m_sceneShape = m_boxShape;
      }
    }

    private void RecreateBoxShape()
    {
      if (m_boxShape.IsValid)
      {
        m_boxShape.RemoveReference();
      }
      // Passing true includes every ghost grid regardless of support, so this box covers the whole
      // ghost.
      BoundingBox localBoundingBox = GetGhostGridsBoundingBox(true);
      m_boxShape = new HkBoxShape(localBoundingBox.HalfExtents);

      if (m_submersionBoxShape.IsValid)
      {
        m_submersionBoxShape.RemoveReference();
      }
      // The default filter may drop grids; see GetGhostGridsBoundingBox.
      localBoundingBox = GetGhostGridsBoundingBox();
      m_submersionBoxShape = new HkBoxShape(localBoundingBox.HalfExtents);
    }

    public HkShape GetPhysicalShape()
    {
      return m_sceneShape;
    }

    public HkShape GetSubmersionPhysicalShape()
    {
      // A single block uses its real collision shape for submersion; scenes use the filtered box.
      if (PlacementMode == MyPlacementMode.Block) return m_sceneShape;
      return m_submersionBoxShape;
    }

    /// <summary>
    /// Returns the union of ghost grid boxes in the primary grid's local space, each mapped through
    /// its world matrix times the primary's inverse. Unless ignoreSupportCriteria is set, a grid is
    /// included when the primary scene can be supported or the grid itself cannot; so if the
    /// primary cannot be supported, only grids that also cannot are counted. With no grid included
    /// the box stays invalid.
    /// </summary>
    public BoundingBox GetGhostGridsBoundingBox(bool ignoreSupportCriteria = false)
    {
      var result = BoundingBox.CreateInvalid();
      MatrixD primGridInverse = PrimaryScene.FirstGhostGrid.PositionComp.WorldMatrixInvScaled;
      foreach (var gridState in PrimaryScene.GhostGridBuildingStates)
      {
        if (ignoreSupportCriteria || (PrimaryScene.CanBeSupported || !gridState.CanBeSupported))
        {
          var gridData = gridState.GhostGrid.Components.Get<MyGridDataComponent>();
          var relBoundingBox = gridData.LocalBoundingBox.Transform((Matrix)(gridState.GhostGrid.PositionComp.WorldMatrix * primGridInverse));
          result.Include(ref relBoundingBox);
        }
      }
      return result;
    }

    /// <summary>
    /// Makes the copies match gridOffsets: offsets that are new get a copy, offsets that are absent
    /// lose theirs, and existing copies are left where they are.
    /// </summary>
    internal void UpdateSecondaryGhostGrids(List<Vector3I> gridOffsets)
    {
      // Starts with every current key; each requested offset is struck off, and what remains is
      // removed after the loop.
      var removedOffsets = new List<Vector3I>(m_secondaryScenes.Keys);

      var firstGridData = FirstGhostGrid.Components.Get<MyGridDataComponent>();
      var worldMatrix = FirstGhostGrid.WorldMatrix;
      // The per-axis ratio of the grid's local box to its cell size, so offset times Size times
      // scale equals offset times box size on that axis.
      Vector3 scale = firstGridData.LocalBoundingBox.Size / firstGridData.Size;
      foreach (var offset in gridOffsets)
      {
        removedOffsets.Remove(offset);

        // Also makes a repeated offset in gridOffsets harmless, since AddCopy has already added
        // it.
        if (m_secondaryScenes.ContainsKey(offset)) continue;

        // Example: box size (2.5, 1.25, 1.25) with Size 1.25 gives scale (2, 1, 1); offset (1, 0,
        // -1) moves 2.5 along Right and 1.25 against Backward.
        Vector3D offsetRight = offset.X * firstGridData.Size * scale.X * worldMatrix.Right;
        Vector3D offsetUp = offset.Y * firstGridData.Size * scale.Y * worldMatrix.Up;
        Vector3D offsetBackward = offset.Z * firstGridData.Size * scale.Z * worldMatrix.Backward;
        Vector3D placementPosition = worldMatrix.Translation + offsetRight + offsetUp + offsetBackward;

        AddCopy(offset, placementPosition);
      }

      foreach (var offset in removedOffsets)
      {
        MySceneBuildingState scene;
        if (m_secondaryScenes.TryGetValue(offset, out scene))
        {
          scene.Clear();
          m_secondaryScenes.Remove(offset);
        }
      }
    }

    /// <summary>
    /// Builds a copy of the primary's original scene at position, keeping the primary's current
    /// rotation, and registers it under offset.
    /// </summary>
    private void AddCopy(Vector3I offset, Vector3D position)
    {
      var scene = new MySceneBuildingState(m_gridPlacer);

      var objBuilder = m_primaryScene.OriginalScene.Clone() as MyObjectBuilder_Scene;

      // Block copies get their own random orientation, written into the first block of the first
      // entity's grid data before the scene is built.
      if (PlacementMode == MyPlacementMode.Block)
      {
        var randomRotation = (Matrix)m_gridPlacer.RotationHandler.GenerateRandomRotation(this, true);
        var orientation = new MyBlockOrientation(ref randomRotation);
        objBuilder.Entities[0].ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>().Blocks[0].Orientation = orientation;
      }

      m_gridPlacer.Scene.RemapObject(objBuilder);
      scene.CreateScene(objBuilder, true);

      // Only the translation is replaced, so the copy shares the primary's orientation in the
      // world.
      var transform = m_primaryScene.CurrentWorldTransform;
      transform.Translation = position;
      scene.SetTransform(transform);

      m_secondaryScenes.Add(offset, scene);
    }

    /// <summary>
    /// Clears every copy's scene before emptying the dictionary so no copy is left in the scene
    /// untracked.
    /// </summary>
    internal void ClearSecondaryGhostGrids()
    {
      foreach (var scene in m_secondaryScenes.Values)
      {
        scene.Clear();
      }
      m_secondaryScenes.Clear();
    }

    /// <summary>
    /// Runs after GenerateNeighbours with the same WorkData; it returns early if the ghost was
    /// closed or cleared meanwhile.
    /// </summary>
    private void Callback(WorkData workData)
    {
      if (m_primaryScene.FirstGhostGrid == null || m_primaryScene.FirstGhostGrid.MarkedForClose) return;
      if (CurrentBlockDefinition == null) return;
      // Results are kept only if the block did not change during the pass. The ghost is shown
      // and marked ready only by the pass for the current block.
      if (CurrentBlockDefinition == workData.BlockDefinition)
      {
        m_neighbours = workData.Neighbours;
        m_mountPoints = workData.MountPoints;
        m_primaryScene.SetVisible(true);
        IsDataReady = true;
      }
    }

    /// <summary>
    /// Worker-side pass: walks every orientation allowed by the block's rotation mode and collects
    /// neighbour cells and rotated mount points into workData.
    /// </summary>
    private void GenerateNeighbours(WorkData workData)
    {
      ProfilerShort.Begin("Prepare neighbours");

      var buildableDefinition = workData.BlockDefinition as MyBuildableBlockDefinition;

      Medieval.ObjectBuilders.Definitions.Block.MyRotationMode rotationMode = Medieval.ObjectBuilders.Definitions.Block.MyRotationMode.AroundAll;
      // Non-buildable definitions are treated as freely rotatable.
      if (buildableDefinition != null) rotationMode = buildableDefinition.Rotation;

      BoundingBox boundingBox = workData.BlockDefinition.BoundingBox;
      // Translation from the grid's cell origin to the block's box centre: a box from (0,0,0) to
      // (2,1,1) has centre (1,0.5,0.5), which gives (0.5,0,0) times Size, or (0.125,0,0) at Size
      // 0.25.
      var blockCenterMat = Matrix.CreateWorld(workData.GridDataDefinition.Size * (boundingBox.Center - 0.5f));

      // Shared across all orientations, so a cell already recorded under one orientation is not
      // added again under a later one.
      var processedPos = new HashSet<Vector3I>();

      foreach (var upDirection in Base6Directions.EnumDirections)
      {
        // A single-axis mode keeps one up direction, leaving 4 forwards; AroundAll yields 6 ups
        // times 4 forwards, 24 orientations.
        if ((rotationMode == Medieval.ObjectBuilders.Definitions.Block.MyRotationMode.AroundX) && (upDirection != Base6Directions.Direction.Right)) continue;
        if ((rotationMode == Medieval.ObjectBuilders.Definitions.Block.MyRotationMode.AroundY) && (upDirection != Base6Directions.Direction.Up)) continue;
        if ((rotationMode == Medieval.ObjectBuilders.Definitions.Block.MyRotationMode.AroundZ) && (upDirection != Base6Directions.Direction.Forward)) continue;
        foreach (var forwardDirection in Base6Directions.EnumDirections)
        {
          // Forward must be perpendicular to up, so the same and opposite directions are skipped.
          if (forwardDirection == upDirection || forwardDirection == Base6Directions.GetOppositeDirection(upDirection))
            continue;

          MyBlockOrientation blockOrient = new MyBlockOrientation(forwardDirection, upDirection);

          // if the block is big, check it's right neighbors
          var isLarge = workData.GridDataDefinition.Size > 0.25f;

          GenerateNeighbours(workData, processedPos, blockOrient, isLarge);

          GenerateMountpoints(workData, buildableDefinition, blockCenterMat, blockOrient);
        }
      }

      ProfilerShort.End();
    }

    /// <summary>
    /// For each cell of the block in this orientation, records the six face-adjacent cells and,
    /// when CheckNeighbouringEdges is set, the twelve edge-adjacent cells, each tagged with
    /// blockOrient. Each neighbour is added to processedPos after the check so it is listed only
    /// once in the whole pass.
    /// </summary>
    private static void GenerateNeighbours(WorkData workData, HashSet<Vector3I> processedPos, MyBlockOrientation blockOrient, bool isLarge)
    {
      foreach (Vector3I positionOffset in workData.BlockDefinition.Positions)
      {
        Vector3I offsetGridPosition = MyBlock.BlockLocalToGridCoords(Vector3I.Zero, positionOffset, blockOrient);

        // On grids larger than 0.25 the block's own cells are listed too; they are not put in
        // processedPos, so they can appear again under other orientations unless reached earlier
        // as a neighbour.
        if (isLarge && !processedPos.Contains(offsetGridPosition))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = offsetGridPosition, BlockOrientation = blockOrient});
        }

        var positionToTest = offsetGridPosition + Vector3I.Left;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        positionToTest = offsetGridPosition + Vector3I.Right;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        positionToTest = offsetGridPosition + Vector3I.Forward;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        positionToTest = offsetGridPosition + Vector3I.Backward;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        positionToTest = offsetGridPosition + Vector3I.Up;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        positionToTest = offsetGridPosition + Vector3I.Down;
        if (!processedPos.Contains(positionToTest))
        {
          workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
        }
        processedPos.Add(positionToTest);

        // The twelve diagonal cells sharing an edge with the cell, paired across the three axes.
        var buildableBlockDefinition = workData.BlockDefinition as MyBuildableBlockDefinition;
        if (buildableBlockDefinition != null && buildableBlockDefinition.CheckNeighbouringEdges)
        {
          positionToTest = offsetGridPosition + Vector3I.Right + Vector3I.Up;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Left + Vector3I.Up;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Right + Vector3I.Down;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Left + Vector3I.Down;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Backward + Vector3I.Up;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Forward + Vector3I.Up;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Backward + Vector3I.Down;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Forward + Vector3I.Down;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Right + Vector3I.Backward;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Left + Vector3I.Backward;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Right + Vector3I.Forward;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);

          positionToTest = offsetGridPosition + Vector3I.Left + Vector3I.Forward;
          if (!processedPos.Contains(positionToTest))
          {
            workData.Neighbours.Add(new NeighbourData {GridPosition = positionToTest, BlockOrientation = blockOrient});
          }
          processedPos.Add(positionToTest);
        }
      }
    }

    /// <summary>
    /// For buildable blocks only, copies each enabled mount point with its normal and box moved by
    /// the centre translation and then turned by the orientation.
    /// </summary>
    private static void GenerateMountpoints(WorkData workData, Medieval.Definitions.Block.MyBuildableBlockDefinition buildableDef, Matrix blockCenterMat, MyBlockOrientation blockOrient)
    {
      if (buildableDef != null)
      {
        Matrix blockOrientationMat;
        blockOrient.GetMatrix(out blockOrientationMat);

        Matrix mat;
        // Row-vector order: blockCenterMat is applied before blockOrientationMat.
        Matrix.Multiply(ref blockCenterMat, ref blockOrientationMat, out mat);

        foreach (var mountPoint in buildableDef.MountPoints)
        {
          if (mountPoint.Enabled)
          {
            var newMountPoint = new Medieval.Definitions.Block.BlockMountPoint
            {
              Default = mountPoint.Default,
              Enabled = true,
              Name = mountPoint.Name
            };

            // TransformNormal ignores the translation, so only the orientation turns the normal.
            newMountPoint.Normal = Vector3.TransformNormal(mountPoint.Normal, ref mat);
            var obb = mountPoint.BoundingBox;
            obb.Transform(ref mat);
            newMountPoint.BoundingBox = obb;

            var newData = new MountPointData
            {
              MountPoint = newMountPoint,
              BlockOrientation = blockOrient
            };

            workData.MountPoints.Add(newData);
          }
        }
      }
    }

    internal void SetTransform(MatrixD newTransform)
    {
      m_primaryScene.SetTransform(newTransform);
    }

    /// <summary>
    /// While snapping, or when ignoreSnap is set, a buildable definition's rotation mode wins;
    /// otherwise the first ghost grid's building component decides.
    /// </summary>
    internal Medieval.ObjectBuilders.Definitions.Block.MyRotationMode GetRotationMode(bool ignoreSnap = false)
    {
      var buildableDefinition = CurrentBlockDefinition as Medieval.Definitions.Block.MyBuildableBlockDefinition;
      if (ignoreSnap || Snap)
      {
        if (buildableDefinition != null) return buildableDefinition.Rotation;
      }
      return m_primaryScene.FirstGhostGrid.Components.Get<Medieval.Entities.Components.Grid.MyGridBuildingComponent>().GetRotationMode();
    }

    /// <summary>
    /// With updateHighlight set this runs only once after each ghost creation; passing false
    /// applies the value on every call.
    /// </summary>
    internal void UpdateDithering(float ditherValue, bool updateHighlight = true)
    {
      if (m_pendingDitheringUpdate || !updateHighlight)
      {
        UpdateDitheringInternal(m_primaryScene, ditherValue, updateHighlight);
        foreach (var scene in m_secondaryScenes.Values)
        {
          UpdateDitheringInternal(scene, ditherValue, updateHighlight);
        }
        m_pendingDitheringUpdate = false;
      }
    }

    private void UpdateDitheringInternal(MySceneBuildingState scene, float ditherValue, bool updateHighlight)
    {
      foreach (var ghostGrid in scene.GhostGrids)
      {
        // Ghost grids without a render component are skipped.
        if (ghostGrid.Render != null) ghostGrid.Render.UpdateDithering(ditherValue, updateHighlight);
      }
    }

    /// <summary>
    /// Removes the copies and the primary ghost and forgets the lists and current definitions; the
    /// shapes stay until the next creation or Dispose.
    /// </summary>
    internal void Clear()
    {
      ClearSecondaryGhostGrids();
      m_primaryScene.Clear();
      foreach (var scene in m_secondaryScenes)
      {
        scene.Value.Clear();
      }
      m_secondaryScenes.Clear();

      m_neighbours.Clear();
      m_mountPoints.Clear();

      // Resetting the block definition makes a pending Callback return without publishing.
      CurrentBlockDefinition = null;
      CurrentGridDataDefinition = null;
    }
  }
}
