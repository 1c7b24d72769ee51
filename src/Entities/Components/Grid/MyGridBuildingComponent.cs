/*
 * Tracks a structural state (maximum, build and actual integrity) for each block of a grid, and
 * also answers geometric questions about where blocks may be placed and how they connect.
 * Block-added events create a full-integrity state or keep an existing one, then pick the block's
 * model from its build progress. The server-side setters clamp the values, broadcast them to
 * clients, refresh the model and call any callbacks registered for that block. Grid merge and
 * split copy states and callbacks between components, and serialization stores states with
 * rescaling on load. Static mount point tests back the adjacency resolver given to the
 * connectivity component, and compound-dummy tests decide whether a new block may share cells with
 * existing ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Havok;
using Medieval.Definitions.Block;
using Medieval.Definitions.Components.Grid;
using Medieval.Entities.Block;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Definitions.Block;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Collections;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Block;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.Voxels;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.Profiler;
using VRage.Utils;
using VRage.Components;
using VRageMath;
using VRageRender;
using VRageRender.Import;
using VRage.Models;
using VRage.ObjectBuilders.Definitions.Grid;


namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridBuildingComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    [MyForwardDependency(typeof(MyGridBlockFracturingComponent))]
    [ReplicatedComponent]
    public class MyGridBuildingComponent : MyEntityComponent, IComponentDebugDraw, VRage.Network.IMyEventProxy, VRage.Network.IMyEventOwner
    {
        /// <summary>
        /// Callback signature for block watchers. The state passed in is the live object held in
        /// the dictionary (a reference type, since it is compared with null), so changes a watcher
        /// makes to it change the stored state.
        /// </summary>
        public delegate void UpdateMethod(MyGridBuildingComponent buildingComp, BlockId blockId, MyBlockStructuralState structuralState);

        /// <summary>
        /// Model dummies whose names start with this prefix describe the collision boxes used for
        /// compound placement. Names are lowercased before comparison, so this constant must stay
        /// lowercase for the match to work.
        /// </summary>
        public const string CompoundDummyPrefix = "compound_";
        /// <summary>
        /// Fraction used to build the default overlap criterion for mount points: it is divided by
        /// a block's cell count, so larger blocks need a smaller share of a mount box to overlap.
        /// </summary>
        public const float MountpointTresholdPerc = 0.6f;

        [Automatic]
        public readonly MyGridDataComponent GridDataComponent;
        /// <summary>
        /// Set in Init; the rotation, placement, merge, snapping and particle settings below are
        /// all read from it.
        /// </summary>
        private MyGridBuildingComponentDefinition m_definition;

        [Automatic]
        private readonly MyGridConnectivityComponent m_gridConnectivityComponent;

        /// <summary>
        /// Per-block lists of callbacks run after integrity changes. Entries move with their blocks
        /// on grid merge and split, and the same callback can be in a list more than once.
        /// </summary>
        private Dictionary<BlockId, List<UpdateMethod>> m_watchers = new Dictionary<BlockId, List<UpdateMethod>>(BlockId.Comparer);
        /// <summary>
        /// The integrity record for each block, keyed with BlockId.Comparer. A missing entry makes
        /// the server setters log an error and do nothing.
        /// </summary>
        private Dictionary<BlockId, MyBlockStructuralState> m_blockStructuralStates = new Dictionary<BlockId, MyBlockStructuralState>(BlockId.Comparer);

        /// <summary>
        /// Static, so these debug switches apply to every grid at once.
        /// </summary>
        public static bool DebugDrawMountpoints;
        public static bool DebugDrawBlockHp;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // The 'as' cast leaves this null when the definition is of another type.
            m_definition = definition as MyGridBuildingComponentDefinition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Hands the mount point test to the connectivity component, which then uses it to
            // decide which pairs of blocks count as joined.
            MyGridConnectivityComponent connectivityComponent = Container.Get<MyGridConnectivityComponent>();
            if (connectivityComponent != null)
            {
                connectivityComponent.AdjacencyResolver = ResolveAdjacency;
            }
        }

        private bool ResolveAdjacency(MyBlock block1, MyBlock block2, out BoundingBox outConnectionBBox)
        {
            // Starts invalid so callers get an invalid box whenever no connection is found.
            outConnectionBBox = BoundingBox.CreateInvalid();

            MyGeneratedBlock generatedBlock1 = block1 as MyGeneratedBlock;
            MyGeneratedBlock generatedBlock2 = block2 as MyGeneratedBlock;
            // A generated block on either side never counts as adjacent, whatever its geometry.
            if (generatedBlock1 != null || generatedBlock2 != null)
            {
                return false;
            }

            // Both blocks are in this grid, so the same grid data is passed for both and the
            // grid-to-grid matrix reduces to identity.
            return IsMountpointsConnect(block1, GridDataComponent, block2, GridDataComponent, out outConnectionBBox);
        }

        /// <summary>
        /// Checks the grid's oriented world box first against physics bodies, then against voxel
        /// maps. Because physics is checked first, a box touching both a body and terrain reports
        /// Object.
        /// </summary>
        public CollisionType IsColliding()
        {
            var worldOBB = Container.Get<MyGridDataComponent>().WorldBoundingBox;
            Vector3 halfExtent = (Vector3)worldOBB.HalfExtent;
            List<HkBodyCollision> results = new List<HkBodyCollision>();
            // The last argument is a collision filter passed straight to the physics query; any
            // body found counts as a collision.
            MyPhysicsSandbox.GetPenetrationsBox(ref halfExtent, ref worldOBB.Center, ref worldOBB.Orientation, results, 9);

            if (results.Count > 0)
            {
                return CollisionType.Object;
            }

            List<MyVoxelBase> overlappedVoxelMaps = new List<MyVoxelBase>();
            var bbox = worldOBB.GetAABB();
            // The axis-aligned box around the oriented box is only a broad query to gather
            // candidate voxel maps.
            MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref bbox, overlappedVoxelMaps);

            // Builds the oriented box's own frame so the voxel test below can use a box centred at
            // the origin with the same half extents.
            var matrix = MatrixD.CreateWorld(worldOBB.Center, worldOBB.Orientation.Forward, worldOBB.Orientation.Up);
            foreach (MyVoxelBase voxel in overlappedVoxelMaps)
            {
                // The first voxel map that has any corner of the box inside it ends the search.
                if (voxel.IsAnyAabbCornerInside(ref matrix, new BoundingBoxD(-worldOBB.HalfExtent, worldOBB.HalfExtent)))
                {
                    return CollisionType.Voxel;
                }
            }

            return CollisionType.None;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (m_gridConnectivityComponent != null)
            {
                // Subscriptions made here are undone in OnRemovedFromScene, so each add/remove
                // pair keeps handlers from running twice.
                m_gridConnectivityComponent.BeforeGridSplit += BeforeGridSplit;
            }
            GridDataComponent.BlockAdded += m_gridDataComponent_BlockAdded;
            GridDataComponent.BlockRemoved += m_gridDataComponent_BlockRemoved;
            GridDataComponent.BeforeMerge += OnBeforeGridMerge;
        }

        public override void OnRemovedFromScene()
        {
            // Unsubscribes the same handlers that OnAddedToScene attached; keep the two lists in
            // step when adding events.
            if (GridDataComponent != null)
            {
                GridDataComponent.BlockAdded -= m_gridDataComponent_BlockAdded;
                GridDataComponent.BlockRemoved -= m_gridDataComponent_BlockRemoved;
                GridDataComponent.BeforeMerge -= OnBeforeGridMerge;
            }

            if (m_gridConnectivityComponent != null)
            {
                m_gridConnectivityComponent.BeforeGridSplit -= BeforeGridSplit;
            }

            base.OnRemovedFromScene();
        }

        /// <summary>
        /// Copies states and watcher lists for every block of the other grid into this component.
        /// If the moved blocks arrive through BlockAdded afterwards, that handler finds these
        /// entries and keeps their integrity instead of creating full-integrity states.
        /// </summary>
        private void OnBeforeGridMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            // States
            MyGridBuildingComponent otherBuildingComponent = otherGridData.Container.Get<MyGridBuildingComponent>();
            // Walks all blocks of the other grid, not the block lists passed in.
            foreach (MyBlock block in otherGridData.Blocks)
            {
                MyBlockStructuralState structuralState;
                if (otherBuildingComponent.m_blockStructuralStates.TryGetValue(block.Id, out structuralState))
                {
                    // Dictionary.Add throws if this grid already holds a state under the same id,
                    // so ids must not collide between the two grids.
                    m_blockStructuralStates.Add(block.Id, structuralState);
                }

                List<UpdateMethod> watchers;
                if (otherBuildingComponent.m_watchers.TryGetValue(block.Id, out watchers))
                {
                    List<UpdateMethod> thisWatchers;
                    if (!m_watchers.TryGetValue(block.Id, out thisWatchers))
                    {
                        // Creates the list on first use so watchers from both grids end up in one
                        // list per block.
                        thisWatchers = m_watchers[block.Id] = new List<UpdateMethod>();
                    }
                    thisWatchers.AddRange(watchers);
                }
            }
        }

        /// <summary>
        /// Mirror of the merge handler: the states and watchers of the blocks being moved are
        /// copied into the building component of the new entity so their damage and callbacks
        /// survive the split.
        /// </summary>
        private void BeforeGridSplit(MyEntity originalentity, MyEntity splitentity, List<MyBlock> blocksMoved)
        {
            MyGridBuildingComponent newBuildingComponent = splitentity.Get<MyGridBuildingComponent>();
            foreach (MyBlock block in blocksMoved)
            {
                MyBlockStructuralState structuralState;
                if (m_blockStructuralStates.TryGetValue(block.Id, out structuralState))
                {
                    // As in the merge, Add throws if the new component already has a state for
                    // this id.
                    newBuildingComponent.m_blockStructuralStates.Add(block.Id, structuralState);
                }

                List<UpdateMethod> watchers;
                if (m_watchers.TryGetValue(block.Id, out watchers))
                {
                    List<UpdateMethod> newWatchers;
                    if (!newBuildingComponent.m_watchers.TryGetValue(block.Id, out newWatchers))
                    {
                        newWatchers = newBuildingComponent.m_watchers[block.Id] = new List<UpdateMethod>();
                    }
                    newWatchers.AddRange(watchers);
                }
            }
        }

        /// <summary>
        /// Runs for every block placed in the grid. An existing state, such as one loaded in
        /// Deserialize or copied during a merge or split, is kept; otherwise a full-integrity state
        /// is created and, on the server, broadcast.
        /// </summary>
        private void m_gridDataComponent_BlockAdded(MyBlock block, MyGridDataComponent gridData)
        {
            ProfilerShort.Begin("Grid Building - OnBlockAdded");
            try
            {
                if (m_blockStructuralStates.ContainsKey(block.Id))
                {
                    UpdateBuildProgressModel(block.Id);
                }
                else
                {
                    CreateBlockState(block.Id);
                    UpdateBuildProgressModel(block.Id);
                }
            }
            finally
            {
                // The profiler block is closed in finally so an exception in the model update
                // cannot leave it open.
                ProfilerShort.End();
            }
        }

        private void m_gridDataComponent_BlockRemoved(MyBlock block, MyGridDataComponent gridData)
        {
            // Only the state is dropped; watcher lists for the id remain in m_watchers.
            m_blockStructuralStates.Remove(block.Id);
        }

        public override bool IsSerialized
        {
            get
            {
                // Returning true makes the component part of saved data, so Serialize and
                // Deserialize below run.
                return true;
            }
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = base.Serialize(copy);

            var objectBuilder = (MyObjectBuilder_GridBuildingComponent)builder;
            // One stored entry per known block. The critical ratio is not written; it is restored
            // from the block definition when CreateBlockState runs on load.
            objectBuilder.StoredStates = new List<MyObjectBuilder_GridBuildingComponent.StoredState>(m_blockStructuralStates.Count);

            foreach (var keyPair in m_blockStructuralStates)
            {
                var storedState = new MyObjectBuilder_GridBuildingComponent.StoredState
                {
                    BlockId = keyPair.Key.Value,
                    MaxIntegrity = keyPair.Value.MaxIntegrity,
                    BuildIntegrity = keyPair.Value.BuildIntegrity,
                    ActualIntegrity = keyPair.Value.ActualIntegrity,
                };

                objectBuilder.StoredStates.Add(storedState);
            }

            return builder;
        }

        /// <summary>
        /// Rebuilds each saved state from the current block definition and then applies the stored
        /// integrity, rescaled when the definition's maximum has changed since the save.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            var objectBuilder = (MyObjectBuilder_GridBuildingComponent)builder;
            if (objectBuilder.StoredStates != null)
            {
                foreach (var storedState in objectBuilder.StoredStates)
                {
                    // Runs without the network event because loading happens locally. It also
                    // resets the state to full integrity before the stored values are applied, and
                    // returns null, skipping the entry, when the block is not in the grid.
                    MyBlockStructuralState structuralState = CreateBlockState((BlockId)storedState.BlockId, false);
                    if (structuralState != null)
                    {
                        if (structuralState.MaxIntegrity == storedState.MaxIntegrity)
                        {
                            structuralState.BuildIntegrity = storedState.BuildIntegrity;
                            structuralState.ActualIntegrity = storedState.ActualIntegrity;
                        }
                        else
                        {
                            // Keeps the same proportion of the maximum. Example: stored max 100,
                            // build 50, actual 40, new max 200 gives build 50*200/100 = 100 and
                            // actual 40*200/100 = 80. The multiplication comes before the
                            // division.
                            structuralState.BuildIntegrity = storedState.BuildIntegrity * structuralState.MaxIntegrity / storedState.MaxIntegrity;
                            structuralState.ActualIntegrity = storedState.ActualIntegrity * structuralState.MaxIntegrity / storedState.MaxIntegrity;
                        }
                        // No particles on load, only the model swap.
                        UpdateBuildProgressModel((BlockId)storedState.BlockId, false);
                    }
                }
            }
        }

        public MyRotationMode GetRotationMode()
        {
            // This getter and the four below read the definition set in Init and keep no state of
            // their own.
            return m_definition.Rotation;
        }

        public PlacementSettings GetVoxelPlacement()
        {
            return m_definition.VoxelPlacement;
        }

        public bool CanMergeWithDynamic()
        {
            return m_definition.MergeWithDynamic;
        }

        public bool CanCreateLCS()
        {
            return m_definition.CreatesLCS;
        }

        public bool ShouldSnapByDefault()
        {
            return m_definition.ShouldSnap;
        }

        public bool IsBlockFunctional(BlockId blockId)
        {
            MyBlockStructuralState structuralState;
            // Unknown blocks are reported as non-functional.
            return m_blockStructuralStates.TryGetValue(blockId, out structuralState) && structuralState.IsFunctional;
        }

        /// <summary>
        /// Returns null rather than throwing when the block has no state; callers such as DebugDraw
        /// check for this.
        /// </summary>
        public MyBlockStructuralState GetBlockState(BlockId blockId)
        {
            MyBlockStructuralState state = null;
            if (!m_blockStructuralStates.TryGetValue(blockId, out state))
            {
                return null;
            }

            return state;
        }

        /// <summary>
        /// Creates or resets the state of a block to its definition's full integrity. An existing
        /// state object is reused, so references watchers hold stay valid but its values are
        /// overwritten.
        /// </summary>
        public MyBlockStructuralState CreateBlockState(BlockId blockId, bool sync = true)
        {
            var block = GridDataComponent.GetBlock(blockId);
            if (block == null)
            {
                // Logs and returns null when the id is not in the grid; Deserialize relies on this
                // to skip stale entries.
                MyLog.Default.Error("Trying to create block state for block that does not exist in the grid.");
                return null;
            }

            MyBlockStructuralState structuralState = null;
            if (!m_blockStructuralStates.TryGetValue(blockId, out structuralState))
            {
                structuralState = new MyBlockStructuralState();
                m_blockStructuralStates[blockId] = structuralState;
            }

            MyBuildableBlockDefinition buildableDefinition;
            if ((buildableDefinition = block.Definition as MyBuildableBlockDefinition) != null)
            {
                structuralState.MaxIntegrity = buildableDefinition.MaxIntegrity;
                structuralState.BuildIntegrity = buildableDefinition.MaxIntegrity;
                structuralState.ActualIntegrity = buildableDefinition.MaxIntegrity;
                structuralState.CriticalIntegrityRatio = buildableDefinition.CriticalIntegrityRatio;
            }
            else
            {
                // Blocks without a buildable definition get integrity 1 of 1 and ratio 1.
                structuralState.BuildIntegrity = structuralState.ActualIntegrity = (structuralState.MaxIntegrity = 1);
                structuralState.CriticalIntegrityRatio = 1;
            }

            // Only the server broadcasts, and only when asked, so the client handler below (which
            // passes false) never raises the event again.
            if (Sync.IsServer && sync)
            {
                MyMultiplayer.RaiseBlockingEvent(this, GridDataComponent, x => x.CreateBlockState_Client, blockId);
            }

            return structuralState;
        }

        /// <summary>
        /// Runs on clients when the server creates a state, so both sides start the block at the
        /// same full integrity.
        /// </summary>
        [Event, Blocking, Reliable, Broadcast]
        private void CreateBlockState_Client(BlockId blockId)
        {
            CreateBlockState(blockId, false);
        }

        /// <summary>
        /// Adds a callback for one block. Each registration adds another entry, so registering
        /// twice means two calls per change.
        /// </summary>
        public void RegisterForWatching(BlockId blockId, UpdateMethod updateMethod)
        {
            List<UpdateMethod> watchers;
            if (m_watchers.TryGetValue(blockId, out watchers))
            {
                watchers.Add(updateMethod);
            }
            else
            {
                List<UpdateMethod> newWatchers = new List<UpdateMethod>() { updateMethod };
                m_watchers.Add(blockId, newWatchers);
            }
        }

        /// <summary>
        /// Removes one matching entry; an unknown id or a callback not in the list is ignored.
        /// </summary>
        public void UnregisterFromWatching(BlockId blockId, UpdateMethod updateMethod)
        {
            List<UpdateMethod> watchers;
            if (m_watchers.TryGetValue(blockId, out watchers))
            {
                watchers.Remove(updateMethod);
            }
        }

        /// <summary>
        /// Tells whether a block with this definition, rotation and grid position would collide
        /// with blocks already in the grid. True means the placement overlaps. Any occupied cell
        /// counts as overlap unless both sides carry compound dummies that stay apart.
        /// </summary>
        public bool IsCompoundOverlap(MyBlockDefinition blockDefiniton, MyBlockOrientation blockRotation, Vector3I gridPosition)
        {
            // Pooled lists are used here, so every return path below gives each list back to the
            // pool.
            var otherBlocks = PoolManager.Get<List<MyBlock>>();
            Vector3I pointMin = new Vector3I(int.MaxValue, int.MaxValue, int.MaxValue);
            Vector3I pointMax = new Vector3I(int.MinValue, int.MinValue, int.MinValue);
            // Converts each cell of the block's footprint to grid coordinates, gathers the blocks
            // in those cells and tracks the min and max cell.
            foreach (Vector3I blockPosition in blockDefiniton.Positions)
            {
                var globalBlockPosition = MyBlock.BlockLocalToGridCoords(gridPosition, blockPosition, blockRotation);
                GridDataComponent.GetBlocks(globalBlockPosition, otherBlocks);
                pointMin = Vector3I.Min(pointMin, globalBlockPosition);
                pointMax = Vector3I.Max(pointMax, globalBlockPosition);
            }
            // Makes the max corner exclusive for the bounds query. Example: a one-cell block at
            // (2,3,4) gives min (2,3,4) and max (3,4,5), one cell wide.
            pointMax += Vector3I.One;
            // Empty cells mean no overlap at all.
            if (otherBlocks.Count == 0)
            {
                PoolManager.Return(ref otherBlocks);
                return false;
            }

            var buildableDefinition = blockDefiniton as MyBuildableBlockDefinition;
            // A block that cannot share cells overlaps as soon as any cell is taken.
            if (buildableDefinition == null || !buildableDefinition.CanCompound)
            {
                // no precise collision testing needed
                PoolManager.Return(ref otherBlocks);
                return true;
            }

            // get the new block dummies
            var newDummies = PoolManager.Get<List<MyModelDummy>>();
            // Dummies of the block being placed, taken from its definition's model.
            GetCompoundCollisionDummies(blockDefiniton.Model, newDummies);

            // use a new matrix, because the one sent is at a different scale compared to the gridData matrixes
            var newBlockBounds = GridDataComponent.GetGridLocalBounds(pointMin, pointMax);
            Matrix newTransform;
            blockRotation.GetMatrix(out newTransform);
            // Rotation from the placement plus a translation at the centre of the footprint's
            // grid-local bounds, so the new block's dummies sit in the same space as existing
            // blocks' local matrices.
            newTransform.Translation = newBlockBounds.Center;

            var existingDummies = PoolManager.Get<List<MyModelDummy>>();
            foreach (var block in otherBlocks)
            {
                // Generated blocks never block compound placement.
                if (block is MyGeneratedBlock)
                {
                    continue;
                }
                existingDummies.Clear();
                // get the other block dummies
                GetCompoundCollisionDummies(block.Definition.Model, existingDummies);

                // An occupant with no compound dummies cannot share cells, so it counts as
                // overlapping.
                if (existingDummies.Count == 0)
                {
                    PoolManager.Return(ref existingDummies);
                    PoolManager.Return(ref newDummies);
                    PoolManager.Return(ref otherBlocks);
                    return true;
                }

                var blockTransform = GridDataComponent.GetBlockLocalMatrix(block);
                // Existing block's dummies are the reference space; the new block's dummies are
                // tested against them.
                if (CompoundDummiesIntersect(ref blockTransform, ref newTransform, existingDummies, newDummies))
                {
                    PoolManager.Return(ref existingDummies);
                    PoolManager.Return(ref newDummies);
                    PoolManager.Return(ref otherBlocks);
                    return true;
                }
            }
            PoolManager.Return(ref existingDummies);
            PoolManager.Return(ref newDummies);
            PoolManager.Return(ref otherBlocks);

            return false;
        }

        /// <summary>
        /// Server-only. Sets the maximum, then clamps build to it and actual to build. Example:
        /// build 100, actual 90, new max 80 gives build 80 and actual 80.
        /// </summary>
        public void SetMaxIntegrity(BlockId blockId, uint maxIntegrity)
        {
            if (!Sync.IsServer)
            {
                MyLog.Default.Error("Attempting to set max integrity on client. Check callstack to determine why.");
                return;
            }

            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set max integrity on unknown block!");
                return;
            }

            MyBlockStructuralState structuralState = m_blockStructuralStates[blockId];
            structuralState.MaxIntegrity = maxIntegrity;

            if (structuralState.MaxIntegrity < structuralState.BuildIntegrity)
            {
                structuralState.BuildIntegrity = structuralState.MaxIntegrity;
            }
            if (structuralState.BuildIntegrity < structuralState.ActualIntegrity)
            {
                structuralState.ActualIntegrity = structuralState.BuildIntegrity;
            }

            // Clients receive only build and actual integrity in this event; the new maximum
            // itself is not part of it.
            MyMultiplayer.RaiseBlockingEvent(this, GridDataComponent, x => x.SetBlockStructuralState_Client, blockId, structuralState.BuildIntegrity, structuralState.ActualIntegrity);
            UpdateBuildProgressModel(blockId);

            List<UpdateMethod> methods;
            if (m_watchers.TryGetValue(blockId, out methods))
            {
                // Watchers run after the broadcast and the model update. A watcher must not
                // register or unregister for this block while the list is being enumerated, as
                // List enumeration throws on changes.
                foreach (var updateMethod in methods)
                {
                    updateMethod(this, blockId, m_blockStructuralStates[blockId]);
                }
            }
        }

        /// <summary>
        /// Server-only. Sets build integrity, clamps it to the maximum and pulls actual integrity
        /// down to it. Example: max 100, actual 70, new build 120 gives build 100 and actual 70;
        /// new build 50 gives build 50 and actual 50.
        /// </summary>
        public void SetBuildIntegrity(BlockId blockId, uint buildIntegrity)
        {
            if (!Sync.IsServer)
            {
                MyLog.Default.Error("Attempting to set build integrity on client. Check callstack to determine why.");
                return;
            }

            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set build integrity on unknown block!");
                return;
            }

            MyBlockStructuralState structuralState = m_blockStructuralStates[blockId];
            structuralState.BuildIntegrity = buildIntegrity;

            if (structuralState.MaxIntegrity < structuralState.BuildIntegrity)
            {
                structuralState.BuildIntegrity = structuralState.MaxIntegrity;
            }
            if (structuralState.BuildIntegrity < structuralState.ActualIntegrity)
            {
                structuralState.ActualIntegrity = structuralState.BuildIntegrity;
            }

            MyMultiplayer.RaiseBlockingEvent(this, GridDataComponent, x => x.SetBlockStructuralState_Client, blockId, structuralState.BuildIntegrity, structuralState.ActualIntegrity);
            UpdateBuildProgressModel(blockId);

            List<UpdateMethod> methods;
            if (m_watchers.TryGetValue(blockId, out methods))
            {
                foreach (var updateMethod in methods)
                {
                    updateMethod(this, blockId, structuralState);
                }
            }
        }

        /// <summary>
        /// Client side of the build/actual broadcast: stores both values as sent, without clamping,
        /// and refreshes the model with particles.
        /// </summary>
        [Event, Blocking, Reliable, Broadcast]
        private void SetBlockStructuralState_Client(BlockId blockId, uint buildIntegrity, uint actualIntegrity)
        {
            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set build/actual integrity on unknown block on client side!");
                return;
            }

            MyBlockStructuralState structuralState = m_blockStructuralStates[blockId];
            structuralState.BuildIntegrity = buildIntegrity;
            structuralState.ActualIntegrity = actualIntegrity;
            UpdateBuildProgressModel(blockId);
        }

        /// <summary>
        /// Server-only. Sets actual integrity capped at build integrity. Unlike the other setters
        /// it does not refresh the model, and its client event carries only the actual value.
        /// </summary>
        public void SetActualIntegrity(BlockId blockId, uint actualIntegrity)
        {
            if (!Sync.IsServer)
            {
                MyLog.Default.Error("Attempting to set  actual integrity on client. Check callstack to determine why.");
                return;
            }

            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set actual integrity on unknown block!");
                return;
            }

            MyBlockStructuralState structuralState = m_blockStructuralStates[blockId];
            structuralState.ActualIntegrity = actualIntegrity;
            if (structuralState.BuildIntegrity < structuralState.ActualIntegrity)
            {
                structuralState.ActualIntegrity = structuralState.BuildIntegrity;
            }

            MyMultiplayer.RaiseBlockingEvent(this, GridDataComponent, x => x.SetActualIntegrity_Client, blockId, structuralState.ActualIntegrity);

            List<UpdateMethod> methods;
            if (m_watchers.TryGetValue(blockId, out methods))
            {
                foreach (var updateMethod in methods)
                {
                    updateMethod(this, blockId, structuralState);
                }
            }
        }

        /// <summary>
        /// Client side of SetActualIntegrity; like the server path it leaves the model unchanged.
        /// </summary>
        [Event, Blocking, Reliable, Broadcast]
        private void SetActualIntegrity_Client(BlockId blockId, uint actualIntegrity)
        {
            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set actual integrity on unknown block on client!");
                return;
            }
            m_blockStructuralStates[blockId].ActualIntegrity = actualIntegrity;
        }

        /// <summary>
        /// Server-only. Sets both values at once and clamps build to max first, then actual to the
        /// clamped build. Example: max 100, build 120, actual 110 gives build 100, actual 100.
        /// </summary>
        public void SetBuildProgressIntegrity(BlockId blockId, uint buildIntegrity, uint actualIntegrity)
        {
            if (!Sync.IsServer)
            {
                MyLog.Default.Error("Attempting to set build progress on client. Check callstack to determine why.");
                return;
            }

            if (!m_blockStructuralStates.ContainsKey(blockId))
            {
                MyLog.Default.Error("Attempting to set build progress integrity on unknown block!");
                return;
            }

            MyBlockStructuralState structuralState = m_blockStructuralStates[blockId];
            structuralState.BuildIntegrity = buildIntegrity;
            structuralState.ActualIntegrity = actualIntegrity;

            if (structuralState.MaxIntegrity < structuralState.BuildIntegrity)
            {
                structuralState.BuildIntegrity = structuralState.MaxIntegrity;
            }
            if (structuralState.BuildIntegrity < structuralState.ActualIntegrity)
            {
                structuralState.ActualIntegrity = structuralState.BuildIntegrity;
            }

            MyMultiplayer.RaiseBlockingEvent(this, GridDataComponent, x => x.SetBlockStructuralState_Client, blockId, structuralState.BuildIntegrity, structuralState.ActualIntegrity);
            UpdateBuildProgressModel(blockId);

            List<UpdateMethod> methods;
            if (m_watchers.TryGetValue(blockId, out methods))
            {
                foreach (var updateMethod in methods)
                {
                    updateMethod(this, blockId, structuralState);
                }
            }
        }

        /// <summary>
        /// Zeroes both integrities, tells watchers, then removes the block from the grid. No server
        /// check or network event is made here.
        /// </summary>
        public void DeconstructBlock(BlockId blockId)
        {
            MyBlockStructuralState structuralState;
            if (m_blockStructuralStates.TryGetValue(blockId, out structuralState))
            {
                structuralState.BuildIntegrity = 0;
                structuralState.ActualIntegrity = 0;

                List<UpdateMethod> methods;
                if (m_watchers.TryGetValue(blockId, out methods))
                {
                    foreach (var updateMethod in methods)
                    {
                        updateMethod(this, blockId, structuralState);
                    }
                }
            }
            else
            {
                // An unknown state is only logged; the block is still removed below if it exists.
                MyLog.Default.Error("Attempting to deconstruct an unknown block!");
            }

            var block = GridDataComponent.GetBlock(blockId);
            if (block != null)
            {
                GridDataComponent.RemoveBlock(block, true);
            }
        }

        /// <summary>
        /// True when the block's buildable definition lists any build-progress models;
        /// non-buildable blocks return false.
        /// </summary>
        public bool HasBuildProgressModel(BlockId blockId)
        {
            var blockDefinition = GridDataComponent.GetBlock(blockId).Definition as MyBuildableBlockDefinition;
            if (blockDefinition == null)
            {
                return false;
            }

            return blockDefinition.BuildProgressModels.Count > 0;
        }

        /// <summary>
        /// Picks the model matching the block's build ratio and swaps it in when it differs from
        /// the current one, optionally showing a construction effect.
        /// </summary>
        private void UpdateBuildProgressModel(BlockId blockId, bool displayParticles = true)
        {
            var block = GridDataComponent.GetBlock(blockId);
            var blockDefinition = block.Definition as MyBuildableBlockDefinition;
            if (blockDefinition == null)
            {
                return;
            }

            var structuralState = GetBlockState(blockId);

            string model = string.Empty;
            // Ratio of build to maximum integrity, for example 50 of 200 gives 0.25.
            float buildProgressPerc = (float)structuralState.BuildIntegrity / (float)structuralState.MaxIntegrity;

            // Equivalent to "not damaged, or still functional": a damaged block that is no longer
            // functional keeps whatever model it has.
            if (!structuralState.HasDamage || structuralState.HasDamage && structuralState.IsFunctional)
            {
                // Every entry whose upper bound is at least the ratio overwrites the choice, so
                // the last matching entry in list order wins. Example: bounds 0.3 then 0.6 with
                // ratio 0.5 pick the 0.6 model; with ratio 0.7 none match.
                foreach (var buildProgressModel in blockDefinition.BuildProgressModels)
                {
                    if (buildProgressPerc <= buildProgressModel.UpperBound)
                    {
                        model = buildProgressModel.Model;
                    }
                }

                // No match falls back to the definition's normal model.
                if (string.IsNullOrWhiteSpace(model))
                {
                    model = block.Definition.Model;
                }

                bool modelUpdated = block.Model.AssetName != model;
                if (modelUpdated)
                {
                    var newModel = MyModels.GetModelOnlyData(model);
                    GridDataComponent.ChangeModel(block, newModel);
                }

                if (displayParticles)
                {
                    // The effect plays when the model actually changed or when build integrity is
                    // zero.
                    if (modelUpdated || structuralState.BuildIntegrity == 0)
                    {
                        MyParticleEffect effect;
                        if (m_definition.ConstructionParticleEffect != MyStringHash.NullOrEmpty && MyParticlesManager.TryCreateParticleEffect(m_definition.ConstructionParticleEffect, out effect))
                        {
                            effect.UserScale = 0.5f;
                            OrientedBoundingBoxD worldBounds = GridDataComponent.GetBlockWorldBounds(block);
                            // Places the effect at the block's world centre, oriented by the grid
                            // entity's up and right axes.
                            effect.WorldMatrix = MatrixD.CreateWorld(worldBounds.Center, Entity.WorldMatrix.Up, Entity.WorldMatrix.Right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests every pair of compound dummies from two blocks. Each dummy's matrix scale gives
        /// its box size; the other dummy is moved into the first dummy's own frame so a single
        /// oriented-box-versus-axis-aligned-box test decides intersection.
        /// </summary>
        private bool CompoundDummiesIntersect(ref Matrix thisRotation, ref Matrix otherRotation, List<MyModelDummy> thisDummies, List<MyModelDummy> otherDummies)
        {

            foreach (var thisDummy in thisDummies)
            {
                // Axis lengths of the dummy matrix are the box's full sizes, so halving gives half
                // extents. Example: axes of length 2, 1 and 0.5 give half extents (1, 0.5, 0.25).
                Vector3 thisDummySize = new Vector3(thisDummy.Matrix.Right.Length(), thisDummy.Matrix.Up.Length(), thisDummy.Matrix.Forward.Length()) * 0.5f;
                BoundingBox thisBox = new BoundingBox(-thisDummySize, thisDummySize);

                // Normalizing the axes removes the size, leaving the dummy's placement, which is
                // then combined with the block transform and inverted to map into this dummy's
                // frame.
                Matrix thisTransform = Matrix.Normalize(thisDummy.Matrix);
                Matrix thisNewtransform;
                Matrix.Multiply(ref thisTransform, ref thisRotation, out thisNewtransform);
                Matrix.Invert(ref thisNewtransform, out thisTransform);

                foreach (var otherDummy in otherDummies)
                {
                    Vector3 otherDummySize = new Vector3(otherDummy.Matrix.Right.Length(), otherDummy.Matrix.Up.Length(), otherDummy.Matrix.Forward.Length()) * 0.5f;
                    BoundingBox otherBox = new BoundingBox(-otherDummySize, otherDummySize);
                    Matrix otherTransform = Matrix.Normalize(otherDummy.Matrix);
                    Matrix temp;
                    Matrix.Multiply(ref otherTransform, ref otherRotation, out temp);
                    // Other dummy placement, then its block transform, then the inverse of this
                    // dummy's world placement: the result expresses the other box relative to
                    // thisBox.
                    Matrix.Multiply(ref temp, ref thisTransform, out otherTransform);

                    var otherOrientedBox = OrientedBoundingBox.Create(otherBox, otherTransform);
                    if (otherOrientedBox.Intersects(ref thisBox))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to the list without clearing it; callers clear it between blocks. A model that
        /// fails to load adds nothing.
        /// </summary>
        private static void GetCompoundCollisionDummies(string modelString, List<MyModelDummy> outDummies)
        {
            MyModel model = MyModels.GetModelOnlyDummies(modelString);
            if (model != null)
            {
                foreach (var dummy in model.Dummies)
                {
                    // Lowercasing the name makes the prefix match case-insensitive.
                    if (dummy.Key.ToLower().StartsWith(CompoundDummyPrefix))
                    {
                        outDummies.Add(dummy.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same filter for an already loaded model, matching on each dummy's Name.
        /// </summary>
        private static void GetCompoundCollisionDummies(IMyModel model, List<MyModelDummy> outDummies)
        {
            foreach (var dummy in model.Dummies)
            {
                if (dummy.Name.ToLower().StartsWith(CompoundDummyPrefix))
                {
                    outDummies.Add(dummy);
                }
            }
        }

        /// <summary>
        /// Compound overlap test for two blocks that may sit in different grids. Returns false (no
        /// overlap) when either model fails to load or either grid lacks a building component.
        /// </summary>
        public static bool IsCompoundOverlap(MyBlock block1, MyGridDataComponent block1GridData,
                                             MyBlock block2, MyGridDataComponent block2GridData)
        {
            var mymodel1 = MyModels.GetModelOnlyDummies(block1.Definition.Model);
            if (mymodel1 == null)
            {
                return false;
            }

            if (block1GridData.Entity.Get<MyGridBuildingComponent>() == null)
            {
                // this grid doesn't have a building component so there are no compound blocks
                return false;
            }

            var mymodel2 = MyModels.GetModelOnlyDummies(block2.Definition.Model);
            if (mymodel2 == null)
            {
                return false;
            }
            if (block2GridData.Entity.Get<MyGridBuildingComponent>() == null)
            {
                return false;
            }

            var localtrans1 = block1GridData.GetBlockLocalMatrix(block1);
            var localtrans2 = block2GridData.GetBlockLocalMatrix(block2);

            // move this other matrix into a superlocal space of the block1 entity (because different entities don't share the same local space)
            var block2ToBlock1 = block2GridData.Entity.WorldMatrix * block1GridData.Entity.PositionComp.WorldMatrixInvScaled;
            // Grid 2 world matrix times the inverse of grid 1's world matrix maps block 2 into
            // grid 1's local space, where block 1's matrix already lives.
            localtrans2 = (Matrix)(localtrans2 * block2ToBlock1);

            return IsCompoundOverlap(mymodel1, localtrans1, mymodel2, localtrans2);
        }

        /// <summary>
        /// True when the two models' compound boxes overlap. A model with no compound dummies
        /// counts as overlapping anything, so only blocks that both declare dummies can share
        /// space.
        /// </summary>
        public static bool IsCompoundOverlap(IMyModel model1, Matrix localTrans1, IMyModel model2, Matrix localTrans2, MatrixD? debugWorldMatrix = null)
        {
            var dummies1 = new List<MyModelDummy>();
            GetCompoundCollisionDummies(model1, dummies1);
            if (dummies1.Count == 0)
            {
                // terminal block don't have to "collide" if they don't assert hitbox dummies
                return true;
            }

            var dummies2 = new List<MyModelDummy>();
            GetCompoundCollisionDummies(model2, dummies2);
            if (dummies2.Count == 0)
            {
                // terminal block don't have to "collide" if they don't assert hitbox dummies
                return true;
            }

            foreach (var minidummy1 in dummies1) // compound_abc
            {
                var minidummy1Mat = minidummy1.Matrix;
                // The dummy matrix defines the oriented box, which is then placed by the block's
                // local transform.
                var obb1 = new OrientedBoundingBox(ref minidummy1Mat);
                obb1.Transform(ref localTrans1);
                var bbox1 = obb1.GetAABB();
                foreach (var minidummy2 in dummies2) // compound_xyz
                {
                    var minidummy2Mat = minidummy2.Matrix;
                    var obb2 = new OrientedBoundingBox(ref minidummy2Mat);
                    obb2.Transform(ref localTrans2);
                    var bbox2 = obb2.GetAABB();

                    // When a debug matrix is given, both boxes are drawn in world space, red for
                    // the first model and green for the second.
                    if (debugWorldMatrix.HasValue)
                    {
                        var obb1box = new OrientedBoundingBoxD(obb1.Center, obb1.HalfExtent, obb1.Orientation);
                        var dobb1 = debugWorldMatrix.Value;
                        obb1box.Transform(ref dobb1);
                        MyRenderProxy.DebugDrawOBB(obb1box, Color.Red, 0.1f, false, true, false);

                        var obb2box = new OrientedBoundingBoxD(obb2.Center, obb2.HalfExtent, obb2.Orientation);
                        dobb1 = debugWorldMatrix.Value;
                        obb2box.Transform(ref dobb1);
                        MyRenderProxy.DebugDrawOBB(obb2box, Color.Green, 0.1f, false, true, false);
                    }

                    // The cheap axis-aligned test filters out far pairs before the exact
                    // oriented-box test.
                    if (bbox1.Contains(bbox2) != ContainmentType.Disjoint)
                    {
                        var cType = obb1.Contains(ref obb2);
                        // Containment or partial intersection both count as overlap; only disjoint
                        // boxes pass.
                        if (cType == ContainmentType.Contains || cType == ContainmentType.Intersects)
                        {
                            return true;
                        }
                    }
                }
            }

            return false; // return false. everything is fine.
        }

        /// <summary>
        /// Mount point connection test for two blocks, possibly in different grids. A non-buildable
        /// block on either side counts as connected, with the output box left invalid.
        /// </summary>
        public static bool IsMountpointsConnect(MyBlock block1, MyGridDataComponent block1GridData, MyBlock block2, MyGridDataComponent block2GridData, out BoundingBox outConnectionBBox,
                                                float? volumeCriteria = null, MatrixD? debugWorldMatrix = null)
        {
            outConnectionBBox = BoundingBox.CreateInvalid();

            var buildableDef1 = block1.Definition as MyBuildableBlockDefinition;
            if (buildableDef1 == null)
            {
                return true;
            }

            var buildableDef2 = block2.Definition as MyBuildableBlockDefinition;
            if (buildableDef2 == null)
            {
                return true;
            }

            var localBlock1Trans = block1GridData.GetBlockLocalMatrix(block1);
            var localBlock2Trans = block2GridData.GetBlockLocalMatrix(block2);

            // move this other matrix into a superlocal space of the block1 entity (because different entities don't share the same local space)
            var block2ToBlock1 = block2GridData.Entity.WorldMatrix * block1GridData.Entity.PositionComp.WorldMatrixInvScaled;

            return IsMountpointsConnect(buildableDef1, localBlock1Trans,
                                        buildableDef2, localBlock2Trans, block2ToBlock1, out outConnectionBBox,
                                        volumeCriteria,
                                        debugWorldMatrix);
        }

        /// <summary>
        /// Fills in the default overlap criterion when none is given, then tests against all of
        /// block 2's mount points.
        /// </summary>
        public static bool IsMountpointsConnect(MyBuildableBlockDefinition buildableDef1, Matrix localBlock1Trans,
                                                MyBuildableBlockDefinition buildableDef2, Matrix localBlock2Trans, MatrixD block2ToBlock1,
                                                out BoundingBox outConnectionBBox,
                                                float? volumeCriteria = null, MatrixD? debugWorldMatrix = null)
        {
            if (!volumeCriteria.HasValue)
            {
                // The criterion is the threshold divided by each block's cell count, taking the
                // smaller. Example: a 4-cell block gives 0.6/4 = 0.15 and a 1-cell block 0.6, so
                // 0.15 is used.
                volumeCriteria = 1.0f / buildableDef2.Positions.Count * MountpointTresholdPerc;
                volumeCriteria = Math.Min(volumeCriteria.Value, 1.0f / buildableDef1.Positions.Count * MountpointTresholdPerc);
            }

            return IsMountpointsConnect(buildableDef1, localBlock1Trans, buildableDef2.MountPoints, localBlock2Trans, block2ToBlock1, out outConnectionBBox, volumeCriteria, debugWorldMatrix);
        }

        /// <summary>
        /// Compares each mount point of block 1 with each given mount point in grid 1's local
        /// space. A pair connects when their boxes overlap enough, their normals are not
        /// perpendicular and the oriented boxes touch. The output box is the union of every
        /// connecting pair's overlap.
        /// </summary>
        public static bool IsMountpointsConnect(MyBuildableBlockDefinition buildableDef1, Matrix localBlock1Trans,
                                                IEnumerable<BlockMountPoint> mountpoints, Matrix localBlock2Trans, MatrixD block2ToBlock1,
                                                out BoundingBox outConnectionBBox,
                                                float? volumeCriteria = null, MatrixD? debugWorldMatrix = null)
        {
            bool retVal = true;
            outConnectionBBox = BoundingBox.CreateInvalid();
            bool retConnect = false;
            foreach (var mount1 in buildableDef1.MountPoints)
            {
                var block1MountBox = mount1.BoundingBox;
                block1MountBox.Transform(ref localBlock1Trans);
                // The axis-aligned bounds of the transformed mount box are used for the volume and
                // intersection sums.
                var block1MountBBox = block1MountBox.GetAABB();
                float block1MountPointVol = block1MountBBox.Volume();
                var normal1 = Vector3.TransformNormal(mount1.Normal, localBlock1Trans);
                foreach (var mount2 in mountpoints)
                {
                    var block2MountBox = mount2.BoundingBox;
                    block2MountBox.Transform(ref localBlock2Trans);
                    {
                        // move this other matrix into a superlocal space of the block1 entity (because different entities don't share the same local space)
                        var block2ToBlock1Matrix = (Matrix)block2ToBlock1;
                        // Applied after block 2's own local transform, which puts the box in grid
                        // 1's space.
                        block2MountBox.Transform(ref block2ToBlock1Matrix);
                    }
                    var block2MountBBox = block2MountBox.GetAABB();

                    float block2MountPointVol = block2MountBBox.Volume();
                    float minMountPointVol = Math.Min(block1MountPointVol, block2MountPointVol);
                    var intersection = block1MountBBox.Intersect(block2MountBBox);
                    // Min above max on any axis means the boxes do not overlap.
                    if (intersection.Min.X > intersection.Max.X || intersection.Min.Y > intersection.Max.Y || intersection.Min.Z > intersection.Max.Z)
                    {
                        continue;
                    }

                    // Overlap is measured against the smaller of the two boxes. Example: smaller
                    // volume 2 and overlap 0.5 gives 0.25, enough for a 0.15 criterion but not for
                    // the 0.5 used when none is given.
                    float intersectedVol = intersection.Volume() / minMountPointVol;
                    float endingCriteria = 0.5f;
                    if (volumeCriteria.HasValue)
                    {
                        endingCriteria = volumeCriteria.Value;
                    }

                    if (intersectedVol < endingCriteria)
                    {
                        continue;
                    }
                    
                    var normal2 = Vector3.TransformNormal(mount2.Normal, localBlock2Trans);
                    normal2 = Vector3.TransformNormal(normal2, block2ToBlock1);

                    // The absolute value lets both facing and same-direction normals pass; only
                    // near-perpendicular pairs are skipped.
                    var normalDot = Math.Abs(Vector3.Dot(normal1, normal2));
                    if (normalDot < 0.0001)
                    {
                        continue;
                    }

                    // Final test on the oriented boxes themselves, since axis-aligned bounds can
                    // overlap when rotated boxes do not.
                    var cType = block1MountBox.Contains(ref block2MountBox);
                    if (cType == ContainmentType.Contains || cType == ContainmentType.Intersects)
                    {
                        // Debug drawing: red for block 1's box, green for block 2's, yellow for
                        // their overlap, all in world space.
                        if (debugWorldMatrix.HasValue)
                        {
                            var block1DebugBox = new OrientedBoundingBoxD(block1MountBox.Center, block1MountBox.HalfExtent, block1MountBox.Orientation);
                            var debugMatrix = debugWorldMatrix.Value;
                            block1DebugBox.Transform(ref debugMatrix);
                            MyRenderProxy.DebugDrawOBB(block1DebugBox, Color.Red, 0.1f, true, true, false);

                            var block2DebugBox = new OrientedBoundingBoxD(block2MountBox.Center, block2MountBox.HalfExtent, block2MountBox.Orientation);
                            debugMatrix = debugWorldMatrix.Value;
                            block2DebugBox.Transform(ref debugMatrix);
                            MyRenderProxy.DebugDrawOBB(block2DebugBox, Color.Green, 0.1f, true, true, false);

                            var intersectionDebugBox = new OrientedBoundingBoxD(intersection.Center, intersection.HalfExtents, Quaternion.Identity);
                            debugMatrix = debugWorldMatrix.Value;
                            intersectionDebugBox.Transform(ref debugMatrix);
                            MyRenderProxy.DebugDrawOBB(intersectionDebugBox, Color.Yellow, 0.1f, true, true, false);
                        }

                        // Grows the output box so it covers every connecting overlap, not only the
                        // first one.
                        if (outConnectionBBox.IsValid())
                        {
                            outConnectionBBox = outConnectionBBox.Include(intersection);
                        }
                        else
                        {
                            outConnectionBBox = intersection;
                        }
                        // retConnect turns true once any pair passes and then stays true; the loop
                        // keeps going so the output box collects all pairs.
                        retConnect |= retVal; // don't set this to false is a mountpoint candidate is found.
                    }
                }
            }
            return retConnect;
        }

        /// <summary>
        /// Single mount point variant using MyTransform rotations and positions; it returns at the
        /// first of block 1's mount points that connects and produces no connection box.
        /// </summary>
        public static bool IsMountpointConnect(MyBuildableBlockDefinition buildableDef1, MyTransform localBlock1Trans,
                                               BlockMountPoint mountpoint, MyTransform localBlock2Trans, MatrixD block2ToBlock1,
                                               float? volumeCriteria = null, MatrixD? debugWorldMatrix = null)
        {
            foreach (var mount1 in buildableDef1.MountPoints)
            {
                ProfilerShort.Begin("MountPoints - Transform Boxes 1");
                var block1MountBox = mount1.BoundingBox;
                block1MountBox = block1MountBox.Transform(localBlock1Trans.Rotation, localBlock1Trans.Position);
                ProfilerShort.End();
                var block1MountBBox = block1MountBox.GetAABB();
                float block1MountPointVol = block1MountBBox.Volume();
                ProfilerShort.Begin("MountPoints - Transform Boxes 2");
                var normal1 = Vector3.Transform(mount1.Normal, localBlock1Trans.Rotation);
                var block2MountBox = mountpoint.BoundingBox;
                // Block 2's box is rebuilt for each of block 1's mount points, using the
                // rotation-and-position form of the transform.
                block2MountBox = block2MountBox.Transform(localBlock2Trans.Rotation, localBlock2Trans.Position);
                {
                    // move this other matrix into a superlocal space of the block1 entity (because different entities don't share the same local space)
                    var block2ToBlock1Matrix = (Matrix)block2ToBlock1;
                    block2MountBox.Transform(ref block2ToBlock1Matrix);
                }
                ProfilerShort.End();

                ProfilerShort.Begin("MountPoints - Calculate Intersection Box");
                var block2MountBBox = block2MountBox.GetAABB();
                float block2MountPointVol = block2MountBBox.Volume();
                float minMountPointVol = Math.Min(block1MountPointVol, block2MountPointVol);
                var intersection = block1MountBBox.Intersect(block2MountBBox);
                ProfilerShort.End();
                if (intersection.Min.X > intersection.Max.X || intersection.Min.Y > intersection.Max.Y || intersection.Min.Z > intersection.Max.Z)
                {
                    continue;
                }
                ProfilerShort.Begin("MountPoints - Calculate Normal Align");
                // Unlike the plural variant, the normal check here comes before the volume ratio
                // check; both must pass either way.
                var normal2 = Vector3.Transform(mountpoint.Normal, localBlock2Trans.Rotation);
                normal2 = Vector3.TransformNormal(normal2, block2ToBlock1);
                var normalDot = Math.Abs(Vector3.Dot(normal1, normal2));
                ProfilerShort.End();
                if (normalDot < 0.0001)
                {
                    continue;
                }
                // Mountpoints will be considered as connected as they overlap by 50%. If the mountpoints are different like connection comparing 2x2x2 box mp and 4x4x4 box mp,
                // connection will happen as soon as smaller mp intersecting 50% of the big one. If connection will be tested from bigger one side, same result will happen. 
                float intersectedVol = intersection.Volume() / minMountPointVol;
                float endingCriteria = 0.5f;
                if (volumeCriteria.HasValue)
                {
                    endingCriteria = volumeCriteria.Value;
                }

                if (intersectedVol < endingCriteria)
                {
                    continue;
                }
                ProfilerShort.Begin("MountPoints - Check OBB Collision");
                var cType = block1MountBox.Contains(ref block2MountBox);
                ProfilerShort.End();
                if (cType == ContainmentType.Contains || cType == ContainmentType.Intersects)
                {
                    return true;
                }
            }
            return false;
        }

        public void DebugDraw()
        {
            // Draws debug data for nearby buildable blocks of this grid.
            var cameraPos = MyCameraComponent.ActiveCamera.GetPosition();

            foreach (MyBlock block in GridDataComponent.Blocks)
            {
                var blockDefinition = block.Definition as MyBuildableBlockDefinition;
                if (blockDefinition == null)
                {
                    continue;
                }

                MatrixD blockWorldMatrix = GridDataComponent.GetBlockWorldMatrix(block, true);
                // 100 is the squared distance, so only blocks within 10 m of the camera are drawn.
                if (Vector3D.DistanceSquared(blockWorldMatrix.Translation, cameraPos) > 100 /* 10m */)
                {
                    continue;
                }

                // Draw Mountpoints
                if (DebugDrawMountpoints)
                {
                    // Each mount box is drawn in yellow with a one-metre arrow along its
                    // normalized normal and its name.
                    foreach (var mountpoint in blockDefinition.MountPoints)
                    {
                        OrientedBoundingBoxD obb = mountpoint.BoundingBox;
                        obb.Transform(ref blockWorldMatrix);
                        MyRenderProxy.DebugDrawOBB(obb, Color.Yellow, 0.05f, false, true, false);

                        Vector3D worldNormal = Vector3D.TransformNormal(mountpoint.Normal, blockWorldMatrix);
                        worldNormal.Normalize();

                        MyRenderProxy.DebugDrawArrow3D(obb.Center, obb.Center + worldNormal, Color.Yellow, null, false, 0.1);
                        MyRenderProxy.DebugDrawText3D(obb.Center, mountpoint.Name.ToString(), Color.White, 0.5f, false);
                    }
                }


                // Draw Block Integrity
                if (DebugDrawBlockHp && !(block is MyGeneratedBlock))
                {
                    var buildingState = GetBlockState(block.Id);

                    if (buildingState != null)
                    {
                        StringBuilder text = new StringBuilder();
                        text.AppendLine($"Max Integrity: {buildingState.MaxIntegrity}");
                        text.AppendLine($"Actual Integrity: {buildingState.ActualIntegrity}");
                        text.AppendLine($"Build Integrity: {buildingState.BuildIntegrity}");
                        // Critical integrity is the maximum times the critical ratio, for example
                        // 200 * 0.25 = 50.
                        text.AppendLine($"Critical Integrity: {(float)buildingState.MaxIntegrity * buildingState.CriticalIntegrityRatio}");
                        text.AppendLine($"Crit Integrity Ratio: {buildingState.CriticalIntegrityRatio}");
                        MyRenderProxy.DebugDrawText3D(blockWorldMatrix.Translation, text.ToString(), Color.White, 0.5f, false);
                    }
                }
            }
        }
    }
}
