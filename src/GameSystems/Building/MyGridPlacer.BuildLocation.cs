/*
 * Finds where the ghost block or grid being placed may attach to existing grids, and computes the
 * free-placement transform, including how far it sinks into terrain. GetBuildLocationBlock sweeps
 * a sphere around the aim point and walks the cells of nearby larger grids.
 * GetBuildLocationFromGrid instead works outward from the block in m_lastHitData. Both fill the
 * caller's list of GridHitLocationData through GatherValidNeighbours, which shares a checkedLoc
 * set so that each cell of a hit grid is counted for at most one candidate per pass.
 * GetFreePlacementTransform places the ghost ahead of the camera and then hands it to
 * ProcessVoxelSubmersion, which writes m_currentSubmersion.
 */
using System;
using System.Collections.Generic;
using Havok;
using Medieval.Definitions;
using Medieval.Definitions.Block;
using Medieval.Entities.Components.Grid;
using Sandbox.Engine.Physics;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Entities.Gravity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.ModAPI;
using VRage.ObjectBuilders.Definitions.Grid;
using VRage.Session;
using VRageMath;

namespace Medieval.GameSystems.Building
{
	public partial class MyGridPlacer : MySessionComponent
	{
		#region Private Methods

		/// <summary>
		/// Returns toCast, which is replaced by the hit point when the last hit was voxel terrain,
		/// and appends a candidate for every grid cell along the ray whose neighbours qualify.
		/// gridData is the grid being placed; hits on that grid itself, on any smaller grid or on a
		/// grid whose entity is closing are skipped.
		/// </summary>
		private Vector3D GetBuildLocationBlock(ref Vector3D toCast, MatrixD cameraWorldTransform, MyGridDataComponent gridData, List<GridHitLocationData> hitLocationData)
		{
			// With no current definition, the count stays at Int32.MaxValue, which falls into the
			// last branch below.
			int blockCount = Int32.MaxValue;
			if (m_currentBuildingState.CurrentBlockDefinition != null)
			{
				blockCount = m_currentBuildingState.CurrentBlockDefinition.Positions.Count;
			}

			if (m_lastHitData.Entity is MyVoxelBase)
			{
				toCast = m_lastHitData.WorldPos;
			}

			// A cube as large as the definition's longest axis pads the sweep radius and each
			// grid's bounds, so any orientation of the block fits inside.
			Vector3I block = Vector3I.One;
			if (m_currentBuildingState.CurrentBlockDefinition != null)
			{
				int axisMax = m_currentBuildingState.CurrentBlockDefinition.Size.AbsMax();
				block = new Vector3I(axisMax, axisMax, axisMax);
			}

			float radius = gridData.Size * block.X;

			Vector3D diff = toCast - cameraWorldTransform.Translation;
			double dist = diff.Length();
			double distStep = 0;

			// The ray start moves forward more for bigger blocks, for example 6 positions at dist
			// 10 gives 10 * 0.5^3 = 1.25. It is capped one grid size short of the target. A
			// single-position block starts at the camera, and 0 or 13+ positions start one grid
			// size before the target.
			if (blockCount < 13 && blockCount > 1)
			{
				distStep = dist * Math.Pow(blockCount / 12f, 3);
				distStep = Math.Min(distStep, dist - m_currentBuildingState.CurrentGridDataDefinition.Size);
			}
			else if (blockCount == 1)
			{
				distStep = 0;
			}
			else
			{
				distStep = dist - m_currentBuildingState.CurrentGridDataDefinition.Size;
			}

			MatrixD startTransform = cameraWorldTransform;
			startTransform.Translation = cameraWorldTransform.Translation + cameraWorldTransform.Forward * distStep;
			List<MyPhysicsSandbox.HitInfo> hits = PoolManager.Get<List<MyPhysicsSandbox.HitInfo>>();


			// The sweep starts one radius behind the camera, so grids right beside the camera are
			// still caught.
			MatrixD bbMatrix = cameraWorldTransform;
			bbMatrix.Translation -= bbMatrix.Forward * radius;
			HkShape query = new HkSphereShape(radius);
			MyPhysicsSandbox.CastShapeReturnContactBodyDatas(toCast, query, ref bbMatrix, 9u, 0, hits, true);
			query.RemoveReference();
			HashSet<MyEntity> entitiesChecked = PoolManager.Get<HashSet<MyEntity>>();

			if (hits.Count > 0)
			{
				MyGridBuildingComponent building = gridData.Container.Get<MyGridBuildingComponent>();
				// Without a building component, merging is allowed. Dynamic grids are only
				// considered when the placed grid can merge with them.
				bool allowStatic = building?.CanMergeWithDynamic() ?? true;
				foreach (MyPhysicsSandbox.HitInfo hit in hits)
				{
					var currentEntity = hit.HkHitInfo.GetHitEntity();

					// A body can be returned more than once by the cast, so each entity is
					// processed once.
					if (entitiesChecked.Contains(currentEntity))
					{
						continue;
					}

					entitiesChecked.Add(currentEntity);

					if (currentEntity.MarkedForClose)
					{
						continue;
					}

					MyGridDataComponent currentGridData = currentEntity.Components.Get<MyGridDataComponent>();
					if (currentGridData == null
					    || gridData == currentGridData
					    || gridData.Size > currentGridData.Size
					    || currentGridData.Entity == null)
					{
						continue;
					}

					MyGridRigidBodyComponent gridRigidBody = currentEntity.Components.Get<MyGridRigidBodyComponent>();
					if (gridRigidBody == null || gridRigidBody.IsStatic == true || allowStatic)
					{
						// The ratio expresses the hit grid's bounds in cells of the placed grid,
						// for example 2.0 / 0.5 = 4. The bounds are padded by the block size so
						// positions just outside the grid are walked too.
						float ratio = currentGridData.Size / gridData.Size;
						Vector3I min = (Vector3I)(currentGridData.Min * ratio) - block;
						Vector3I max = (Vector3I)(currentGridData.Max * ratio) + block;
						MyGridWorldGeometry geometry = new MyGridWorldGeometry(gridData.Size, min, max, currentGridData.Entity.PositionComp);
						IEnumerable<Vector3I> gridHits = geometry.RaycastBlocks(toCast, startTransform.Translation);
						HashSet<Vector3I> checkedLoc;
						PoolManager.Get(out checkedLoc);
						foreach (Vector3I gridPos in gridHits)
						{
							Vector3D worldPos = geometry.BlockPosition(gridPos);

							Vector3D gridForward = currentGridData.Entity.PositionComp.WorldMatrix.Forward;
							Vector3D gridUp = currentGridData.Entity.PositionComp.WorldMatrix.Up;
							OrientedBoundingBoxD worldBBox = new OrientedBoundingBoxD(MatrixD.CreateWorld(worldPos, gridForward, gridUp));
							worldBBox.HalfExtent = new Vector3D(gridData.Size * 0.5f);

							// Cells that contain the controlling entity or the camera are never
							// offered, so the player cannot place a block on themselves.
							MyEntity controlledCubeBlock = MySession.Static?.ControlledEntity ?? MyCameraComponent.ActiveCamera?.Entity;
							Vector3D playerPostition = controlledCubeBlock.GetPosition();
							if (worldBBox.Contains(ref playerPostition) == ContainmentType.Contains)
							{
								continue;
							}

							GridHitLocationData locData;
							if (GetHitLocation(toCast, currentGridData, currentEntity, gridPos, ratio, checkedLoc, worldPos, startTransform, out locData))
							{
								hitLocationData.Add(locData);
							}

							// For grids larger than 0.25, the cell adjacent to the face the ray
							// enters is also tried. The entry point minus the cell centre, taken
							// into the hit grid's space and snapped to the closest of six
							// directions, picks that face.
							if (gridData.Size > 0.25f)
							{
								LineD line = new LineD(startTransform.Translation, toCast);
								double? intersection = worldBBox.Intersects(ref line);
								if (intersection.HasValue == false)
								{
									continue;
								}

								Vector3D normal = startTransform.Translation + startTransform.Forward * intersection.Value - worldBBox.Center;
								normal = Vector3D.TransformNormal(normal, currentEntity.PositionComp.WorldMatrixInvScaled);
								Vector3I blockAdd = gridPos + Base6Directions.GetIntVector(Base6Directions.GetClosestDirection(normal));
								worldPos = geometry.BlockPosition(blockAdd);

								if (GetHitLocation(toCast, currentGridData, currentEntity, blockAdd, ratio, checkedLoc, worldPos, startTransform, out locData))
								{
									hitLocationData.Add(locData);
								}
							}
						}

						// The pooled set is emptied before it is returned, because the next Get
						// may reuse it.
						checkedLoc.Clear();
						PoolManager.Return(ref checkedLoc);
					}
				}
			}

			hits.Clear();
			PoolManager.Return(ref hits);

			entitiesChecked.Clear();
			PoolManager.Return(ref entitiesChecked);

			return toCast;
		}

