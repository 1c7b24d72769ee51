/*
 * Drives the grid placement tool once per fixed update. When the building state has data, it
 * recomputes the hit entity and ghost transform, validates every ghost scene, expands line and
 * plane modes into extra ghost cells or removal selections, and then draws. Validation runs in
 * stages for each scene: placement-rule and area permissions at sample points, resource
 * requirements, voxel submersion, merge eligibility with the grabbed grid, and a physics
 * penetration query that can defer to a block-by-block overlap test. Results go into shared fields
 * (m_lastValid, m_lastObstructingEntity and each scene's IsValid), which later highlighting and
 * drawing read. The removal selection is kept in m_blockRemLocations so that only cells whose
 * membership changed get their highlight switched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Constants;
using Sandbox.Game.Entities;
using Sandbox.Game.WorldEnvironment;
using Havok;
using Medieval.Definitions.Block;
using Medieval.Definitions.Session.Building;
using Medieval.Entities.Block;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.GameSystems.Building;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entities;
using VRage.Entities.Gravity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Grid;
using VRage.Physics;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRageMath;

namespace Medieval.GameSystems.Building
{
    public partial class MyGridPlacer : MySessionComponent
    {
        /// <summary>
        /// Order matters here. The transform is set before CheckPlacementValid so that validity
        /// reflects this frame's pose, and LastSnap is copied after the checks so the next frame
        /// can compare its snap against this one.
        /// </summary>
        [FixedUpdate(false)]
        private void Update()
        {
            // Without ready data there is no ghost to test, so the placement is reported invalid
            // and returns before any profiler block is opened.
            if (!m_currentBuildingState.IsDataReady)
            {
                m_lastValid = false;
                return;
            }

            ProfilerShort.Begin("Grid Placer");

            // The ghost follows the crosshair only when building is not held on button press, or
            // when the grid picked up for moving is dynamic; otherwise it keeps its current
            // transform.
            if (!m_holdBuildingOnBtnDown || (m_lastBoomerangData.SelectedGridData != null && 
                m_lastBoomerangData.SelectedGridData.Entity != null && !m_lastBoomerangData.SelectedGridData.Entity.Physics.IsStatic))
            {
                // Line, plane and removal drags keep their anchor fixed while the drag extends, so
                // only no-mode and single-block placement recompute it. Submersion is cleared
                // before CalculateHitEntity so that the value read later this frame is never the
                // previous frame's.
                if (m_currentBuildingState.BuildingMode == MyBuildingMode.None || m_currentBuildingState.BuildingMode == MyBuildingMode.Block)
                {
                    m_currentSubmersion = null;
                    CalculateHitEntity();
                    MatrixD transform = CalculateBuildTransform();
                    ProfilerShort.Begin("Set Transform");
                    m_currentBuildingState.SetTransform(transform);
                    ProfilerShort.End();
                }
            }

            ProfilerShort.Begin("Check Obstructions");
            // Validation is skipped while the rotation animation plays, so m_lastValid and the
            // scene highlights stay as they were for the last settled pose.
            if (!m_rotationHandler.IsAnimating)
            {
                CheckPlacementValid();
            }
            ProfilerShort.End();

            // Closes the outer "Grid Placer" profiler block; the early return above exits before
            // that block is opened, so it never needs closing there.
            ProfilerShort.End();

            // save last snap
            m_currentBuildingState.LastSnap = m_currentBuildingState.Snap;
            // Every drag mode except plain block placement and single-block removal (line, plane
            // and their removal variants) needs its secondary cells recomputed each frame.
            if (m_currentBuildingState.BuildingMode != MyBuildingMode.None && m_currentBuildingState.BuildingMode != MyBuildingMode.Block
                && m_currentBuildingState.BuildingMode != MyBuildingMode.RemoveBlock)
            {
                UpdateLinePlaneBuilding();
            }
            m_lastElapsedGameTime = MySession.Static.ElapsedGameTime;
            Draw();
        }

        /// <summary>
        /// Turns the camera ray into a cell offset from the drag anchor. It then fills either the
        /// secondary ghost cells (Line, Plane) or the set of cells to remove (RemoveLine,
        /// RemovePlane).
        /// </summary>
        private void UpdateLinePlaneBuilding()
        {
            if (m_currentBuildingState.FirstGhostGrid == null)
            {
                return;
            }

            var firstGridData = m_currentBuildingState.FirstGhostGrid.Components.Get<MyGridDataComponent>();

            if (firstGridData != null)
            {
                if (MySector.ActiveCamera == null)
                {
                    return;
                }

                MatrixD camWorld = MySector.ActiveCamera.GetWorldMatrix();
                MatrixD trans;
                // For removal, the anchor is the hit block's cell on the target grid, so the
                // planes pass through that block rather than through the ghost.
                if (m_gridDataRemBlocks != null && 
                    (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine || 
                    (m_currentBuildingState.BuildingMode == MyBuildingMode.RemovePlane && m_lastHitData.Block != null)))
                {
                    if (m_gridDataRemBlocks.Entity == null)
                    {
                        return;
                    }
                    trans = m_gridDataRemBlocks.GetGridPositionLocalMatrix(m_lastHitData.Block.Position, MyBlockOrientation.Identity);
                    trans *= m_gridDataRemBlocks.Entity.WorldMatrix;
                }
                else
                {
                    // For placement, the anchor is cell zero of the first ghost grid, taken in
                    // world space.
                    trans = firstGridData.GetGridPositionWorldMatrix(Vector3I.Zero, MyBlockOrientation.Identity);
                }
                // The three planes pass through the anchor, with normals along its forward, up and
                // right axes, so each plane holds one pair of build axes.
                var planeV = new PlaneD(trans.Translation, trans.Forward);
                var planeH = new PlaneD(trans.Translation, trans.Up);
                var planeL = new PlaneD(trans.Translation, trans.Right);

                Vector3D camPos = camWorld.Translation;
                Vector3D camDir = camWorld.Forward;

                var interV = planeV.Intersection(ref camPos, ref camDir);
                var interH = planeH.Intersection(ref camPos, ref camDir);
                var interL = planeL.Intersection(ref camPos, ref camDir);

                // With a unit view direction, the dot of camDir with (camera minus hit point) is
                // minus the distance along the ray. It is therefore negative for hits in front of
                // the camera and positive for hits behind it.
                var dirV = camWorld.Translation - interV;
                var dirH = camWorld.Translation - interH;
                var dirL = camWorld.Translation - interL;

                double dotV = Vector3D.Dot(camDir, dirV);
                double dotH = Vector3D.Dot(camDir, dirH);
                double dotL = Vector3D.Dot(camDir, dirL);
                
                // Hits behind the camera are ruled out by giving them the lowest possible score.
                if (dotV > 0)
                {
                    dotV = double.NegativeInfinity;
                }
                if (dotH > 0)
                {
                    dotH = double.NegativeInfinity;
                }
                if (dotL > 0)
                {
                    dotL = double.NegativeInfinity;
                }

                // Picks the highest score, which is the nearest intersection in front of the
                // camera. Ties fall through to the later branches, so if all three hits are ruled
                // out, interH is used.
                Vector3D releasePos;
                if (dotV > dotH)
                {
                    if (dotL > dotV)
                    {
                        releasePos = interL;
                    }
                    else
                    {
                        releasePos = interV;
                    }
                }
                else if (dotL > dotH)
                {
                    releasePos = interL;
                }
                else
                {
                    releasePos = interH;
                }

                // Converts the chosen hit into anchor-local metres. Line modes then keep only the
                // dominant axis, so a line always runs along one grid axis.
                MatrixD inv = MatrixD.Invert(trans);
                releasePos = Vector3D.Transform(releasePos, inv);
                if (m_currentBuildingState.BuildingMode == MyBuildingMode.Line || m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine)
                {
                    releasePos = Vector3D.DominantAxisProjection(releasePos);
                }

                // Dividing by cell size turns metres into cells. Placement divides by the first
                // ghost grid's local box size on each axis, and removal divides by the target
                // grid's cell size.
                if (m_currentBuildingState.BuildingMode == MyBuildingMode.Line || m_currentBuildingState.BuildingMode == MyBuildingMode.Plane)
                {
                    releasePos = releasePos / firstGridData.LocalBoundingBox.Size;
                }
                else
                {
                    releasePos = releasePos / m_gridDataRemBlocks.Size;
                }

                // Truncates toward zero, so the drag grows only once the point is a full cell
                // away; for example, (2.7, -1.3, 0.4) becomes (2, -1, 0).
                Vector3I localGridPos = new Vector3I(releasePos.X >= 0 ? (int)Math.Floor(releasePos.X) : (int)Math.Ceiling(releasePos.X),
                    releasePos.Y >= 0 ? (int)Math.Floor(releasePos.Y) : (int)Math.Ceiling(releasePos.Y),
                    releasePos.Z >= 0 ? (int)Math.Floor(releasePos.Z) : (int)Math.Ceiling(releasePos.Z));

                // gap is the box extent in cells on each axis, counting the anchor cell; an offset
                // of (2, -1, 0) gives (3, 2, 1).
                var gap = new Vector3I(Math.Abs(localGridPos.X), Math.Abs(localGridPos.Y), Math.Abs(localGridPos.Z)) + Vector3I.One;
                int gapSize = gap.Size;
                // Once the box reaches the limit, the axes share one budget of MAX_GRIDS_PLACE,
                // spent in X, Y, Z order. X is capped at the whole budget, Y at what X leaves, and
                // Z at what remains, with signs kept. If |X| already uses the whole budget, Y and
                // Z become zero.
                if (gapSize >= MAX_GRIDS_PLACE)
                {
                    gapSize = MAX_GRIDS_PLACE;
                    if (Math.Abs(localGridPos.X) > MAX_GRIDS_PLACE)
                    {
                        localGridPos.X = MAX_GRIDS_PLACE * Math.Sign(localGridPos.X);
                    }
                    int absX = Math.Abs(localGridPos.X);
                    gapSize -= absX;
                    if (Math.Abs(localGridPos.Y) > gapSize)
                    {
                        localGridPos.Y = gapSize * Math.Sign(localGridPos.Y);
                    }
                    int absY = Math.Abs(localGridPos.Y);
                    gapSize -= absY;
                    if (Math.Abs(localGridPos.Z) > gapSize)
                    {
                        localGridPos.Z = gapSize * Math.Sign(localGridPos.Z);
                    }
                }

                // The box spans from the anchor to the clamped offset in either direction. max
                // plus One is passed as the range bound so that the offset cell itself is
                // enumerated.
                var min = Vector3I.Min(Vector3I.Zero, localGridPos);
                var max = Vector3I.Max(Vector3I.Zero, localGridPos);

                var newGhostGrids = new List<Vector3I>();

                if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine || 
                    (m_currentBuildingState.BuildingMode == MyBuildingMode.RemovePlane && m_lastHitData.Block != null))
                {
                    // Removal cells are stored in the target grid's coordinates by adding the hit
                    // block's position to each offset; the hit cell itself is included.
                    foreach (var ghostGridLocation in Vector3I.EnumerateRange(min, max + Vector3I.One))
                    {
                        var blockPos = ghostGridLocation + m_lastHitData.Block.Position;
                        newGhostGrids.Add(blockPos);
                    }

                    // The previous selection is diffed against the new one to switch highlights.
                    // That call consumes the old list, and the new list then replaces it.
                    if (m_blockRemLocations != null)
                    {
                        UpdateHighlightRemoveBlocks(m_blockRemLocations, newGhostGrids);
                    }
                    m_blockRemLocations = newGhostGrids;
                }
                else
                {
                    foreach (var ghostGridLocation in Vector3I.EnumerateRange(min, max + Vector3I.One))
                    {
                        // The zero offset is the first ghost grid itself, so only the extra cells
                        // become secondary ghosts.
                        if (ghostGridLocation != Vector3I.Zero)
                        {
                            newGhostGrids.Add(ghostGridLocation);
                        }
                    }

                    m_currentBuildingState.UpdateSecondaryGhostGrids(newGhostGrids);
                }
            }
        }

        /// <summary>
        /// Switches removal highlights by difference. Blocks in cells newly added to the selection
        /// get a short translucent red highlight, and blocks in cells that left it get a highlight
        /// call with -1. oldRemLocations is changed in place, so callers must not reuse it; with no
        /// new list, every old cell goes through the second loop.
        /// </summary>
        private void UpdateHighlightRemoveBlocks(List<Vector3I> oldRemLocations, List<Vector3I> newRemLocations = null)
        {
            List<MyBlock> tmpBlocksList = PoolManager.Get<List<MyBlock>>();

            // The alpha of 20 out of 255 keeps the red tint faint.
            var highLightColor = Color.Red;
            highLightColor.A = 20;

            var gridRenderer = m_gridDataRemBlocks.Entity.Render as MyRenderComponentGrid;

            if (newRemLocations != null)
            {
                foreach (var newHighlightPosition in newRemLocations)
                {
                    if (!oldRemLocations.Contains(newHighlightPosition))
                    {
                        m_gridDataRemBlocks.GetBlocks(newHighlightPosition, tmpBlocksList);
                        if (gridRenderer != null)
                        {
                            foreach (MyBlock blockAt in tmpBlocksList)
                            {
                                gridRenderer.HighlightBlock(blockAt, highLightColor, 0.1f);
                            }
                        }
                    }

                    // Removing each cell that is still selected leaves oldRemLocations holding
                    // only the cells that left the selection, which the next loop handles.
                    oldRemLocations.Remove(newHighlightPosition);
                }

                tmpBlocksList.Clear();
            }

            if (oldRemLocations != null && m_gridDataRemBlocks != null && m_gridDataRemBlocks.Entity != null)
            {
                foreach (var removedHighlightPosition in oldRemLocations)
                {
                    m_gridDataRemBlocks.GetBlocks(removedHighlightPosition, tmpBlocksList);
                    if (gridRenderer != null)
                    {
                        foreach (MyBlock blockAt in tmpBlocksList)
                        {
                            gridRenderer.HighlightBlock(blockAt, highLightColor, -1);
                        }
                    }
                }
            }
            
            PoolManager.Return(ref tmpBlocksList);
        }

        /// <summary>
        /// Chooses the allowed voxel submersion range for the current placement. A block definition
        /// with its own VoxelPlacement wins; otherwise the first ghost grid's building component
        /// supplies the range. Either source gives its static mode when the boomerang data is valid
        /// and its dynamic mode otherwise. If neither source applies, the built-in default is
        /// returned.
        /// </summary>
        private BlockVoxelSubmersion GetCurrentBlockVoxelSubmersion()
        {
            BlockVoxelSubmersion placement = new BlockVoxelSubmersion(0, 0.15f);

            MyBuildableBlockDefinition buildableBlockDefinition = m_currentBuildingState.CurrentBlockDefinition as MyBuildableBlockDefinition;
            if (buildableBlockDefinition != null && buildableBlockDefinition.VoxelPlacement.HasValue)
            {
                placement = m_lastBoomerangData.IsValid ? buildableBlockDefinition.VoxelPlacement.Value.StaticMode : buildableBlockDefinition.VoxelPlacement.Value.DynamicMode;
            }
            else
            {
                var gridBuildingComp = m_currentBuildingState.FirstGhostGrid.Get<MyGridBuildingComponent>();
                if (gridBuildingComp != null)
                {
                    var voxelPlacement = gridBuildingComp.GetVoxelPlacement();
                    placement = m_lastBoomerangData.IsValid ? voxelPlacement.StaticMode : voxelPlacement.DynamicMode;
                }
            }
            return placement;
        }

        /// <summary>
        /// Checks if placement of ghost grids is be valid.
        /// </summary>
        private void CheckPlacementValid()
        {
            // Counts the scenes already processed, so that in line and plane modes only the first
            // scene may move or combine with the grabbed grid. m_lastValid ends up holding the
            // result of the last scene checked.
            int currentValidSceneIdx = 0;
            foreach (var sceneState in m_currentBuildingState.Scenes)
            {
                var gridData = sceneState.FirstGhostGrid.Components.Get<MyGridDataComponent>();

                var voxelSettings = GetCurrentBlockVoxelSubmersion();

                // By default, the check point is the ghost's world box centre and the orientation
                // comes from its world matrix; with a block definition, only this centre is
                // permission-checked.
                Vector3D checkPointFrontBox = gridData.WorldBoundingBox.Center;
                MatrixD trans = sceneState.FirstGhostGrid.WorldMatrix;
                Quaternion quat = Quaternion.CreateFromForwardUp((Vector3)trans.Forward, (Vector3)trans.Up);
                quat.Normalize();
                var shape = m_currentBuildingState.GetPhysicalShape();
                var checkPoints = PoolManager.Get<List<Vector3D>>();
                checkPoints.Add(checkPointFrontBox);

                BoundingBox bbox;

                if (m_currentBuildingState.CurrentBlockDefinition != null)
                {
                    bbox = MyModels.GetModelOnlyData(m_currentBuildingState.CurrentBlockDefinition.Model).BoundingBox;
                }
                else
                {
                    // Without a block definition, the ghost grids' combined box is taken in grid
                    // space. Its centre and eight corners are moved into world space, so
                    // permissions are checked at every corner and the penetration query is centred
                    // on the box.
                    bbox = m_currentBuildingState.GetGhostGridsBoundingBox(true);

                    trans = gridData.Entity.WorldMatrix;
                    checkPointFrontBox = bbox.Center;
                    checkPointFrontBox = Vector3D.Transform(checkPointFrontBox, trans);
                    foreach (Vector3D point in bbox.Corners)
                    {
                        Vector3D tp = point;
                        var p = Vector3D.Transform(tp, trans);
                        checkPoints.Add(p);
                    }
                }

                // An invalid shape ends the whole method with the placement reported valid and
                // unobstructed; later scenes are not checked this frame.
                if (!shape.IsValid)				// didn't get a valid shape? (eg. off world)
                {
                    m_lastValid = true;
                    m_lastObstructingEntity = null;
                    return;
                }

                // block permissions
                foreach (var point in checkPoints)
                {
                    // If any one sample point lacks permission, the placement fails. No
                    // obstructing entity is reported, since nothing physical blocks it.
                    if (!IsPermissionsValid(MySession.Static.LocalIdentityId, point, m_currentBuildingState.CurrentBlockDefinition?.Id))
                    {
                        m_lastValid = false;
                        m_lastObstructingEntity = null;
                        return;
                    }
                }
                
                // Check build requirements
                MyBlockRequirements.ItemAndAmount item;
                // Missing resources also fail the placement without an obstructor.
                if (!CheckBuildRequirements(out item))
                {
                    m_lastValid = false;
                    m_lastObstructingEntity = null;
                    return;
                }

                // check for obstructions
                bool valid = true;
                MyEntity obstructingEntity = null;

                if (!voxelSettings.IsValid)
                {
                    valid = false;
                }
                else
                {
                    float radius = 0;
                    // The convex radius is set to 1% of the cell size for the tests below, for
                    // example 0.025 with a cell size of 2.5. The original value is kept in radius
                    // and restored on every path that leaves this branch.
                    if (shape.IsConvex)				// for convex shapes, adjust radius to make raytrace near miss still mean failure
                    {
                        radius = shape.ConvexRadius;                        
                        shape.ConvexRadius = gridData.Size * 0.01f;
                    }

                    // This voxel result can be overwritten by IsMergePossible below when moving or
                    // combining is allowed.
                    valid = TestVoxel(shape, voxelSettings);
                    
                    bool isLineOrPlane = (m_currentBuildingState.BuildingMode == MyBuildingMode.Line || m_currentBuildingState.BuildingMode == MyBuildingMode.Plane);
                    bool allowMoveCombine = true;
                    if (isLineOrPlane && currentValidSceneIdx != 0)
                    {
                        allowMoveCombine = false;
                    }

                    // If the grabbed grid is gone or closing, checking stops for this and all
                    // later scenes after the radius is restored, leaving m_lastValid and the scene
                    // states unchanged.
                    if (m_lastBoomerangData.SelectedGridData != null && (m_lastBoomerangData.SelectedGridData.Entity == null || m_lastBoomerangData.SelectedGridData.Entity.MarkedForClose))
                    {
                        if (shape.IsConvex)
                        {
                            shape.ConvexRadius = radius;
                        }
                        return;
                    }

                    // Blueprint ghost grids never go through the merge test here, so they keep
                    // their TestVoxel result.
                    var blueprintGridTag = sceneState.FirstGhostGrid.Definition.Tags.Contains(MyGridFamilyDefinition.BlueprintGridTag);

                    if (!blueprintGridTag)
                    {
                        // Moving or combining also requires no positive submersion, valid
                        // boomerang data and a small-to-large id of -1. When all of these hold,
                        // the merge test's answer replaces the voxel result.
                        allowMoveCombine = allowMoveCombine && (m_currentSubmersion == null || m_currentSubmersion.Value <= 0) && m_lastBoomerangData.IsValid && m_smallToLargeId == -1;

                        // allow combining/moving grids only if one item is being placed -- or if its the valid scene! in which case its the grid being dragged -- also only combine if it has not snapped
                        if (allowMoveCombine)
                        {
                            valid = IsMergePossible(gridData, m_lastBoomerangData.SelectedGridData);
                        }                      
                    }

                    if (valid)
                    {
                        // The physics test runs only if the earlier stages passed, and it decides
                        // which entity, if any, is reported as the obstructor.
                        valid = TestObstructed(gridData, shape, ref trans, ref checkPointFrontBox, ref quat, ref obstructingEntity);
                    }

                    if (shape.IsConvex)                     // restore convex to original
                    {
                        shape.ConvexRadius = radius;
                    }
                }

                var gridRenderer = sceneState.FirstGhostGrid.Render as MyRenderComponentGrid;
                // Highlights change only when the result differs from the scene's previous
                // IsValid, so the renderer is not given the same instruction every frame. IsValid
                // is updated afterwards.
                if (gridRenderer != null)
                {
                    // highlight the grid if invalid
                    if (!valid && sceneState.IsValid)
                    {
                        gridRenderer.Highlight(Color.Red, 2.0f);
                    }
                    else if (valid && !sceneState.IsValid)
                    {
                        gridRenderer.Highlight(null, -1);
                    }
                }

                m_lastValid = valid;
                m_lastObstructingEntity = obstructingEntity;
                sceneState.IsValid = valid;
                currentValidSceneIdx++;
            }
        }
        
        /// <summary>
        /// Reports whether the local player can afford the current block. With no building state it
        /// fails, and with no block definition nothing is charged. Inventories are checked only
        /// when session settings require resources and the local identity is not in admin mode. A
        /// missing character or inventory list fails, and an unaffordable cost is returned through
        /// item.
        /// </summary>
        private bool CheckBuildRequirements(out MyBlockRequirements.ItemAndAmount item)
        {
            item = default(MyBlockRequirements.ItemAndAmount);

            if (m_currentBuildingState == null)
            {
                return false;
            }

            if (m_currentBuildingState.CurrentBlockDefinition == null)
            {
                return true;
            }

            MyObjectBuilder_MedievalSessionSettings medievalSettings = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;

            if (medievalSettings != null && medievalSettings.BuildingRequiresResources && MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId) == false)
            {
                // get local character
                var localCharacter = MySession.Static?.LocalCharacter;

                // check inventory components
                var inventories = localCharacter?.Components?.GetComponents<MyInventoryBase>();
                if (inventories == null)
                {
                    return false;
                }

                MyBlockRequirements.ItemAndAmount cost;
                bool res;
                // Looks up the definition's required construction item and amount, then tests them
                // against the character's inventories.
                MyBlockRequirements.GetRequiredConstructionItem(m_currentBuildingState.CurrentBlockDefinition.Id, out cost, out res);
                if (MyBlockRequirements.CheckItemExist(inventories, cost)==false)
                {
                    item = cost;
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Checks two layers. The first is the block definition's placement rules, which are
        /// evaluated for the local identity whatever identityId is passed. The second, in survival,
        /// is the area permission system for identityId. Admins skip only the area layer, so
        /// placement rules still apply to them, and outside survival or without an area system only
        /// the rules matter.
        /// </summary>
        public bool IsPermissionsValid(long identityId, Vector3D buildPos, MyDefinitionId? blockDefId = null)
        {
            if(blockDefId.HasValue)
            {
                var rules = MyDefinitionManager.Get<MyPlacementRulesDefinition>(blockDefId.Value);

                if(rules != null)
                {
                    if(rules.IsValid(MySession.Static.LocalIdentityId, buildPos)==false)
                    {
                        return false;
                    }
                }
            }

            if (MySession.Static.SurvivalMode && MyAreaPermissionSystem.Static != null)
            {
                if (MySession.Static.IsAdminModeEnabled(identityId))
                {
                    //allow for admins (see IsAreaPermissable)
                    return true;
                }

                if (MyAreaPermissionSystem.Static.HasPermission(identityId, buildPos, MyPermissionsConstants.Build)==false)
                {
                    //no chance
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Perform last collision check.
        /// </summary>
        /// <param name="gridData">Shape properties</param>
        /// <param name="shape">The shape.</param>
        /// <param name="worldTrans">Rotation of the shape.</param>
        /// <param name="trans">Position of the shape</param>
        /// <param name="quat">Rotation of the shape in quaternion notation</param>
        /// <param name="obstructingEntity">The entity that obstructs the shape.</param>
        /// <returns><c>true</c> if placement of the shape is possible, <c>false</c> if it is not</returns>
        private bool TestObstructed(MyGridDataComponent gridData, HkShape shape, ref MatrixD worldTrans, ref Vector3D trans, ref Quaternion quat, ref MyEntity obstructingEntity)
        {
            // Collects the bodies that penetrate the shape at the given centre and rotation. The
            // first entity that is not excused obstructs the placement, but a grid obstruction can
            // still turn into a permitted merge.
            PoolManager.Get(out List<HkBodyCollision> penetrations);
            MyPhysics.GetPenetrationsShape(shape, ref trans, ref quat, penetrations, 9);

            bool isValid = true;
            MyGridDataComponent hitEntityGridData = null;
            if (penetrations.Count > 0)
            {
                bool pass = false;

                MyEntity entityIgnore = null;
                // The entity looked up from m_smallToLargeId is skipped as a possible obstruction.
                if(m_smallToLargeId != -1)
                {
                    Scene.TryGetEntity((EntityId)m_smallToLargeId, out entityIgnore);
                }

                // Test the grid aabb with colliding entities ab.
                var processedEntities = PoolManager.Get<List<MyEntity>>();
                foreach (var physicsBody in penetrations)
                {
                    var currentCollidedEntity = physicsBody.GetCollisionEntity();
                    // A single entity can own several penetrating bodies, so each entity is judged
                    // only once.
                    if (processedEntities.Contains(currentCollidedEntity))
                    {
                        continue;
                    }

                    processedEntities.Add(currentCollidedEntity);
                    if (currentCollidedEntity != entityIgnore)
                    {
                        if (currentCollidedEntity is MyEnvironmentSector)
                        {
                            continue;
                        }

                        var smallLargeComponent = currentCollidedEntity.Get<MyGridSmallLargeComponent>();
                        // If the hit entity's small-to-large component accepts this transform and
                        // cell size, the ghost may overlap that entity.
                        if (smallLargeComponent != null && smallLargeComponent.IsConnectionValid(ref worldTrans, gridData.Size))
                        {
                            continue;                                                            
                        }

                        var hitGridData = currentCollidedEntity.Components.Get<MyGridDataComponent>();
                        
                        if (hitGridData != null)
                        {
                            if (gridData.Size > hitGridData.Size)                               // trying to merge a small gird into a larger one? we allow this on client to reduce lag -- but server has the final say on combining?
                            {
                                continue;
                            }
                            pass = true;
                            // When CheckLCSAligned holds, a box overlap alone does not obstruct.
                            // The ghost counts as blocked only if one of its block cells lands on
                            // an occupied cell of the hit grid.
                            if (CheckLCSAligned(gridData, hitGridData))
                            {
                                // check that our block bounding boxes & the hit grids bounding boxes actually intersect, rather than centers of grids bboxes
                                pass = CheckGridsBlockPosCollision(gridData, hitGridData);
                            }
                        }
                        else
                        {
                            // Any entity without grid data obstructs outright.
                            obstructingEntity = currentCollidedEntity;
                            pass = true;
                        }
                        if (pass)
                        {
                            hitEntityGridData = hitGridData;
                            obstructingEntity = currentCollidedEntity;
                            isValid = false;
                            break;
                        }
                    }
                }
                PoolManager.Return(ref processedEntities);
            }

            // hitEntityGridData is set only for a blocking grid. If that grid can merge with the
            // ghost, the overlap is accepted and no obstructor is reported.
            if (hitEntityGridData != null)
            {
                if (IsMergePossible(gridData, hitEntityGridData))
                {
                    isValid = true;
                    obstructingEntity = null;
                }
                else
                {
                    isValid = false;
                }
            }

            // if the ghost matches the dynamic boomerang, see if its colliding with a static voxel
            if (isValid && m_lastBoomerangData.IsValid && m_lastBoomerangData.SelectedGridData.Entity != null)
            {
                // When the ghost stands for a grabbed dynamic grid, any penetrating voxel makes
                // the placement invalid, even if the pass above accepted it.
                var physics = m_lastBoomerangData.SelectedGridData.Entity.Get<MyGridRigidBodyComponent>();
                if (physics != null && !physics.IsStatic && penetrations.Count > 0)
                {
                    foreach (var physicsBody in penetrations)
                    {
                        var currentCollidedEntity = physicsBody.GetCollisionEntity();
                        if (currentCollidedEntity is MyVoxelBase)
                        {
                            isValid = false;
                            break;
                        }
                    }
                }
            }

            PoolManager.Return(ref penetrations);
            return isValid;
        }


        /// <summary>
        /// Test if shape is on voxels.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="voxelSettings">The acceptable conditions for placement</param>
        /// <returns><c>true</c> if conditions allow placement, <c>false</c> otherwise</returns>
        private bool TestVoxel(HkShape shape, BlockVoxelSubmersion voxelSettings)
        {
            // Tests the measured submersion against settings recomputed here by
            // GetCurrentBlockVoxelSubmersion. With no measurement, the placement passes only when
            // MinAllowed is negative infinity. Otherwise both bounds are inclusive: with
            // MinAllowed 0.1 and MaxAllowed 0.5, a depth of 0.5 passes and 0.6 fails.
            var placementSettings = GetCurrentBlockVoxelSubmersion();

            if (!placementSettings.IsValid)
            {
                // block is floating without support (there is no voxel and block is not able to be floating)
                return false;
            }

            if (!m_currentSubmersion.HasValue)
            {
                return float.IsNegativeInfinity(placementSettings.MinAllowed);
            }

            return m_currentSubmersion >= placementSettings.MinAllowed && m_currentSubmersion <= placementSettings.MaxAllowed;
        }

        /// <summary>
        /// Checks the position of the blocks of two grids to determine whether they are intersecting. EXTREMELY EXPENSIVE
        /// </summary>
        /// <param name="gridData">Data from first grid</param>
        /// <param name="hitGridDataTemp">Data from second grid</param>
        /// <param name="thisCollidingBlocks">Pool for blocks from first grid</param>
        /// <param name="collidingBlocks">Pool for blocks from second grid</param>
        /// <returns><c>true</c> if the two given grids are intersecting, <c>false</c> if not</returns>
        private static bool CheckGridsBlockPosCollision(MyGridDataComponent gridData, MyGridDataComponent hitGridDataTemp, List<MyBlock> thisCollidingBlocks = null, List<MyBlock> collidingBlocks = null)
        {
            // Check block bbox collision precisely if hit grid aabbs coll
            bool collides = false;

            // These matrices are in bounding box basis to get them in the world
            MatrixD thisMat = gridData.Entity.WorldMatrix;
            // Each grid's matrix is moved half a cell along Backward, Up and Right, so both grids
            // are compared from a cell corner rather than a cell centre.
            thisMat.Translation += (thisMat.Backward + thisMat.Up + thisMat.Right) * gridData.Size * 0.5;
            MatrixD hitMat = hitGridDataTemp.Entity.WorldMatrix;
            hitMat.Translation += (hitMat.Backward + hitMat.Up + hitMat.Right) * hitGridDataTemp.Size * 0.5;
            // relativeMat maps this grid's cells into the hit grid's cells. Its translation is
            // divided by this grid's cell size only, so the cells line up when both grids share
            // that size. For example, with size 2.5 and this grid one cell to the hit grid's
            // right, the translation becomes (1, 0, 0), and this grid's cell (0, 0, 0) tests hit
            // cell (1, 0, 0).
            Matrix relativeMat = (Matrix)(thisMat * MatrixD.Invert(hitMat));
            relativeMat.Translation /= gridData.Size;
            // In fast mode (collidingBlocks null), the check stops at the first occupied cell. In
            // collecting mode, every cell is visited: hit blocks are added to collidingBlocks, and
            // this grid's colliding blocks are added once each to thisCollidingBlocks, which must
            // then be non-null.
            foreach (MyBlock block in gridData.Blocks)
            {
                //dont test generated blocks
                if(block is MyGeneratedBlock)
                {
                    continue;
                }

                foreach (Vector3I minPos in block.Definition.Positions)
                {
                    // these methods are expensive!!
                    Vector3I gridBlockPos = block.BlockToGridCoords(minPos);
                    Vector3I.Transform(ref gridBlockPos, ref relativeMat, out gridBlockPos);
                    bool isBlockAt = hitGridDataTemp.IsAnyBlockAt(gridBlockPos);
                    if (collidingBlocks == null)
                    {
                        if (!isBlockAt)
                        {
                            continue;
                        }
                        collides = true;
                        break;
                    }
                    if (isBlockAt)
                    {
                        hitGridDataTemp.GetBlocks(gridBlockPos, collidingBlocks);
                        if (!thisCollidingBlocks.Contains(block))
                        {
                            thisCollidingBlocks.Add(block);
                        }
                        collides = true;
                    }
                }
                if (collidingBlocks == null && collides)
                {
                    break;
                }
            }

            return collides;
        }

        /// <summary>
        /// Calculates the start transform - placement of the shape (without the ability to rotate).
        /// </summary>
        /// <returns>Start transform.</returns>
        private MatrixD CalculateStartTransform()
        {
            // Places the ghost in front of the camera. Under noticeable gravity, the frame is
            // levelled so that up opposes gravity and forward is the camera forward with its
            // gravity component removed. Looking straight up or down falls back to any vector
            // perpendicular to gravity.
            var camera = MySector.ActiveCamera;
            
            MatrixD trans = camera.GetWorldMatrix();

            // The unlevelled camera forward is kept, so the push-out distance follows the actual
            // view ray even after levelling.
            Vector3D direction = trans.Forward;

            Vector3 gravity = MyGravityProviderSystem.CalculateNaturalGravityInPoint(trans.Translation, replaceFakes: true);

            // Change matrix orientation according to gravity
            if (gravity.LengthSquared() > 0.0001)
            {
                gravity.Normalize();

                Vector3D rejection = Vector3D.Reject(trans.Forward, gravity);
                if (rejection.IsValid() == false || rejection.LengthSquared() <= 0.0001)
                {
                    rejection = Vector3D.CalculatePerpendicularVector(gravity);
                }

                trans = MatrixD.CreateWorld(trans.Translation, rejection, -gravity);
            }

            // Move in view direction and back according to bounding box.
            trans.Translation = trans.Translation + direction * m_currentBuildingState.CurrentBuildingDistance;

            BoundingBox localBB = m_currentBuildingState.GetGhostGridsBoundingBox(false);

            // Transforming the negated local box centre gives the world position that puts the
            // ghosts' box centre on the aimed point. For example, a box centred at (0, 1, 0) in a
            // levelled frame lowers the origin by one unit.
            Vector3D v = -localBB.Center;
            var backOffset = Vector3D.Transform(v, trans);
            trans.Translation = backOffset;
			
            m_lastLCSPlacementTransform = trans;
            return trans;
        }
    }
}
