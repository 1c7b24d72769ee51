/*
 * Finds what the camera is aimed at and turns it into the world transform for the ghost grid being
 * placed. CalculateHitEntity casts a ray along the camera's forward axis for the current building
 * distance. It records the nearest grid block or voxel surface in m_lastHitData and moves the
 * removal highlight to match. CalculateBuildTransform then tries to snap the ghost to a nearby
 * grid cell or a local coordinate system, using the hit data, the pooled candidate lists and the
 * rotation handler, and falls back to free placement when nothing snaps. The cached placement
 * transform, the snapped grid id and the last coordinate-system id carry over between calls.
 */
using System.Collections.Generic;
using Havok;
using Medieval.Entities.Block;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.GameSystems.Building;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.World;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Entity.Block;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Library.Collections;
using VRage.Physics;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using VRageMath;

namespace Medieval.GameSystems.Building
{
    public partial class MyGridPlacer : MySessionComponent
    {
        private void CalculateHitEntity()
        {
            // The ray runs from the camera position to the point CurrentBuildingDistance ahead
            // along its forward axis; the same segment is used for both grid and voxel tests.
            ProfilerShort.Begin("Pruning structure - Get Entities");
            MatrixD cameraWorldTransform = MySector.ActiveCamera.GetWorldMatrix();
            var toCast = cameraWorldTransform.Translation + cameraWorldTransform.Forward * m_currentBuildingState.CurrentBuildingDistance;
            var rayOrigin = cameraWorldTransform.Translation;

            // This pooled list is taken here and handed back at the end of the method, so each Get
            // is matched by a Return.
            List<MyBlock> hitBlocks = PoolManager.Get<List<MyBlock>>();

            List<MyLineSegmentOverlapResult<MyEntity>> entities = PoolManager.Get<List<MyLineSegmentOverlapResult<MyEntity>>>();
            LineD line = new LineD(rayOrigin, toCast);
            MyGamePruningStructure.GetAllEntitiesInRay(ref line, entities, MyEntityQueryType.Both);

            // Starts at infinity so the first real hit always wins. If nothing is hit, Distance is
            // stored as infinity and Entity and Block as null.
            double minDistance = double.PositiveInfinity;
            MyEntity hitEntity = null;
            MyBlock hitBlock = null;
            MyBlock hitBlockFirstSlot = null;
            Vector3D worldPos = Vector3D.Zero;
            if(entities.Count > 0)
            {
                foreach (var entity in entities)
                {
                    // Skip entities that belong to a blueprint being built.
                    if (entity.Element.GetGroup<MySurvivalBlueprintBuildingGroup>() != null)
                        continue;

                    // Find the grid data comp.
                    var gridData = entity.Element.Components.Get<MyGridDataComponent>();
                    // Only entities that have both grid data and a grid rigid body are tested
                    // block by block; anything else is considered only if it is a voxel.
                    var gridRigidBody = entity.Element.Components.Get<MyGridRigidBodyComponent>();

                    if (gridData != null && gridRigidBody != null)
                    {
                        // Block lookup works in grid cell space, so both ray ends are moved into
                        // the grid's local frame with its inverse scaled world matrix.
                        Vector3D rayOriginLCS = Vector3D.Transform(rayOrigin, entity.Element.PositionComp.WorldMatrixInvScaled);
                        Vector3D rayEndLCS = Vector3D.Transform(toCast, entity.Element.PositionComp.WorldMatrixInvScaled);

                        var localLine = new LineD(rayOriginLCS, rayEndLCS);

                        double blockDistance = 0;
                        // Returns null when the local segment crosses no block; blockDistance is
                        // only meaningful when a block comes back.
                        var block = gridData.GetFirstBlockInLine(localLine, ref blockDistance);
                        MyBlock firstSlot = null;
                        // A generated block stands in for part of a larger parent. The parent
                        // becomes the hit block, and the generated slot is kept so it can be
                        // stored as GeneratedBlock.
                        if (block is MyGeneratedBlock genBlock)
                        {
                            firstSlot = block;
                            block = gridData.GetBlock(genBlock.ParentBlock);

                        }

                        // A generated slot whose parent cannot be found leaves block null, so that
                        // hit is dropped rather than recorded.
                        if (block != null && blockDistance < minDistance)
                        {
                            hitEntity = entity.Element;
                            hitBlock = block;
                            hitBlockFirstSlot = firstSlot;

                            minDistance = blockDistance;
                            // The world hit point is rebuilt by stepping blockDistance along the
                            // camera's forward axis from the ray origin.
                            worldPos = rayOrigin + cameraWorldTransform.Forward * blockDistance;
                        }
                    }
                    else if(entity.Element is MyVoxelBase)
                    {
                        // Voxels are tested against the world-space line directly, with no change
                        // of frame.
                        MyIntersectionResultLineTriangleEx? voxelIntersect = null;
                        ((MyEntity)(entity.Element as MyVoxelBase)).GetIntersectionWithLine(ref line, ref voxelIntersect, IntersectionFlags.ALL_TRIANGLES);

                        if(voxelIntersect != null)
                        {
                            // Voxel distance is measured in world units from the camera to the
                            // intersection point, so it competes with block distances on the same
                            // minDistance.
                            double voxelDist = (voxelIntersect.Value.IntersectionPointInWorldSpace - rayOrigin).Length();

                            if (voxelDist < minDistance)
                            {
                                hitEntity = entity.Element;
                                // A closer voxel replaces any earlier block hit, so Block and
                                // GeneratedBlock are cleared together with it.
                                hitBlock = null;
                                hitBlockFirstSlot = null;

                                minDistance = voxelDist;
                                worldPos = voxelIntersect.Value.IntersectionPointInWorldSpace;
                            }
                        }
                    }
                }
            }

            entities.Clear();
            PoolManager.Return(ref entities);
            ProfilerShort.End();

            // This call must come before m_lastHitData is overwritten, because UpdateHighlight
            // compares the new hit against the previous one to know what to unhighlight.
            UpdateHighlight(hitBlock, hitEntity);

            // Block is only set together with a non-null Entity. ClearLastHitData relies on this
            // when it reads Entity.Render without a null check.
            m_lastHitData.Entity = hitEntity;
            m_lastHitData.Block = hitBlock;
            m_lastHitData.GeneratedBlock = (hitBlockFirstSlot as MyGeneratedBlock);
            m_lastHitData.Distance = minDistance;
            m_lastHitData.WorldPos = worldPos;

            hitBlocks.Clear();
            PoolManager.Return(ref hitBlocks);
        }