		/// <summary>
		/// Reports false when no neighbour qualifies; hitLoc is still assigned. Distance is
		/// squared, so the comparisons it is used for need no square root.
		/// </summary>
		private bool GetHitLocation(Vector3D toCast, MyGridDataComponent hitGridData, MyEntity hitEntity, Vector3I gridPos, float sizeRatio, HashSet<Vector3I> checkedLoc, Vector3D worldPos, MatrixD startTransform, out GridHitLocationData hitLoc)
		{

			hitLoc = new GridHitLocationData
			{
				GridData = hitGridData,
				GridBuilding = hitEntity.Components.Get<MyGridBuildingComponent>(),
			};

			if (!GatherValidNeighbours(hitGridData, gridPos, sizeRatio, checkedLoc, ref hitLoc))
			{
				return false;
			}

			hitLoc.Distance = (worldPos - toCast).LengthSquared();
			hitLoc.Location = gridPos;

			return true;
		}

		/// <summary>
		/// Returns true once any tested neighbour offset lands on an occupied cell that is
		/// accepted. The blocks in every accepted cell are appended to hitLoc.Neighbours.
		/// </summary>
		private bool GatherValidNeighbours(MyGridDataComponent hitGridData, Vector3I gridPos, float sizeRatio, HashSet<Vector3I> checkedLoc, ref GridHitLocationData hitLoc)
		{
			MyBuildableBlockDefinition buildableBlock = m_currentBuildingState.CurrentBlockDefinition as MyBuildableBlockDefinition;
			// Compounding lets a neighbour inside the block's own footprint count, instead of
			// blocking its orientation.
			bool compounding = buildableBlock != null && buildableBlock.CanCompound;

			List<MyBlockOrientation> invalidOrientations = PoolManager.Get<List<MyBlockOrientation>>();
			bool matchingFound = false;
			foreach (var n in m_currentBuildingState.Neighbours)
			{
				if (invalidOrientations.Contains(n.BlockOrientation))
				{
					continue;
				}

				Vector3I neighborGridPos = gridPos + n.GridPosition;
				// Converts from placed-grid cells to hit-grid cells. With ratio 4, (5, -1, 8)
				// becomes (1.25, -0.25, 2), which floors to (1, -1, 2).
				neighborGridPos = Vector3I.Floor(neighborGridPos / sizeRatio);
				// checkedLoc is owned by the caller and persists across calls, so a cell already
				// claimed by an earlier candidate is skipped for later ones.
				if (checkedLoc.Contains(neighborGridPos))
				{
					continue;
				}

				checkedLoc.Add(neighborGridPos);

				if (hitGridData.IsAnyBlockAt(neighborGridPos) == false)
				{
					continue;
				}

				//reject neighbors already matched when not compounding
				Vector3I localPos =
					MyBlock.GridCoordsToBlockLocal(Vector3I.Zero, n.GridPosition, n.BlockOrientation);
				// If the block itself would occupy the neighbour's offset under that orientation,
				// the orientation is invalid. All later neighbours with the same orientation are
				// then skipped.
				if (compounding == false
				    && m_currentBuildingState.CurrentBlockDefinition.Positions.Contains(localPos)
				)
				{
					invalidOrientations.Add(n.BlockOrientation);
				}
				else
				{
					if (hitLoc.Neighbours == null)
					{
						hitLoc.Neighbours = new List<MyBlock>();
					}
					hitGridData.GetBlocks<MyBlock>(neighborGridPos, hitLoc.Neighbours);
					matchingFound = true;
				}

			}
			invalidOrientations.Clear();
			PoolManager.Return(ref invalidOrientations);
			return matchingFound;
		}

