/*
 * Server-side tracking of physical contacts between blocks of grids with different block sizes,
 * and the decision of whether a grid stays static or becomes dynamic. When a block is added, a
 * physics penetration query finds touching blocks in other grids. Each contact is then tested
 * against a mount point of the larger block and recorded on both grids as block-to-block pairs. A
 * per-partner reference counter links the two components in a MySmallToLargeGroup while any pair
 * exists and unlinks them when the last pair goes. Block removal, grid merge, grid split and loss
 * of voxel support remove, move or retarget these pairs, and RefreshRigidBody then converts grids
 * between static and dynamic. The pairs, the counters and a compat flag are persisted; the flag
 * replays block detection once after load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Medieval;
using Medieval.Definitions.Block;
using Medieval.Entities.Block;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Game.EntityComponents.Grid;
using VRage;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Physics;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Havok;
using MathUtility = VRageMath.MathHelper;

namespace Medieval.Entities.Components.Grid
{
	/// <summary>
	/// Component of a grid entity that acts as a node in MySmallToLargeGroup scene groups; Link and
	/// Unlink calls on those groups join it with components on other grids.
	/// </summary>
	[MyDependency(typeof(MyGridDataComponent))]
	[MyDependency(typeof(MyGridRigidBodyComponent))]
	[MyForwardDependency(typeof(MyGridConnectivityComponent))]
	[MyDependency(typeof(MyGridVoxelSupportComponent))]
	[MyComponent(typeof(MyObjectBuilder_GridSmallLargeComponent))]
    public class MyGridSmallLargeComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent, IMyGroupNodeComponent<MySmallToLargeGroup>
	{
		[Automatic]
		private readonly MyGridDataComponent m_gridData;

		[Automatic]
		private readonly MyGridRigidBodyComponent m_gridRigidBody;

		[Automatic]
		private readonly MyGridVoxelSupportComponent m_voxelSupport;

		[Automatic]
		private readonly MyGridConnectivityComponent m_gridConnectivity;

		/// <summary>
		/// Keyed by a block of this grid, listing every partner block and its grid that the block
		/// touches. Each detected contact is stored on both grids, each side pointing at the other.
		/// Merge and split move whole lists between components, so one list instance can be moved
		/// rather than copied.
		/// </summary>
		private readonly Dictionary<BlockId, List<BlockGridPair>> m_blockToBlockConnections = new Dictionary<BlockId, List<BlockGridPair>>(BlockId.Comparer);
		/// <summary>
		/// For each partner grid, the number of pairs in m_blockToBlockConnections that point at
		/// it. The group link exists while the count is above zero. Example: two blocks of this
		/// grid touch grid G, so G's count is 2; removing one block leaves 1 and the link stays.
		/// </summary>
		private Dictionary<EntityId, int> m_connCounter = new Dictionary<EntityId, int>();
        /// <summary>
        /// Raised by CompatRecalc after it has replayed block detection for every block.
        /// </summary>
        public delegate void SmallLargeCompated();
        public event SmallLargeCompated OnSmallLargeCompated;

		/// <summary>
		/// True between the before and after handlers of a merge or split. While it is set,
		/// OnBlockAdded and OnBlockRemoved return early, because those handlers move the
		/// connections of blocks changing grids instead of dropping and redetecting them.
		/// </summary>
		private bool m_mergeInProgress;
		/// <summary>
		/// Loaded from the saved NeedCompat value; when true, OnAddedToScene schedules
		/// CompatRecalc, which clears it.
		/// </summary>
		private bool m_needsCompat = false;
		private float x;

        public bool IsCompated { get { return !m_needsCompat; } }

		#region EntityComponent


		/// <inheritdoc/>
		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			// Only the server subscribes to block changes and voxel conversion, so clients keep
			// only what Deserialize loaded.
			if (!Sync.IsServer)
				return;

			if (m_gridData != null)
			{
				m_gridData.BlockAdded += OnBlockAdded;
				m_gridData.BlockRemoved += OnBlockRemoved;
			}

			if (m_voxelSupport != null)
			{
				m_voxelSupport.OnBeforeConvertToDynamic += OnVoxelSuppBeforeConvertToDynamic;
			}
		}

		/// <inheritdoc/>
		public override void OnBeforeRemovedFromContainer()
		{
			// Unsubscribes without the server check; removing a handler that was never added to a
			// C# event has no effect.
			if (m_gridData != null)
			{
				m_gridData.BlockAdded -= OnBlockAdded;
				m_gridData.BlockRemoved -= OnBlockRemoved;
			}

			if (m_voxelSupport != null)
			{
				m_voxelSupport.OnBeforeConvertToDynamic -= OnVoxelSuppBeforeConvertToDynamic;

            }

            base.OnBeforeRemovedFromContainer();
		}

		/// <inheritdoc/>
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			// Merge and split handlers are attached per scene presence, unlike the block handlers
			// attached per container.
			if (!Sync.IsServer)
				return;

            if (m_gridData != null)
            {
                m_gridData.BeforeMerge += OnBeforeGridMerge;
                m_gridData.AfterMerge += OnAfterGridMerge;
            }

            if (m_gridConnectivity != null)
            {
                m_gridConnectivity.BeforeGridSplit += BeforeGridSplit;
                m_gridConnectivity.AfterGridSplit += OnAfterGridSplit;
            }

            // CompatRecalc removes itself after one complete run. If the entity is missing or
            // closing, or there is no grid data, it returns early and stays scheduled.
            if(m_needsCompat)
            {
                AddFixedUpdate(CompatRecalc);
            }
		}
        /// <inheritdoc/>
        public override void OnRemovedFromScene()
		{
			if (m_gridData != null)
			{
				m_gridData.BeforeMerge -= OnBeforeGridMerge;
				m_gridData.AfterMerge -= OnAfterGridMerge;
			}


			if (m_gridConnectivity != null)
			{
				m_gridConnectivity.BeforeGridSplit -= BeforeGridSplit;
				m_gridConnectivity.AfterGridSplit -= OnAfterGridSplit;
			}

			base.OnRemovedFromScene();
		}

        [FixedUpdate(commitWrite: false)]
        private void CompatRecalc()
        {
            if (Entity == null || Entity.MarkedForClose)
                return;

            if (m_gridData == null)
                return;

            // Replays detection as if every existing block had just been added; OnBlockAdded
            // ignores its grid data argument, so null is passed.
            foreach (var block in m_gridData.Blocks)
            {
                OnBlockAdded(block, null);//Updated connections
            }
            m_needsCompat = false;

            OnSmallLargeCompated?.Invoke();

            RemoveFixedUpdate(CompatRecalc);
        }

		#endregion


		private void OnAfterGridMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
		{
			m_mergeInProgress = false;
		}

		/// <summary>
		/// Moves the other grid's connections into the final grid before the blocks change owner.
		/// The other grid's block ids are used unchanged as keys in the final grid, and the lists
		/// are appended when a key already exists. For each moved pair, the partner's reverse pair
		/// is retargeted at the final entity, and the final grid's counter for that partner is
		/// raised.
		/// </summary>
		private void OnBeforeGridMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
		{
			m_mergeInProgress = true;

			MyGridSmallLargeComponent otherSmallLarge = otherGridData.Entity.Get<MyGridSmallLargeComponent>();
			if (otherSmallLarge == null)
			{
				MyLog.Default.Error("Hotfix in small-to-large merging - Somehow grid does not have small large component: " + otherGridData.Entity + " + for close " + otherGridData.Entity?.MarkedForClose);
				return;
			}

			// With no connections to move, the final grid is not refreshed either.
			if (otherSmallLarge.m_blockToBlockConnections.Count == 0)
				return;


			MyGridSmallLargeComponent finalSmallLarge = finalGridData.Entity.Get<MyGridSmallLargeComponent>();
			if (finalSmallLarge == null)
			{
				MyLog.Default.Error("Hotfix in small-to-large merging - Somehow grid does not have small large component: " + finalGridData.Entity + " + for close " + finalGridData.Entity?.MarkedForClose);
				return;
			}

			foreach (var otherBlock in otherGridData.Blocks)
			{
				List<BlockGridPair> connections;
				if (otherSmallLarge.m_blockToBlockConnections.TryGetValue(otherBlock.Id, out connections))
				{
					List<BlockGridPair> finalBlocks;
					if (!finalSmallLarge.m_blockToBlockConnections.TryGetValue(otherBlock.Id, out finalBlocks))
					{
						finalSmallLarge.m_blockToBlockConnections.Add(otherBlock.Id, connections);
					}
					else
					{
						finalBlocks.AddRange(connections);
					}

					foreach (BlockGridPair connection in connections)
					{
						MyEntity otherEnt;
						Scene.TryGetEntity(connection.GridId, out otherEnt);

						MyGridSmallLargeComponent otherConnection = otherEnt?.Get<MyGridSmallLargeComponent>();
						if (otherConnection == null)
						{
							MyLog.Default.Error("Hotfix in small-to-large merging - skipping invalid connection!");
							continue;
						}


						// Moves the partner's reference from the other grid to the final grid, so
						// its group links follow the counts.
						otherConnection.UpdateConnection(connection.BlockId, otherBlock.Id, finalSmallLarge.Entity.EntityId);
						finalSmallLarge.AddReference(connection, otherConnection);
					}
				}
			}

			// we need to refresh rigidbodies!
			finalSmallLarge.RefreshRigidBody();
		}
		/// <summary>
		/// Registered on the original grid's connectivity, so it clears the flag on both the
		/// original and the split component.
		/// </summary>
		private void OnAfterGridSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
		{
			m_mergeInProgress = false;
			splitEntity.Get<MyGridSmallLargeComponent>().m_mergeInProgress = false;
		}

		/// <summary>
		/// Before the moved blocks leave, their connection lists are transferred from the original
		/// component to the split component. Each partner's reverse pair is rewritten to name the
		/// split entity, and the references follow. Every component involved is refreshed once
		/// afterwards.
		/// </summary>
		private void BeforeGridSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
		{
			MyGridSmallLargeComponent originalEntityComponent = originalEntity.Get<MyGridSmallLargeComponent>();
			MyGridSmallLargeComponent splitEntityComponent = splitEntity.Get<MyGridSmallLargeComponent>();

			m_mergeInProgress = true;
			splitEntityComponent.m_mergeInProgress = true;

			// Collects distinct partner components so each one is refreshed once, after all pairs
			// have been moved.
			List<MyGridSmallLargeComponent> grids = new List<MyGridSmallLargeComponent>();

			foreach (MyBlock block in blocksMoved)
			{
				List<BlockGridPair> connections;
				if (originalEntityComponent.m_blockToBlockConnections.TryGetValue(block.Id, out connections))
				{
					originalEntityComponent.m_blockToBlockConnections.Remove(block.Id);
					splitEntityComponent.m_blockToBlockConnections.Add(block.Id, connections);

					foreach (BlockGridPair connection in connections)
					{
						MyEntity otherEnt;
						Scene.TryGetEntity(connection.GridId, out otherEnt);

						MyGridSmallLargeComponent otherConnection = otherEnt?.Get<MyGridSmallLargeComponent>();

						// The original grid always drops the reference. If the partner is gone,
						// any reference the split grid holds for it is taken back too, so the
						// counters stay balanced.
						originalEntityComponent.RemoveReference(connection, otherConnection);
						if(otherConnection == null || otherConnection.Entity == null || otherConnection.Entity.MarkedForClose)
						{


                            //Rollback for missing connections
                            if (splitEntityComponent.m_connCounter.ContainsKey(connection.GridId))
                                splitEntityComponent.RemoveReference(connection, otherConnection);
                            MyLog.Default.Error("Missing small large component connected to original grid. Aborting and removing reference");
                            continue;
                        }

                        // Retargets the partner's reverse pair before the split grid takes a
                        // reference, so both sides name the split entity.
                        otherConnection.UpdateConnection(connection.BlockId, block.Id, splitEntity.EntityId);
						splitEntityComponent.AddReference(connection, otherConnection);

						if (!grids.Contains(otherConnection))
						{
							grids.Add(otherConnection);
						}
					}

				}
			}

			foreach (MyGridSmallLargeComponent grid in grids)
			{
				grid.RefreshRigidBody();
			}

			originalEntityComponent.RefreshRigidBody();
			splitEntityComponent.RefreshRigidBody();
		}

		#region Connections Physics

		/// <summary>
		/// Traverses all small to large connection graph and finds subset that can be supported by voxels.
		/// 
		/// Reasoning behind this, is that in cubegridcase you are not allowed to convert to dynamic groups (also known as seperate) that contains
		/// static bodies that are connected by constraint. If you were alloweed to convert it, then small phys grid body conversions to static.
		/// would also convert big parts of cubegrid that connected via constraint to static body not intendend. This would occur even if other static groups
		/// would build constraint to new static group and so on.
		/// When we are converting to static we do it one group at a time (determined by IsWhole).
		/// </summary>
		/// <param name="visitedList"></param>
		/// <returns></returns>
		public bool IsGridGraphVoxelSupported(List<MyEntity> visitedList)
		{
			// A grid already on the visited list answers false, which ends cycles. Example: A is
			// connected to B and B back to A. A is visited, has no voxel support, and goes to B; B
			// goes back to A, which returns false; B then answers from its own support.
			if (visitedList.Contains(Entity))
				return false;

			visitedList.Add(Entity);

			// Returns at the first supported grid found depth-first, so the rest of the graph may
			// stay unvisited.
			if (IsSupportedByVoxel())
				return true;

			foreach (var cons  in m_blockToBlockConnections)
			{
				foreach (var con  in cons.Value)
				{
					MyEntity grid;
					MySession.Static.Scene.TryGetEntity(con.GridId, out grid);

					if (grid == null)
					{
						MyLog.Default.Error("Grid does not exist. How last block was removed without updating small,large connections?");
						continue;
					}

					// A partner reached through several pairs is searched only the first time;
					// later visits return false at once.
					if (grid.Get<MyGridSmallLargeComponent>().IsGridGraphVoxelSupported(visitedList))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A grid without a voxel support component counts as unsupported.
		/// </summary>
		private bool IsSupportedByVoxel()
		{
			MyGridVoxelSupportComponent voxelSupportComp = Entity.Get<MyGridVoxelSupportComponent>();
			if (voxelSupportComp != null)
			{
				if (voxelSupportComp.IsSupported())
					return true;
			}
			return false;
		}

		/// <summary>
		/// Blocks the conversion to dynamic while the grid is supportable and still has any
		/// connection. Otherwise the conversion proceeds and every connection is dropped first.
		/// </summary>
		private void OnVoxelSuppBeforeConvertToDynamic(MyGridVoxelSupportComponent voxelSupportComp, CancelEventArgs eventArgs)
		{
			bool isSupported = IsSupported();

			eventArgs.Cancel = isSupported;

			if(!isSupported)//Grid lost support removes all connections
			{
				RemoveAllConnections();
			}
		}

		/// <summary>
		/// Removes every connection of this grid, then refreshes each affected partner once. It
		/// does not refresh this grid itself.
		/// </summary>
		private void RemoveAllConnections()
        {
            // Keys are copied first, because RemoveConnections deletes dictionary entries and a
            // Dictionary enumerated while being modified throws InvalidOperationException.
            List<BlockId> connectionsKeys = PoolManager.Get<List<BlockId>>();
            foreach(var connection in m_blockToBlockConnections.Keys)
            {
                connectionsKeys.Add(connection);
            }


            List<MyGridSmallLargeComponent> affectedGrids = new List<MyGridSmallLargeComponent>();
            foreach (BlockId connectionKey in connectionsKeys)
            {
                foreach (MyGridSmallLargeComponent cgc in RemoveConnections(connectionKey))
                {
                    if (!affectedGrids.Contains(cgc))
                    {
                        affectedGrids.Add(cgc);
                    }
                }
            }

            foreach (var smallLargeComponent in affectedGrids)
            {
                smallLargeComponent.RefreshRigidBody();
            }
        }

		private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData)
		{
			// During a merge or split, moved blocks keep their connections through the merge and
			// split handlers, so nothing is removed here.
			if (m_mergeInProgress)
			{
				return;
			}

			/*
			 * remove connections should:
			 * remove from current dictionary - done
			 * pass to other grids to remove connections - done
			 * grids that should check for convert to normal recalc - done
			 * if trail left without any connections convert to normal - done (with RefreshRigidBody)
			 */
			foreach (var comp  in RemoveConnections(block.Id))
			{
				comp.RefreshRigidBody();
			}
		}

		/// <summary>
		/// Removes every pair of one block on both sides and returns the distinct partner
		/// components that still existed, so the caller can refresh them. A block with no entry
		/// yields an empty list.
		/// </summary>
		public List<MyGridSmallLargeComponent> RemoveConnections(BlockId blockId)
		{
			List<BlockGridPair> connections;
			if (!m_blockToBlockConnections.TryGetValue(blockId, out connections))
			{
				return new List<MyGridSmallLargeComponent>(0);
			}


			List<MyGridSmallLargeComponent> smallLargeComps = new List<MyGridSmallLargeComponent>();
			List<EntityId> visitedEntities = new List<EntityId>();
			foreach (BlockGridPair connection in connections)
			{
				// The visited list is reset to this entity for each pair. The partner removes its
				// reverse pair but does not call back into this grid, which removes its own key
				// afterwards.
				visitedEntities.Clear();
				visitedEntities.Add(Entity.Id);

				MyGridSmallLargeComponent comp = RemoveConnectionInternal(blockId, connection, visitedEntities);
				if (comp != null)
				{
					if (!smallLargeComps.Contains(comp))
					{
						smallLargeComps.Add(comp);
					}
				}
			}
			m_blockToBlockConnections.Remove(blockId);
			return smallLargeComps;
		}

		/// <summary>
		/// Finds the first pair under thisBlockId that names otherBlockId, and changes the grid it
		/// names to newGridId. The reference on the old grid is released before the new one is
		/// taken, so the group links follow: an unlink when the old count reaches zero, a link when
		/// the new count starts. BlockGridPair is a class, so the change is made in place in the
		/// list.
		/// </summary>
		public void UpdateConnection(BlockId thisBlockId, BlockId otherBlockId, EntityId newGridId)
		{
			List<BlockGridPair> connections;
			if (!m_blockToBlockConnections.TryGetValue(thisBlockId, out connections))
				return;

			foreach (BlockGridPair connection in connections)
			{
				if (connection.BlockId != otherBlockId)
					continue;

				MyEntity otherEnt;
				Scene.TryGetEntity(connection.GridId, out otherEnt);
				MyGridSmallLargeComponent otherConComp = otherEnt.Get<MyGridSmallLargeComponent>();

				RemoveReference(connection, otherConComp);
				connection.GridId = newGridId;

				Scene.TryGetEntity(connection.GridId, out otherEnt);
				otherConComp = otherEnt.Get<MyGridSmallLargeComponent>();

				AddReference(connection, otherConComp);

				break;
			}
		}

		/// <summary>
		/// Reverse half of a removal. Example: grid A removes its pair to B with visited [A]. B
		/// adds itself, finds its pair naming A's block, and lowers its own count for A. Because A
		/// is visited, it does not call A again, then drops the pair and the key once the list is
		/// empty.
		/// </summary>
		public void RemoveConnection(BlockId thisBlockId, BlockId otherBlockId, List<EntityId> visitedEntities)
		{
			if (visitedEntities.Contains(Entity.Id))
				return;

			visitedEntities.Add(Entity.Id);

			List<BlockGridPair> connections;
			if (!m_blockToBlockConnections.TryGetValue(thisBlockId, out connections))
				return;

			BlockGridPair foundConnection = null;

			foreach (BlockGridPair connection in connections)
			{
				if (connection.BlockId != otherBlockId)
					continue;
				foundConnection = connection;
				RemoveConnectionInternal(thisBlockId, connection, visitedEntities);
				break;
			}

			// The pair is removed after the loop, so the list is not changed while being
			// enumerated.
			if(foundConnection != null)
				connections.Remove(foundConnection);

			if (connections.Count == 0)
			{
				m_blockToBlockConnections.Remove(thisBlockId);
			}
		}

		/// <summary>
		/// Lowers this grid's count for the partner only when the partner entity is found in the
		/// scene; otherwise nothing changes and null is returned. The partner is asked to remove
		/// its reverse pair only if it has not been visited. It is returned only in that case, so
		/// callers refresh only partners that were actually updated.
		/// </summary>
		private MyGridSmallLargeComponent RemoveConnectionInternal(BlockId blockId, BlockGridPair connection, List<EntityId> visitedEntities)
		{
			MyEntity ent;

			if (Scene.TryGetEntity(connection.GridId, out ent))
			{
				MyGridSmallLargeComponent otherGridComp = ent.Get<MyGridSmallLargeComponent>();

				RemoveReference(connection, otherGridComp);

				if (!visitedEntities.Contains(connection.GridId))
				{
					otherGridComp.RemoveConnection(connection.BlockId, blockId, visitedEntities);

					return otherGridComp;
				}
			}
			return null;
		}

		private void RemoveReference(BlockGridPair connection, MyGridSmallLargeComponent otherSmallLarge)
		{
			// Precondition: the partner has an entry; the Dictionary indexer throws
			// KeyNotFoundException otherwise. The group is unlinked only when the count reaches
			// zero.
			m_connCounter[connection.GridId]--;
			if (m_connCounter[connection.GridId] == 0)
			{
				m_connCounter.Remove(connection.GridId);

				Scene.Groups<MySmallToLargeGroup>().Unlink(this, otherSmallLarge);
			}
		}

		private void AddReference(BlockGridPair connection, MyGridSmallLargeComponent otherSmallLarge)
		{
			// The group link is made only on the first reference to a partner grid; later
			// references just raise the count.
			if (!m_connCounter.ContainsKey(connection.GridId))
			{
				m_connCounter.Add(connection.GridId, 0);

				Scene.Groups<MySmallToLargeGroup>().Link(this, otherSmallLarge);
			}
			m_connCounter[connection.GridId]++;
		}

		/// <summary>
		/// Decides static or dynamic from support. Supportable grids search the whole connection
		/// graph for voxel support; other grids check only their own. A supportable, connected grid
		/// becomes static if supported, else dynamic with all connections dropped. A grid that is
		/// not both becomes dynamic and drops its connections only when unsupported, and is
		/// otherwise left as it is. Example: a 2.5 size grid is never supportable, so it goes
		/// dynamic whenever it lacks its own voxel support.
		/// </summary>
		private void RefreshRigidBody()
		{
			bool supported = false;
			if (CanBeSupported())
			{
				List<MyEntity> visitedList = new List<MyEntity>();

				supported = IsGridGraphVoxelSupported(visitedList);
			}
			else
			{
				supported = IsSupportedByVoxel();
			}


			if (IsSupported())
			{
				if (supported)
				{
					if (!m_gridRigidBody.IsStatic)
						m_gridRigidBody.ConvertToStatic();
				}
				else
				{
					m_gridRigidBody.ConvertToDynamic();
					RemoveAllConnections();
				}
			}
			else
			{
				if (!supported)
				{
					m_gridRigidBody.ConvertToDynamic();
					RemoveAllConnections();
				}
			}
		}

		#endregion

		private void OnBlockAdded(MyBlock block, MyGridDataComponent gridData)
		{
			ProfilerShort.Begin("Small Large - OnBlockAdded");

			try
			{
				if (m_mergeInProgress)//We do not need to do things when merging...
					return;

				// Blocks of type MyGeneratedBlock never take part in connections, on either side.
				if (block is MyGeneratedBlock)
					return;

				HkShape blockShape = block.GetCollisionShapeSafe();
				// A block without a valid collision shape cannot be tested and gets no
				// connections.
				if (!blockShape.IsValid)
				{
					return;
				}

				/*
				 * Idea:
				 * We need to find connections between grids.
				 * we could do that by traversing all grids in the real size but doing that might 
				 * be problematic for performance as small blocks are allowed to intersect big ones (but not vice versa.
				 * 
				 * We could statically determine the existence of connections using ModelDescriptor of blocks and checking intesections in moving grids.
				 * we might miss some connections this way but who cares if our grids are wrongly connected a bit just to collapse in between.
				 * 
				 */


				Vector3I min = default(Vector3I);
				Vector3I max = default(Vector3I);

				// The block's cell range gives its oriented world-space box, which is the base of
				// the broad query.
				block.GetRange(out min, out max);
				MyGridWorldGeometry geometry = new MyGridWorldGeometry(m_gridData.Size, m_gridData.Min, m_gridData.Max, Entity.PositionComp);
				OrientedBoundingBoxD box = geometry.CalculateBounds(min, max);

				Vector3 oldHalfExtent = (Vector3)box.HalfExtent;
				float oldConvexRadius = 0f;
				// The slop is 20% of this grid's block size, for example 0.25 * 0.2 = 0.05, and
				// 2.5 * 0.2 = 0.5. Both the convex radius and the box are grown by it, so
				// neighbours that only touch the block are still reported.
				float slop = m_gridData.Size * 0.2f;
				if (blockShape.IsConvex)
				{
					oldConvexRadius = blockShape.ConvexRadius;
					blockShape.ConvexRadius = slop;
				}

				Vector3 halfExtent = oldHalfExtent;
				halfExtent += new Vector3(slop);

				box.HalfExtent = halfExtent;

				Vector3D position = box.Center;
				Quaternion blockOrientation;
				block.Orientation.GetQuaternion(out blockOrientation);

				//Candidate blocks are those that are "penetrating" bounding box shape of block in scalled up grid.
				List<HkBodyCollision> candidateBlocks = new List<HkBodyCollision>();
				Quaternion orientation = box.Orientation * blockOrientation;
				MyPhysics.GetPenetrationsShape(blockShape, ref position, ref orientation, candidateBlocks);

				// The radius set on the shape stays set, so it is restored right after the query;
				// the exact shape-versus-shape test below therefore uses the block's own radius.
				if (blockShape.IsConvex)
				{
					blockShape.ConvexRadius = oldConvexRadius;
				}

				if (candidateBlocks.Count <= 0)
				{
					return;
				}


				List<MyBlock> myBlocks = PoolManager.Get<List<MyBlock>>();
				// A grid can be reported through many collisions, so each grid is processed once,
				// and this grid itself is skipped.
				List<MyEntity> visitedEnts = new List<MyEntity>();
				foreach (HkBodyCollision candidate in candidateBlocks)
				{
					MyEntity candEnt = candidate.GetCollisionEntity();

					if (candEnt == Entity)
						continue;

					if (visitedEnts.Contains(candEnt))
						continue;

					visitedEnts.Add(candEnt);

					MatrixD worldMatrix = candEnt.WorldMatrix;
					MyGridSmallLargeComponent otherGridConComp = candEnt.Get<MyGridSmallLargeComponent>();
					if (otherGridConComp == null)
						continue;

					// Only a partner grid whose block size differs from this grid's block size and
					// which has an assigned coordinate system can connect. Same-size grids never
					// get pairs here.
					if(!otherGridConComp.IsConnectionValid(ref worldMatrix, m_gridData.Size))
						continue;

					myBlocks.Clear();
					// The grown box is moved into the candidate grid's local space, which the
					// block query expects.
					OrientedBoundingBoxD candidateBox = box;
					MatrixD candInvMatrix = candEnt.PositionComp.WorldMatrixInvScaled;
					candidateBox.Transform(ref candInvMatrix);
					otherGridConComp.m_gridData.GetBlocksInBoundingBox(ref candidateBox, myBlocks);

					foreach (MyBlock candBlock in myBlocks)
					{
						if (candBlock is MyGeneratedBlock)
							continue;

						MyGridDataComponent otherGridData = candEnt.Get<MyGridDataComponent>();

						HkShape candBlockShape = candBlock.GetCollisionShapeSafe();

						if (!candBlockShape.IsValid)
							continue;

						MatrixD blockObjectMatrix = m_gridData.GetBlockWorldMatrix(block, true);
						MatrixD candBlockObjectMatrix = otherGridData.GetBlockWorldMatrix(candBlock, true);



						// Confirms a real penetration between the two block shapes at their world
						// transforms, after the coarse box query.
						if (!MyPhysicsSandbox.IsPenetratingShapeShape(blockShape, ref blockObjectMatrix, candBlockShape, ref candBlockObjectMatrix))
							continue;

						MyGridDataComponent largerGrid;
						MyGridDataComponent smallerGrid;

						MyBlock largerBlock;
						MyBlock smallerBlock;
						// Roles follow grid size. IsConnectionValid has already rejected equal
						// sizes, so exactly one grid is larger.
						if (m_gridData.Size > otherGridData.Size)
						{
							largerGrid = m_gridData;
							smallerGrid = otherGridData;

							largerBlock = block;
							smallerBlock = candBlock;
						}
						else
						{
							largerGrid = otherGridData;
							smallerGrid = m_gridData;

							largerBlock = candBlock;
							smallerBlock = block;
						}

						MatrixD smallBlockOnLarge = smallerGrid.GetBlockWorldMatrix(smallerBlock, true);

						OrientedBoundingBoxD smallBlockBox = new OrientedBoundingBoxD(smallerBlock.Model.BoundingBox, smallBlockOnLarge);

						MyBuildableBlockDefinition largerDefinition = largerBlock.Definition as MyBuildableBlockDefinition;
						if (largerDefinition == null)
						{
							continue;
						}

						BoundingBox intersectedBounds = BoundingBox.CreateInvalid();
						// Uses the first mount point of the larger block whose box, in the larger
						// grid's local space, overlaps the smaller block's box moved into that
						// space. Shapes that penetrate without touching any mount point make no
						// connection.
						foreach (BlockMountPoint mount in largerDefinition.MountPoints)
						{
							Matrix localMatrix = largerGrid.GetBlockLocalMatrix(largerBlock);
							OrientedBoundingBox mountBox = mount.BoundingBox;
							mountBox.Transform(ref localMatrix);
							BoundingBox mountAabb = mountBox.GetAABB();

							OrientedBoundingBoxD smallToLargeBox = smallBlockBox;
							MatrixD largerInvMatrix = largerGrid.Entity.PositionComp.WorldMatrixInvScaled;
							smallToLargeBox.Transform(ref largerInvMatrix);

							BoundingBox mountIntersection = mountAabb.Intersect((BoundingBox)smallToLargeBox.GetAABB());
							if (mountIntersection.IsValid())
							{
								intersectedBounds = mountIntersection;
								break;
							}
						}

						if (intersectedBounds.IsValid())
						{
							Vector3 conPos = intersectedBounds.Center;

							// conPos is in the larger grid's local space. The pair stored on the
							// candidate grid converts it into the candidate's local space when
							// this grid is the larger one.
							Vector3 entPos = conPos;
							if (largerGrid == m_gridData)
							{
								//transform to world position
								entPos = Vector3.Transform(conPos, m_gridData.Entity.WorldMatrix);
								//transform to entity local
								entPos = Vector3.Transform(entPos, candEnt.PositionComp.WorldMatrixInvScaled);
							}

							// A contact is recorded twice: the candidate grid gets a pair naming
							// this block, and this grid gets a pair naming the candidate block.
							BlockGridPair connection = new BlockGridPair()
							{
								GridId = Entity.EntityId,
								BlockId = block.Id,
								ConnectionPos = entPos
							};

							List<BlockGridPair> connections;
							if (!otherGridConComp.m_blockToBlockConnections.TryGetValue(candBlock.Id, out connections))
							{
								connections = new List<BlockGridPair>() { connection };
								otherGridConComp.m_blockToBlockConnections.Add(candBlock.Id, connections);
							}
							else
							{
								connections.Add(connection);
							}

							BlockGridPair thisBlockToOtherBlock = new BlockGridPair()
							{
								GridId = candEnt.EntityId,
								BlockId = candBlock.Id,
								ConnectionPos = conPos
							};
							if (!m_blockToBlockConnections.TryGetValue(block.Id, out connections))
							{
								connections = new List<BlockGridPair>() { thisBlockToOtherBlock };
								m_blockToBlockConnections.Add(block.Id, connections);
							}
							else
							{
								connections.Add(thisBlockToOtherBlock);
							}

							// Both counters are raised directly rather than through AddReference.
							// Link is called from this side only, when this grid's count for the
							// partner first reaches 1.
							int val;
							if (!otherGridConComp.m_connCounter.TryGetValue(Entity.Id, out val))
							{
								otherGridConComp.m_connCounter.Add(Entity.Id, 0);
							}
							otherGridConComp.m_connCounter[Entity.Id]++;

							if (!m_connCounter.TryGetValue(otherGridConComp.Entity.Id, out val))
							{
								m_connCounter.Add(otherGridConComp.Entity.Id, 0);
							}
							m_connCounter[otherGridConComp.Entity.Id]++;


							if (m_connCounter[otherGridConComp.Entity.Id] == 1)
							{
								Scene.Groups<MySmallToLargeGroup>().Link(this, otherGridConComp);
							}
						}
					}
				}

				myBlocks.Clear();
				// The pooled list is returned only when the scan reaches this point; the earlier
				// returns happen before it is taken.
				PoolManager.Return(ref myBlocks);

				// A dynamic grid that gained any connection and has no voxel support of its own is
				// made static.
				if (m_blockToBlockConnections.Count > 0 && m_gridRigidBody != null && !m_gridRigidBody.IsStatic)
				{
					if (!m_voxelSupport.IsSupported())
					{
						m_gridRigidBody.ConvertToStatic();
					}
				}
			}
			finally
			{
				ProfilerShort.End();
			}
		}

		/// <summary>
		/// Returns false when the two block sizes are equal, when this grid has no assigned
		/// coordinate system, or when that system cannot be found. Otherwise it returns whether the
		/// given transform is aligned to that system at the given block size.
		/// </summary>
		public bool IsConnectionValid(ref MatrixD worldTransform, float gridSize)
		{
			bool valid = false;

			if (m_gridData.Size != gridSize)
			{
				if (m_gridData.CoordinateSystem != MyCoordinateSystem.UNASSIGNED)
				{
					MyLocalCoordSys coordSys = MyCoordinateSystem.Static.GetCoordSysById(m_gridData.CoordinateSystem);
					if (coordSys == null)
					{
						return false;
					}
					valid = MyCoordinateSystem.Static.IsTransformAlignedToLCS(ref worldTransform, gridSize, coordSys, true);
				}
			}

			return valid;
		}

		/// <summary>
		/// True only for a supportable grid that holds at least one connection; this checks
		/// connections, not voxel contact.
		/// </summary>
		public bool IsSupported()
		{
			if (!CanBeSupported())
			{
				return false;
			}

			return m_blockToBlockConnections.Count > 0;
		}

		/// <summary>
		/// Supportable means a block size of at most 0.25: size 0.25 returns true, size 2.5 returns
		/// false.
		/// </summary>
		public bool CanBeSupported()
		{
			if (m_gridData.Size > 0.25f)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the live list, so callers that change it change this component's state; the
		/// result is null when the block has no connections.
		/// </summary>
		public List<BlockGridPair> GetBlockConnections(BlockId blockId)
		{
			List<BlockGridPair> connections;
			if (!m_blockToBlockConnections.TryGetValue(blockId, out connections))
			{
				return null;
			}
			return connections;
		}

		/// <summary>
		/// Saves block and grid ids and the counters as they stand. ConnectionPos is not written,
		/// so loaded pairs keep the default zero vector.
		/// </summary>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_GridSmallLargeComponent builder = (MyObjectBuilder_GridSmallLargeComponent)base.Serialize(copy);

			builder.BlockToBlockConnections = new List<ObBlockConnectionData>(m_blockToBlockConnections.Count);
			foreach (var blockToBlockConnections in m_blockToBlockConnections)
			{
				List<ObBlockGridPair> blockGridPairs = new List<ObBlockGridPair>(blockToBlockConnections.Value.Count);
				foreach (var blockGridPair in blockToBlockConnections.Value)
				{
					ObBlockGridPair pair = new ObBlockGridPair();
					pair.BlockId = blockGridPair.BlockId.Value;
					pair.GridId = blockGridPair.GridId.Value;
					blockGridPairs.Add(pair);
				}

				var connection = new ObBlockConnectionData
				{
					ThisBlockId = blockToBlockConnections.Key.Value,
					BlockGridPairs = blockGridPairs
				};
				builder.BlockToBlockConnections.Add(connection);
			}

			builder.ConnectionRefCounter = new List<ObConnectionCounter>(m_connCounter.Count);
			foreach (var counter in m_connCounter)
			{
				ObConnectionCounter c = new ObConnectionCounter();
				c.GridId = counter.Key;
				c.RefCount = counter.Value;
				builder.ConnectionRefCounter.Add(c);
			}

            builder.NeedCompat = m_needsCompat;

			return builder;
		}

		/// <summary>
		/// Replaces all saved state. A repeated ThisBlockId or GridId in the builder makes
		/// Dictionary.Add throw ArgumentException. No group links are created here; only
		/// AddReference and OnBlockAdded call Link.
		/// </summary>
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			MyObjectBuilder_GridSmallLargeComponent myOBuilder = (MyObjectBuilder_GridSmallLargeComponent)builder;

			m_blockToBlockConnections.Clear();

			if (myOBuilder.BlockToBlockConnections != null)
			{
				foreach (var blockToBlockConnections in myOBuilder.BlockToBlockConnections)
				{
					List<BlockGridPair> blockGridPairs = new List<BlockGridPair>(blockToBlockConnections.BlockGridPairs.Count);
					foreach (var blockGridPair in blockToBlockConnections.BlockGridPairs)
					{
						BlockGridPair newPair = new BlockGridPair();
						newPair.BlockId = blockGridPair.BlockId;
						newPair.GridId = blockGridPair.GridId;
						blockGridPairs.Add(newPair);
					}
					m_blockToBlockConnections.Add(blockToBlockConnections.ThisBlockId, blockGridPairs);
				}
			}

			m_connCounter.Clear();
			if (myOBuilder.ConnectionRefCounter != null)
			{
				foreach (var ob in myOBuilder.ConnectionRefCounter)
				{
					m_connCounter.Add(ob.GridId, ob.RefCount);
				}
			}

            m_needsCompat = myOBuilder.NeedCompat;
        }

		public override bool IsSerialized
		{
			get { return true; }
		}
		#region Debugging

		public bool EnableDebugDraw { get; set; }

		public void DebugDraw()
		{
			Vector3D distanceToNearestCamera = MyCameraComponent.ActiveCamera.GetWorldMatrix().Translation - Entity.GetPosition();
			// The squared distance is compared with 10 * 10 = 100, so drawing happens only within
			// 10 units of the active camera.
			if (distanceToNearestCamera.LengthSquared() > (10 * 10))
			{
				return;
			}


			StringBuilder sb = new StringBuilder();
			foreach (var pair in m_connCounter)
			{
				sb.AppendLine("EntId: " + pair.Key + ", RefCnt: " + pair.Value);
			}


			MyRenderProxy.DebugDrawText3D(Entity.WorldMatrix.Translation, sb.ToString(), Color.White, 0.5f, false);

			// For size 2.5 grids only the counter text is drawn; the connection lines are skipped.
			if (m_gridData.Size == 2.5f)//Skip for EncompasingGrid
			{
				return;
			}
			
			// x grows by 0.01 on each draw, and t = x % 1 shifts the colour pattern along each
			// line, which makes it move over time.
			x += 0.01f;
			foreach (var pair in m_blockToBlockConnections)
			{
				var thisBlock = m_gridData.GetBlock(pair.Key);

				if (thisBlock == null)
				{
					continue;
				}
				MatrixD toWorld = m_gridData.GetBlockWorldMatrix(thisBlock, true);

				foreach (var pair2 in pair.Value)
				{
					MyEntity otherEnt = Sandbox.Game.Entities.MyEntities.GetEntityById(pair2.GridId);
					if (otherEnt == null || otherEnt.MarkedForClose)
						continue;

					MyGridDataComponent gridData = otherEnt.Get<MyGridDataComponent>();

					MyBlock otherBlock = gridData.GetBlock(pair2.BlockId);
					if (otherBlock == null)
					{
						continue;
					}
					MatrixD toWorld2 = gridData.GetBlockWorldMatrix(otherBlock, true);


					float t = x % 1;

					Vector3D dir = toWorld2.Translation - toWorld.Translation;
					// Each connection is drawn as 40 segments between block origins. The green
					// channel falls as (steper + t) grows. Example: at steper 0.5 with t 0, lerp =
					// (int)127.5 % 255 = 127, so green is 100 - 12700 / 255 = 100 - 49 = 51.
					for (int i = 0, n = 40; i < n; ++i)
					{
						float steper = (float)i / n;

						int lerp = (int)(255 * (steper + t)) % 255;

						Vector3D prev = toWorld.Translation + dir * steper;

						steper = (float)(i + 1) / n;

						Vector3D next = toWorld.Translation + dir * steper;

						Vector4 color = new Color(50, 100 - lerp * 100 / 255, 50, 255);
						MyRenderProxy.DebugDrawLine3D(prev, next, (Color)color, (Color)color, false);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Reference type: UpdateConnection changes GridId in place, and merges and splits move
		/// lists holding the same instances.
		/// </summary>
		public class BlockGridPair
		{
			public BlockId BlockId;
			public EntityId GridId;
			public Vector3 ConnectionPos;
		}

	}
}