        /// <summary>
        /// Red with zero alpha is used for both calls. The -1f call is how a highlight is removed,
        /// and 10f is passed when one is added.
        /// </summary>
        private void UpdateHighlight(MyBlock hitBlock, MyEntity hitEntity)
        {
            ProfilerShort.Begin("Set Hit Highlight");
            var zeroAlphaRed = Color.Red;
            zeroAlphaRed.A = 0;

            // Remove highlight from last hit entity
            if (m_lastHitData.Block != null
                && m_lastHitData.Block != hitBlock
                && m_lastHitData.Entity != null
                && !m_lastHitData.Entity.MarkedForClose)
            {
                MyRenderComponentGrid gridRender;
                if ((gridRender = m_lastHitData.Entity.Render as MyRenderComponentGrid) != null)
                    gridRender.HighlightBlock(m_lastHitData.Block, zeroAlphaRed, -1f);
            }

            // Without admin mode or creative mode no new highlight is drawn. The profiler block is
            // ended before the early return to keep Begin and End paired.
            if (!MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId) && !MySession.Static.CreativeMode)
            {
                ProfilerShort.End();
                return;
            }

            // Highlight new hit block
            if (hitBlock != null && hitEntity != null && !hitEntity.MarkedForClose
                && m_lastHitData.Block != hitBlock
                && m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveBlock)
            {
                MyRenderComponentGrid gridRender;
                if ((gridRender = hitEntity.Render as MyRenderComponentGrid) != null)
                    gridRender.HighlightBlock(hitBlock, zeroAlphaRed, 10f);
            }
            ProfilerShort.End();
        }