		/// <summary>
		/// Builds candidates from the exact block last hit. It returns early, adding nothing, when
		/// the hit grid is dynamic and merging is disallowed, or when the placed grid is larger
		/// than the hit grid.
		/// </summary>
		private void GetBuildLocationFromGrid(MyGridDataComponent gridData, MatrixD cameraWorldTransform, List<GridHitLocationData> hitLocationData)
		{
			MyGridBuildingComponent firstGhostGridBuilding = m_currentBuildingState.FirstGhostGrid.Components.Get<MyGridBuildingComponent>();
			bool allowStatic = firstGhostGridBuilding?.CanMergeWithDynamic() ?? true;
			MyGridRigidBodyComponent gridRigidBody = m_lastHitData.Entity.Components.Get<MyGridRigidBodyComponent>();

			if (gridRigidBody != null && gridRigidBody.IsStatic == false && allowStatic == false)
			{
				return;
			}

			MyGridDataComponent currentGridData = m_lastHitData.Entity.Components.Get<MyGridDataComponent>();
			if (gridData.Size > currentGridData.Size)
			{
				return;
			}
			double minDist = Double.PositiveInfinity;


			HashSet<Vector3I> checkedLoc = PoolManager.Get<HashSet<Vector3I>>();
			// Of the hit block's cells, only the one the aim line enters nearest to `from` is
			// kept. Each closer hit clears the list, so only that cell's candidates remain.
			foreach (var lbp in m_lastHitData.Block.Definition.Positions)
			{
				Vector3I blockPos = m_lastHitData.Block.BlockToGridCoords(lbp);
				MatrixD hitBlockWorldTransform = currentGridData.GetGridPositionWorldMatrix(blockPos);
				OrientedBoundingBoxD hitBlockBox = new OrientedBoundingBoxD(hitBlockWorldTransform);
				hitBlockBox.HalfExtent = new Vector3D(currentGridData.Size * 0.5f);

				// The line runs one cell diagonal either side of the hit point along the camera
				// forward, so it passes through the surface that was hit.
				Vector3D from = m_lastHitData.WorldPos - cameraWorldTransform.Forward * currentGridData.Definition.Diagonal;
				Vector3D to = m_lastHitData.WorldPos + cameraWorldTransform.Forward * currentGridData.Definition.Diagonal;

				LineD line = new LineD(from, to);

				double? intersection = hitBlockBox.Intersects(ref line);
				if (intersection.HasValue == false || intersection.Value >= minDist)
				{
					continue;
				}

				hitLocationData.Clear();

				// Taking 95% of the entry distance keeps the point just in front of the face, so
				// the normal from the box centre points out through that face.
				Vector3D intersectionPoint = from + cameraWorldTransform.Forward * intersection.Value * 0.95f;
				minDist = intersection.Value;

				Vector3D normal = intersectionPoint - hitBlockBox.Center;
				Vector3I blockAdd = Vector3I.Zero;
				if (m_currentBuildingState.CurrentBlockDefinition != null)
				{
					// The normal is expressed in the frame of the rotated block on the hit entity,
					// so it can be compared with the definition's own bounding box.
					MatrixD invMatrix =
						MatrixD.Invert(m_rotationHandler.CurrentRotationStep.EndOrientation *
						               m_lastHitData.Entity.PositionComp.WorldMatrix);

					Vector3I normalSnap =
						Base6Directions.GetIntVector(Base6Directions.GetClosestDirection(Vector3D.TransformNormal(normal,
							invMatrix)));
					BoundingBoxI bbox = (BoundingBoxI)m_currentBuildingState.CurrentBlockDefinition.BoundingBox;
					// Shifts the block so that its extreme cell on the side facing the hit touches
					// the target. For example, bbox Min 0 and Max 3 on Y with a -Y normal gives
					// axisDiffY 2, so blockAdd.Y is -2 before rotation into grid space.
					int axisDiffX = 0;
					if (normalSnap.X > 0)
					{
						axisDiffX = bbox.Min.X;
					}
					else if (normalSnap.X < 0)
					{
						axisDiffX = bbox.Max.X - 1;
					}

					int axisDiffY = 0;
					if (normalSnap.Y > 0)
					{
						axisDiffY = bbox.Min.Y;
					}
					else if (normalSnap.Y < 0)
					{
						axisDiffY = bbox.Max.Y - 1;
					}

					int axisDiffZ = 0;
					if (normalSnap.Z > 0)
					{
						axisDiffZ = bbox.Min.Z;
					}
					else if (normalSnap.Z < 0)
					{
						axisDiffZ = bbox.Max.Z - 1;
					}

					Matrix rotationMatrix = (Matrix)m_rotationHandler.CurrentRotationStep.EndOrientation;
					blockAdd = new Vector3I(-axisDiffX, -axisDiffY, -axisDiffZ);
					Vector3I.TransformNormal(ref blockAdd, ref rotationMatrix, out blockAdd);
				}

				// When the grid sizes differ, the target cell is found in placed-grid units by
				// stepping half a placed cell back toward the camera from the hit point.
				if (Math.Abs(gridData.Size - currentGridData.Size) > GRID_SIZE_COMPARE_TOLERANCE)
				{
					float ratio = currentGridData.Size / gridData.Size;
					Vector3I min = (Vector3I)(currentGridData.Min * ratio) - 1;
					Vector3I max = (Vector3I)(currentGridData.Max * ratio) + 1;
					MyGridWorldGeometry geometry = new MyGridWorldGeometry(gridData.Size, min, max, currentGridData.Entity.PositionComp);
					Vector3D worldPos = m_lastHitData.WorldPos - (cameraWorldTransform.Forward) * gridData.Size * 0.5f;
					Vector3I gridPos = geometry.GridPosition(worldPos);
					GridHitLocationData locData = new GridHitLocationData
					{
						GridData = currentGridData,
						GridBuilding = m_lastHitData.Entity.Components.Get<MyGridBuildingComponent>(),
						Location = gridPos + blockAdd,
						Distance = 0
					};
					// The return value is ignored here, so this candidate is added even without
					// neighbours.
					GatherValidNeighbours(currentGridData, gridPos + blockAdd, ratio, checkedLoc, ref locData);

					hitLocationData.Add(locData);
				}
				else
				{
					// For equal sizes, the candidate is the cell next to the hit face, offset by
					// blockAdd.
					Vector3I normalSnap = Base6Directions.GetIntVector(Base6Directions.GetClosestDirection(Vector3D.TransformNormal(normal, m_lastHitData.Entity.PositionComp.WorldMatrixInvScaled)));
					Vector3I addSnap = blockPos + normalSnap + blockAdd;

					GridHitLocationData locData = new GridHitLocationData
					{
						GridData = currentGridData,
						GridBuilding = m_lastHitData.Entity.Components.Get<MyGridBuildingComponent>(),
						Location = addSnap,
						//If compounding we want to place the compounded block near the target location,
						//but we also want the original location in consideration for stacking blocks.
						//so Distance is 1 when compounding and 0 otherwise
						Distance = m_currentBuildingState.IsCompounding ? 1 : 0
					};
					GatherValidNeighbours(currentGridData, addSnap, 1, checkedLoc, ref locData);


					hitLocationData.Add(locData);

					//we could also be placing onto multiple grids, we want placement validity for the grids we are not looking at

					if (gridData.Size > 0.25f)
					{
						// A second candidate at the hit cell itself swaps the Distance priorities
						// with the first. This keeps the hit cell available for stacking or
						// compounding.
						GridHitLocationData locDataOther = new GridHitLocationData
						{
							GridData = currentGridData,
							GridBuilding = m_lastHitData.Entity.Components.Get<MyGridBuildingComponent>(),
							Location = blockPos,
							Distance = m_currentBuildingState.IsCompounding ? 0 : 1
						};
						GatherValidNeighbours(currentGridData, blockPos, 1, checkedLoc, ref locDataOther);
						hitLocationData.Add(locDataOther);
					}



				}
			}
		}