        /// <summary>
        /// Removes the block highlight from the last hit block.
        /// </summary>
        private void ClearLastHitData()
        {
            // Nothing was highlighted, so there is nothing to undo and the stored hit stays as it
            // is.
            if (m_lastHitData.Block == null)
            {
                return;
            }

            MyRenderComponentGrid gridrenderer = (m_lastHitData.Entity.Render as MyRenderComponentGrid);
            if (gridrenderer != null)
            {
                var zeroAlphaRed = Color.Red;
                zeroAlphaRed.A = 0;
                gridrenderer.HighlightBlock(m_lastHitData.Block, zeroAlphaRed, -1f);
            }

            // The hit record is reset to its default value, so the next UpdateHighlight has no
            // previous block to clear.
            m_lastHitData = new RaytraceHitData();
        }

        /// <summary>
        /// Snapped placement comes from CalculateLcsTransform. When it reports no snap, the method
        /// switches to free placement and stores that transform in m_lastLCSPlacementTransform.
        /// </summary>
        private MatrixD CalculateBuildTransform()
        {
            MatrixD calculatedFreeTransform;
            if (CalculateLcsTransform(out calculatedFreeTransform))
            {
                if (m_currentBuildingState.Snap == true)
                {
                    // ProcessVoxelSubmersion receives a copy, and the value returned below is
                    // calculatedFreeTransform as CalculateLcsTransform produced it.
                    MatrixD tempTransform = calculatedFreeTransform;
                    ProfilerShort.Begin("Grid Placer -ProcessVoxelSubmersion");
                    ProcessVoxelSubmersion(ref tempTransform);
                    ProfilerShort.End();
                }

                return calculatedFreeTransform;
            }

            // free placement.
            m_currentBuildingState.Snap = false;

            // Snap is cleared before UpdateRotation runs, and the resulting end orientation is
            // remembered as the free-mode orientation.
            UpdateRotation();

            // -1 marks that no grid of a different size is the current snap target.
            m_smallToLargeId = -1;
            m_currentBuildingState.LastOrientationFreeMode = m_rotationHandler.CurrentRotationStep.EndOrientation;
            m_lastLCSPlacementTransform = GetFreePlacementTransform();

            return m_lastLCSPlacementTransform;
        }

        /// <summary>
        /// Returns true with a snapped transform when a grid location is valid or a local
        /// coordinate system exists at the camera. It also updates m_lastBoomerangData, the
        /// rotation handler, m_smallToLargeId, m_lastCoordSysId and m_lastLCSPlacementTransform
        /// along the way. Otherwise it returns false with the identity matrix.
        /// </summary>
        private bool CalculateLcsTransform(out MatrixD calculatedBuildTransform)
        {
            // The first ghost grid supplies the cell size, bounds and orientation used for every
            // comparison below.
            var gridData = m_currentBuildingState.FirstGhostGrid.Components.Get<MyGridDataComponent>();

            MatrixD cameraWorldTransform = MySector.ActiveCamera.GetWorldMatrix();

            // When ShouldSnap is false, the method skips everything and returns false.
            if (m_currentBuildingState.ShouldSnap)
            {
                // Pooled lists. Needs to be pooled because the function runs continuously.
                List<GridHitLocationData> hitLocations = PoolManager.Get<List<GridHitLocationData>>();

                // Candidates next to the block that was hit are only gathered while that hit is
                // still live.
                ProfilerShort.Begin("Pruning structure - Get hit block location.");
                if (m_lastHitData.Block != null && m_lastHitData.Entity != null && !m_lastHitData.Entity.MarkedForClose)
                    GetBuildLocationFromGrid(gridData, cameraWorldTransform, hitLocations);
                ProfilerShort.End();

                ProfilerShort.Begin("Backwards Boomerang Algorithm - Get Locations");
                // If the hit grid gave no candidates, the search falls back to the point at
                // building distance. GetBuildLocation may move toCast, for example to a voxel hit
                // point in scene mode, and later LCS snapping uses the updated value.
                Vector3D toCast = cameraWorldTransform.Translation + cameraWorldTransform.Forward * m_currentBuildingState.CurrentBuildingDistance;

                if (hitLocations.Count == 0)
                    toCast = GetBuildLocation(toCast, cameraWorldTransform, gridData, hitLocations);

                ProfilerShort.End();

                // Closest to furthest
                ProfilerShort.Begin("Backwards Boomerang Algorithm - Sort");
                // After sorting, hitLocations[0] is the candidate the comparer ranks first, which
                // the fallback below relies on.
                hitLocations.Sort(HitLocationDataComparer);
                ProfilerShort.End();

                ProfilerShort.Begin("Backwards Boomerang Algorithm - Find place");
                bool isValid = false;
                Vector3I bestOutputLoc = new Vector3I();
                MyGridDataComponent bestOutputGridData = null;

                foreach (var location in hitLocations)
                {
                    // A candidate grid whose cell size differs from the ghost's by more than the
                    // tolerance is accepted at once, without IsLocationValid. Same-size grids must
                    // pass IsLocationValid, and the first that passes ends the search.
                    if (System.Math.Abs(gridData.Size - location.GridData.Size) > GRID_SIZE_COMPARE_TOLERANCE)
                    {
                        isValid = true;
                        bestOutputGridData = location.GridData;
                        bestOutputLoc = location.Location;
                        break;
                    }

                    isValid = IsLocationValid(location, out bestOutputLoc, out bestOutputGridData);
                    if (isValid)
                        break;
                }

                // If no valid location is found, but the block is being hit, we still want it possible to place it
                // in the last closest grid.
                if (!isValid && m_lastHitData.Block != null && hitLocations.Count > 0)
                {
                    // When no candidate is valid but a block is being aimed at, the first sorted
                    // candidate is used, so placement against the hit grid stays possible.
                    bestOutputGridData = hitLocations[0].GridData;
                    bestOutputLoc = hitLocations[0].Location;
                    isValid = true;
                }

                // Clear and return location data pool.
                hitLocations.Clear();
                PoolManager.Return<List<GridHitLocationData>>(ref hitLocations);

                ProfilerShort.End();

                var pos = cameraWorldTransform.Translation;
                // An LCS near the camera lets the ghost snap even when no grid candidate is valid.
                bool isAnyCoordExist = MyCoordinateSystem.Static.IsAnyLocalCoordSysExist(ref pos);


                if (isValid || isAnyCoordExist)
                {
                    // The rotation is reset only when the snap target changes and the previous
                    // frame was also snapped. A grid target takes its nearest axis-aligned
                    // rotation; with no grid but an LCS present, the rotation is aligned to the
                    // LCS.
                    if (m_lastBoomerangData.SelectedGridData != bestOutputGridData)
                    {
                        if (isAnyCoordExist || m_lastBoomerangData.SelectedGridData != null)
                        {
                            if (m_currentBuildingState.LastSnap)
                            {
                                if (bestOutputGridData != null)
                                {
                                    var worldInvMatrix = bestOutputGridData.Entity.PositionComp.WorldMatrixInvScaled;
                                    MatrixD targetRotationMatrix = CalculateClosestRotation(gridData, worldInvMatrix);
                                    m_rotationHandler.Reset(targetRotationMatrix);
                                }
                                else
                                {
                                    if (bestOutputGridData == null && isAnyCoordExist)
                                    {
                                        MatrixD local = CalculateGridToLCSRotation(gridData, ref toCast);
                                        m_rotationHandler.Reset(local);
                                    }
                                }
                            }
                        }
                    }

                    // Snap is set before UpdateRotation so the rotation handler updates in snapped
                    // mode.
                    m_currentBuildingState.Snap = true;
                    UpdateRotation();
                }

                // Stored every call, even when invalid, so the next call can detect a change of
                // selected grid.
                m_lastBoomerangData = new BoomerangData
                {
                    SelectedGridLoc = bestOutputLoc,
                    SelectedGridData = bestOutputGridData,
                    IsValid = isValid
                };

                MatrixD finalMat = MatrixD.Identity;
                if (isValid)
                {
                    // The snapped orientation comes first and is then carried into the target
                    // grid's frame at the chosen cell.
                    finalMat = m_rotationHandler.CurrentRotationMatrix;
                    m_currentBuildingState.LastOrientationSnappedMode = m_rotationHandler.CurrentRotationStep.EndOrientation;

                    MatrixD ghostGridTransform;
                    if (System.Math.Abs(gridData.Size - bestOutputGridData.Size) > GRID_SIZE_COMPARE_TOLERANCE)
                    {
                        // Size difference between ghost and current grid.
                        float scale = bestOutputGridData.Size / gridData.Size;
                        Vector3I min = (Vector3I)(bestOutputGridData.Min * scale);
                        Vector3I max = (Vector3I)(bestOutputGridData.Max * scale);

                        var geo = new MyGridWorldGeometry(gridData.Size, min, max, bestOutputGridData.Entity.PositionComp);
                        ghostGridTransform = geo.BlockWorldTransform(bestOutputLoc, MyBlockOrientation.Identity);
                    }
                    else
                        ghostGridTransform = bestOutputGridData.GetGridPositionWorldMatrix(bestOutputLoc, MyBlockOrientation.Identity);

                    finalMat *= ghostGridTransform;

                    // Offset the location to block alignment.
                    var translation = (Vector3D)(-new Vector3(gridData.Size * 0.5f));
                    Vector3D newPos = Vector3D.Transform(ref translation, ref finalMat);

                    Vector3 ghostGridTransfromOffset = Vector3.Zero;
                    // Outside scene mode, the ghost's bounding-box center is converted to whole
                    // cells and multiplied back by cell size. It is then rotated by the final
                    // matrix (direction only) and subtracted, so the group is placed by its
                    // center. For example, center (1,0,0) with size 0.5 gives 2 cells and an
                    // offset of 1.0.
                    if (m_currentBuildingState.PlacementMode != MyPlacementMode.Scene) // If unconstrected, offset by ghost grid center.
                    {
                        var bounds = m_currentBuildingState.GetGhostGridsBoundingBox(false);
                        ghostGridTransfromOffset = Vector3.TransformNormal((Vector3I)(bounds.Center / gridData.Size) * gridData.Size, finalMat); 
                    }

                    finalMat.Translation = newPos - ghostGridTransfromOffset;

                    // This prevents the snap 'jump' if you move from small to large grid
                    if (System.Math.Abs(gridData.Size - bestOutputGridData.Size) > GRID_SIZE_COMPARE_TOLERANCE)
                        m_smallToLargeId = bestOutputGridData.Entity.EntityId;
                    else
                        m_smallToLargeId = -1;

                    // The target's coordinate system id is later passed as skipCoordId, so LCS
                    // snapping ignores the system this grid already belongs to.
                    if (bestOutputGridData.CoordinateSystem != MyCoordinateSystem.UNASSIGNED)
                        m_lastCoordSysId = bestOutputGridData.CoordinateSystem;
                }

                // This is attempted last so if there is a selectable grid, this info is used first.
                if (isAnyCoordExist)
                {
                    MyCoordinateSystem.CoordSystemData coordData;

                    // If it's a voxel, use the intersection point.
                    if (m_lastHitData.Entity is MyVoxelBase)
                        coordData = MyCoordinateSystem.Static.SnapWorldPosToClosestGrid(ref m_lastHitData.WorldPos, gridData.Size, skipCoordId: m_lastCoordSysId);
                    else
                        coordData = MyCoordinateSystem.Static.SnapWorldPosToClosestGrid(ref toCast, gridData.Size, skipCoordId: m_lastCoordSysId);

                    if (isValid) // Incorporate the grid rotation onto the LCS matrix.
                    {
                        MatrixD local = CalculateGridToLCSRotation(gridData, ref toCast);
                        m_lastLCSPlacementTransform = local * coordData.SnappedTransform.TransformMatrix;

                        Vector3 ghostGridTransfromOffset = Vector3.Zero;
                        if (m_currentBuildingState.PlacementMode != MyPlacementMode.Scene) // If unconstrected, offset by ghost grid center.
                        {
                            var bounds = m_currentBuildingState.GetGhostGridsBoundingBox(false);
                            ghostGridTransfromOffset = Vector3.TransformNormal((Vector3I)(bounds.Center / gridData.Size) * gridData.Size, m_lastLCSPlacementTransform);
                        }

                        var translation = new Vector3D(-gridData.Size * 0.5);
                        Vector3D newPos = Vector3D.Transform(ref translation, ref m_lastLCSPlacementTransform);
                        m_lastLCSPlacementTransform.Translation = newPos - ghostGridTransfromOffset;
                    }
                    else
                    {
                        // No grid to align with, so the handler's current rotation is applied
                        // directly in the snapped LCS frame. The same half-cell and center offsets
                        // as the grid path follow.
                        finalMat = m_rotationHandler.CurrentRotationMatrix * coordData.SnappedTransform.TransformMatrix;

                        // Offset the location to block alignment.
                        var translation = new Vector3D(-gridData.Size * 0.5);
                        Vector3D newPos = Vector3D.Transform(ref translation, ref finalMat);

                        Vector3 ghostGridTransfromOffset = Vector3.Zero;
                        if (m_currentBuildingState.PlacementMode != MyPlacementMode.Scene) // If unconstrected, offset by ghost grid center.
                        {
                            var bounds = m_currentBuildingState.GetGhostGridsBoundingBox(false);
                            ghostGridTransfromOffset = Vector3.TransformNormal((Vector3I)(bounds.Center / gridData.Size) * gridData.Size, finalMat);
                        }

                        finalMat.Translation = newPos - ghostGridTransfromOffset;
                        m_lastLCSPlacementTransform = finalMat;
                        // LCS placement has no differently sized grid target, so the
                        // small-to-large marker is cleared.
                        m_smallToLargeId = -1;

                        calculatedBuildTransform = finalMat;

                        return true;
                    }

                }

                if (isValid)
                {
                    calculatedBuildTransform = finalMat;
                    return true;
                }

            }

            // Reached when snapping is off, or when neither a grid location nor an LCS is
            // available.
            calculatedBuildTransform = MatrixD.Identity;
            return false;
        }