		/// <summary>
		/// The orientation is the handler's rotation applied on top of the start orientation. The
		/// position is CurrentBuildingDistance ahead of the camera.
		/// </summary>
		private MatrixD GetFreePlacementTransform()
		{
			MatrixD cwt = MyCameraComponent.ActiveCamera.GetWorldMatrix();
			MatrixD gridColorRotation = m_rotationHandler.CurrentRotationMatrix * m_currentBuildingState.StartTransform.GetOrientation();

			gridColorRotation.Translation = cwt.Translation + cwt.Forward * m_currentBuildingState.CurrentBuildingDistance;

			//here for alignment
			MyGridDataComponent firstGhostGridData = m_currentBuildingState.FirstGhostGrid.Components.Get<MyGridDataComponent>();
			Vector3D min = new Vector3D(-(firstGhostGridData.Size * 0.5f));
			Vector3D minWorld = Vector3D.Transform(ref min, ref gridColorRotation);

			Vector3 bboxOffset = Vector3.Zero;
			if (m_currentBuildingState.PlacementMode != MyPlacementMode.CenterMatch)
			{
				// Outside CenterMatch, the net translation is the target minus the rotated box
				// centre, so the ghost bounding box is centred on the target. In CenterMatch, only
				// a half-cell corner shift applies.
				bboxOffset = Vector3.TransformNormal(m_currentBuildingState.GetGhostGridsBoundingBox().Center - (firstGhostGridData.Size * 0.5f), gridColorRotation);
			}

			gridColorRotation.Translation = minWorld - bboxOffset;

			// May move the transform along gravity to settle it against terrain or geometry.
			ProcessVoxelSubmersion(ref gridColorRotation);

			return gridColorRotation;
		}

		/// <summary>
		/// Changes buildWorldTransform only when both the ray and the shape cast hit. Otherwise it
		/// returns with the transform and m_currentSubmersion untouched.
		/// </summary>
		private void ProcessVoxelSubmersion(ref MatrixD buildWorldTransform)
		{
			BlockVoxelSubmersion bvs = GetCurrentBlockVoxelSubmersion();
			BoundingBox gridsBox = m_currentBuildingState.GetGhostGridsBoundingBox();
			// The half-diagonal of the ghost box is used as the clearance to keep above the
			// surface.
			float minDistance = gridsBox.HalfExtents.Length();

			MyGridDataComponent firstGridDataComponent = m_currentBuildingState.FirstGhostGrid.Components.Get<MyGridDataComponent>();

			MatrixD altTransform = buildWorldTransform;
			Vector3D firstGridMin = new Vector3D(firstGridDataComponent.Size * 0.5f);
			Vector3D firstGridMinWorld = Vector3D.Transform(ref firstGridMin, ref buildWorldTransform);
			MatrixD firstGridFirstPosition = firstGridDataComponent.GetGridPositionWorldMatrix(Vector3I.Zero);
			Vector3D firstGridCenterLocal = firstGridDataComponent.WorldBoundingBox.Center;

			// Aligns the probe point with the first ghost grid's world bounding-box centre,
			// relative to the transform.
			altTransform.Translation = firstGridMinWorld - (firstGridFirstPosition.Translation - firstGridCenterLocal);

			Vector3 gravityNormalized = MyGravityProviderSystem.CalculateNaturalGravityInPoint(altTransform.Translation);
			// Without meaningful natural gravity, straight down is used.
			gravityNormalized = gravityNormalized.LengthSquared() > float.Epsilon ? Vector3.Normalize(gravityNormalized) : Vector3.Down;

			// The ray length grows with the building distance.
			Vector3 offset = gravityNormalized * minDistance * (float)m_currentBuildingState.CurrentBuildingDistance;

			// Voxel-only submersion tests just layer 6; otherwise layer 13.
			int collisionLayer = bvs.VoxelOnly ? 6 : 13;
			MyPhysicsSandbox.HitInfo? submersionRaycast = MyPhysicsSandbox.CastRay(altTransform.Translation - gridsBox.HalfExtents.Y * gravityNormalized, altTransform.Translation + offset, collisionLayer);
			// If nothing is found along gravity, the code looks the other way, for a surface above
			// the probe.
			if (submersionRaycast.HasValue == false)
			{
				submersionRaycast = MyPhysicsSandbox.CastRay(altTransform.Translation, altTransform.Translation - offset, collisionLayer);
			}

			if (submersionRaycast.HasValue == false)
			{
				return;
			}

			Vector3D submersionOrigin = altTransform.Translation;
			Vector3D toSurface = submersionRaycast.Value.Position - altTransform.Translation;
			float depth = gravityNormalized.Dot((Vector3)toSurface);
			// The cast start is raised until it is at least minDistance above the surface. For
			// example, depth 1 with minDistance 3 moves it 2 against gravity.
			if (depth < minDistance)
			{
				submersionOrigin -= gravityNormalized * (minDistance - depth);
			}

			HkShape queryShape = m_currentBuildingState.GetSubmersionPhysicalShape();

			MatrixD castTransform = altTransform;
			castTransform.Translation = submersionOrigin;

			// The shape is swept past the probe by 10% more than the clearance, so a surface at
			// that depth is reached.
			Vector3D submersionRaycastDestination = altTransform.Translation + (gravityNormalized * minDistance * 1.1f);
			MyPhysicsSandbox.HitInfo? intersection = MyPhysicsSandbox.CastShapeReturnContactBodyData(submersionRaycastDestination, queryShape, ref castTransform, (uint)collisionLayer);


			if (intersection.HasValue == false)
			{
				return;
			}

			// HitFraction scales the swept path to the point of contact.
			Vector3D castedVector = (submersionRaycastDestination - submersionOrigin) * intersection.Value.HkHitInfo.HitFraction;
			Vector3D surfacePos = submersionOrigin + castedVector;

			Vector3D surfaceVector = altTransform.Translation - surfacePos;
			float depthChange = gravityNormalized.Dot((Vector3)surfaceVector);

			// The optional clamps keep the recorded depth within the block's allowed range.
			if (bvs.SnapMin)
			{
				depthChange = MathHelper.Max(depthChange, bvs.MinAllowed);
			}

			if (bvs.SnapMax)
			{
				depthChange = MathHelper.Min(depthChange, bvs.MaxAllowed);
			}


			m_currentSubmersion = depthChange;

			// surfacePos lies on the gravity line through altTransform, so without clamping these
			// two moves cancel. The net shift along gravity is the clamped depthChange minus the
			// unclamped one.
			buildWorldTransform.Translation += castedVector + submersionOrigin - (altTransform.Translation);
			buildWorldTransform.Translation += (Vector3D)gravityNormalized * depthChange;
		}

		/// <summary>
		/// Advances the rotation animation. When snap mode changes, it stores the outgoing mode's
		/// end orientation and restores the last one saved for the new mode.
		/// </summary>
		private void UpdateRotation()
		{
			m_rotationHandler.Update(m_lastElapsedGameTime);
			if (m_currentBuildingState.Snap && m_currentBuildingState.Snap != m_currentBuildingState.LastSnap)
			{
				m_currentBuildingState.LastOrientationFreeMode = m_rotationHandler.CurrentRotationStep.EndOrientation;
				m_rotationHandler.Reset(m_currentBuildingState.LastOrientationSnappedMode);
			}
			else if (m_currentBuildingState.Snap == false && m_currentBuildingState.Snap != m_currentBuildingState.LastSnap)
			{
				m_currentBuildingState.LastOrientationSnappedMode = m_rotationHandler.CurrentRotationStep.EndOrientation;
				m_rotationHandler.Reset(m_currentBuildingState.LastOrientationFreeMode);
			}
		}
		#endregion
	}
}