        /// <summary>
        /// Calculates the transform needed to transform a grid rotation to LCS's rotation at the specified path.
        /// </summary>
        /// <param name="gridData">The grid data of the grid to rotate.</param>
        /// <param name="toCast">The ray position to cast.</param>
        /// <returns>Returns the transform needed to transform a grid rotation to LCS's rotation at the specified path.</returns>
        private MatrixD CalculateGridToLCSRotation(MyGridDataComponent gridData, ref Vector3D toCast)
        {
            // Uses the same snapping rules as CalculateLcsTransform, so the frame found here
            // matches the one used for placement.
            MyCoordinateSystem.CoordSystemData coordData;

            // If it's a voxel, use the intersection point.
            if (m_lastHitData.Entity is MyVoxelBase)
                coordData = MyCoordinateSystem.Static.SnapWorldPosToClosestGrid(ref m_lastHitData.WorldPos, gridData.Size, skipCoordId: m_lastCoordSysId);
            else
                coordData = MyCoordinateSystem.Static.SnapWorldPosToClosestGrid(ref toCast, gridData.Size, skipCoordId: m_lastCoordSysId);

            // Inverting the LCS transform lets the grid's world axes be read in that system's
            // frame.
            MatrixD inverseLCSTransform = MatrixD.Invert(coordData.SnappedTransform.TransformMatrix);
            MatrixD result = CalculateClosestRotation(gridData, inverseLCSTransform);

            return result;
        }

        /// <summary>
        /// Expresses the grid's forward and up in the frame given by invMat, as directions only.
        /// Each is snapped to its dominant axis, so forward (0.9,0.1,-0.3) becomes (1,0,0), and the
        /// two axes then build a rotation with no translation.
        /// </summary>
        private static MatrixD CalculateClosestRotation(MyGridDataComponent gridData, MatrixD invMat)
        {
            var newForward = Vector3D.Round(Vector3D.DominantAxisProjection(Vector3D.TransformNormal(gridData.Entity.WorldMatrix.Forward, invMat)));
            var newUp = Vector3D.Round(Vector3D.DominantAxisProjection(Vector3D.TransformNormal(gridData.Entity.WorldMatrix.Up, invMat)));

            // Forward and up that snapped to the same or opposite axis cannot define a rotation,
            // so up is replaced with a value computed from forward by Vector3I.Shift.
            if (newForward == newUp || newForward == -newUp)
                newUp = Vector3I.Shift(newForward);

            return MatrixD.CreateWorld(Vector3D.Zero, newForward, newUp);
        }

        /// <summary>
        /// Block placement modes use GetBuildLocationBlock; scene mode searches for nearby grids
        /// with a physics overlap. Both may move toCast and return the position they used.
        /// </summary>
        private Vector3D GetBuildLocation(Vector3D toCast, MatrixD cameraWorldTransform, MyGridDataComponent gridData, List<GridHitLocationData> hitLocationData)
        {
            if (m_currentBuildingState.PlacementMode != MyPlacementMode.Scene)
                return GetBuildLocationBlock(ref toCast, cameraWorldTransform, gridData, hitLocationData);

            return GetBuildLocationScene(ref toCast, cameraWorldTransform, gridData, hitLocationData);
        }

        /// <summary>
        /// toCast is passed by reference, so setting it to the voxel hit point also changes the
        /// caller's value, and that value is returned.
        /// </summary>
        private Vector3D GetBuildLocationScene(ref Vector3D toCast, MatrixD cameraWorldTransform, MyGridDataComponent gridData, List<GridHitLocationData> hitLocationData)
        {
            // If its a voxel, set to the world intersect point.
            if (m_lastHitData.Entity is MyVoxelBase)
                toCast = m_lastHitData.WorldPos;

            var halfExt = gridData.LocalBoundingBox.HalfExtents;

            var hitBodies = PoolManager.Get<List<HkBodyCollision>>();
            // The sphere's radius is the length of the ghost's half extents and it is centered on
            // toCast. The shape's reference is released as soon as the query finishes.
            HkShape shape = new HkSphereShape(halfExt.Length());
            var orientation = Quaternion.Identity;
            MyPhysics.GetPenetrationsShape(shape, ref toCast, ref orientation, hitBodies, 9);
            shape.RemoveReference();

            var hitEntities = PoolManager.Get<HashSet<MyEntity>>();
            int intDist = 0;
            if (hitBodies.Count > 0)
            {
                var gridBuilding = (gridData.Container.Get<MyGridBuildingComponent>());
                if (gridBuilding != null)
                    gridBuilding.CanMergeWithDynamic();

                foreach (var body in hitBodies)
                {
                    var entity = body.GetCollisionEntity();

                    // Several bodies can belong to one entity, so the set ensures each entity is
                    // turned into at most one candidate.
                    if (hitEntities.Contains(entity))
                        continue;

                    hitEntities.Add(entity);

                    if (!entity.MarkedForClose)
                    {
                        var gridData2 = entity.Components.Get<MyGridDataComponent>();
                        // Only other grids with a cell size at least as large as the ghost's are
                        // considered.
                        if (gridData2 != null && gridData != gridData2 && gridData.Size <= gridData2.Size && gridData2.Entity != null)
                        {
                            float scale = gridData2.Size / gridData.Size;
                            // The target's bounds are converted to ghost-sized cells and widened
                            // on each side by the half extents divided by the target's cell size.
                            // This lets the cell lookup for toCast reach just past the target's
                            // current edges.
                            Vector3I min = (Vector3I)(gridData2.Min * scale) - (Vector3I)(halfExt / gridData2.Size);
                            Vector3I max = (Vector3I)(gridData2.Max * scale) + (Vector3I)(halfExt / gridData2.Size);

                            var gridWorldGeo = new MyGridWorldGeometry(gridData.Size, min, max, gridData2.Entity.PositionComp);

                            Vector3I location = gridWorldGeo.GridPosition(toCast);

                            // Distance holds the order in which grids were found, not a measured
                            // length, so later sorting keeps that order.
                            GridHitLocationData newGridHitLocationData = new GridHitLocationData
                            {
                                Distance = intDist,
                                GridBuilding = gridData2.Container.Get<MyGridBuildingComponent>(),
                                GridData = gridData2,
                                Location = location
                            };
                            hitLocationData.Add(newGridHitLocationData);

                            intDist++;
                        }
                    }
                }
            }

            // Return everything.
            hitBodies.Clear();
            // Both pooled collections are emptied before being handed back, so the next user gets
            // them empty.
            hitEntities.Clear();
            PoolManager.Return<List<HkBodyCollision>>(ref hitBodies);
            PoolManager.Return<HashSet<MyEntity>>(ref hitEntities);

            return toCast;
        }
    }
}
