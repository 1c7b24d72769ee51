/*
 * On the server, tracks which non-generated blocks of a grid touch or sit inside voxel terrain,
 * storing Partial or Inside per block id, and IsSupported reports whether any such block exists.
 * Entering the scene runs a full pass over the grid's blocks, then follows block added and removed
 * events until the grid leaves the scene. CheckInVoxel first counts how many corners of the
 * block's oriented box lie inside each nearby voxel map, and only when no map contains any corner
 * falls back to a physics shape penetration test against static bodies. DebugDraw outlines the
 * tracked blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Havok;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Physics;
using VRage.Scene;
using VRageMath;
using VRageRender;
using VRage.Components.Session;

namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridBlueprintVoxelSupportComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    public class MyGridBlueprintVoxelSupportComponent : MyEntityComponent, IComponentDebugDraw
    {
        /// <summary>
        /// Read-only view of the tracked blocks; blocks that tested Outside are never stored.
        /// </summary>
        public DictionaryReader<BlockId, VoxelTestResult> SupportedBlockIds => m_blocksInVoxel;

        [Automatic]
        private readonly MyGridDataComponent m_gridData;
        private readonly Dictionary<BlockId, VoxelTestResult> m_blocksInVoxel = new Dictionary<BlockId, VoxelTestResult>(BlockId.Comparer);

        #region Settings
        public const bool IgnoreGeneratedBlocks = true;
        #endregion
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            if (!Sync.IsServer)
                return;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Clients never fill the map, so IsSupported is false there.
            if (!Sync.IsServer)
                return;

            // Recalc fills the map from the blocks already present before subscribing, so later
            // additions and removals arrive through the events.
            Recalc();
            m_gridData.BlockAdded += OnBlockAdded;
            m_gridData.BlockRemoved += OnBlockRemoved;
        }

        private void Recalc()
        {
            // Passes null grid data, which OnBlockAdded does not read.
            foreach (MyBlock block in m_gridData.Blocks)
                OnBlockAdded(block, null);
        }

        public override void OnRemovedFromScene()
        {
            if (Sync.IsServer)
            {
                m_gridData.BlockAdded -= OnBlockAdded;
                m_gridData.BlockRemoved -= OnBlockRemoved;
            }
            base.OnRemovedFromScene();
        }

        private void OnBlockRemoved(MyBlock myBlock, MyGridDataComponent gridData)
        {
            // Removing an untracked block has no effect.
            m_blocksInVoxel.Remove(myBlock.Id);
        }

        private void OnBlockAdded(MyBlock myBlock, MyGridDataComponent gridData)
        {
            // Generated blocks are never tested or stored.
            if(myBlock is Entities.Block.MyGeneratedBlock)
                return;
            var status = CheckInVoxel(myBlock);
            // A re-added block overwrites its previous result.
            if(status!=VoxelTestResult.Outside)
                m_blocksInVoxel[myBlock.Id] = status;
        }

        /// <summary>
        /// Checks if a block is part of voxel or embedded in it.
        /// Performs a check with a bounding box approximating the shape of the block.
        /// The check is imprecise.
        /// Exact check for shape/voxel interception and boxes perfectly oriented to axis (which most blocks are)
        /// First, voxel corners are checked against the box. to determine outside/inside cases
        /// If neither, then a common havok penetration test is performed
        /// </summary>
        /// <param name="myBlock"></param>
        /// <returns></returns>
        public VoxelTestResult CheckInVoxel(MyBlock myBlock)
        {
            HkShape shape = myBlock.GetCollisionShapeSafe();
            // Block local matrix times the grid world matrix gives the block's world transform,
            // used by both tests below.
            var matrix = m_gridData.GetBlockLocalMatrix(myBlock) * Entity.WorldMatrix;
            var voxels = new List<MyVoxelBase>();

            Vector3I min, max;
            myBlock.GetRange(out min, out max);
            MyGridWorldGeometry geometry = new MyGridWorldGeometry(m_gridData.Size, m_gridData.Min, m_gridData.Max, Entity.PositionComp);
            var boundsOriented = geometry.CalculateBounds(min,max);
            // The axis-aligned box only selects candidate voxel maps; the tests themselves use the
            // oriented box and the collision shape.
            var bounds = boundsOriented.GetAABB();

            MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref bounds,voxels);

            var status = VoxelTestResult.Outside;
            foreach (var voxelBase in voxels)
            {
                // The box is centred on the origin with the oriented half extents and is placed in
                // the world by matrix during the corner count.
                BoundingBoxD box = new BoundingBoxD(-boundsOriented.HalfExtent,boundsOriented.HalfExtent);
                var voxelTest = voxelBase.CountCornersInside(ref matrix, ref box);
                // One to seven corners inside means the box crosses the surface, for example three
                // gives Partial; eight gives Inside; zero moves on to the next map, and the first
                // map with a nonzero count decides.
                if (voxelTest > 0 && voxelTest < 8)
                {
                    status = VoxelTestResult.Partial;
                    break;
                }
                if (voxelTest == 8)
                {
                    status = VoxelTestResult.Inside;
                    break;
                }
            }

            // The fallback catches voxels that intersect the block's collision shape without
            // containing any box corner.
            if (status == VoxelTestResult.Outside)
            {
                Vector3D pos = matrix.Translation;
                Quaternion q = Quaternion.CreateFromRotationMatrix(matrix.GetOrientation());

                // Pooled list, returned to the pool after the loop.
                var hits = PoolManager.Get<List<HkBodyCollision>>();
                MyPhysics.GetPenetrationsShape(shape, ref pos, ref q, hits, MyEntityQueryType.Static);

                foreach (var hit in hits)
                {
                    var hitEnt = hit.GetCollisionEntity();
                    // Any static voxel hit yields Partial; this test never reports Inside.
                    if (hitEnt is MyVoxelBase)
                    {
                        status = VoxelTestResult.Partial;
                        break;
                    }
                }
                PoolManager.Return(ref hits);
            }
            return status;
        }

        public bool IsSupported()
        {
            // True when at least one block is Partial or Inside.
            return m_blocksInVoxel.Count > 0;
        }

        public void DebugDraw()
        {
            foreach (var pair in m_blocksInVoxel)
            {
                var block = m_gridData.GetBlock(pair.Key);
                var obb = m_gridData.GetBlockWorldBounds(block);
                // The box is enlarged by 5% so the outline sits just outside the block; Inside
                // draws in Salmon, Partial in DarkSalmon.
                obb.HalfExtent *= 1.05f;
                MyRenderProxy.DebugDrawOBB(obb,pair.Value == VoxelTestResult.Inside ? Color.Salmon: Color.DarkSalmon,     .05f,true,true);
            }
        }
        public enum VoxelTestResult :int
        {
            Outside = 0,
            Partial = 1,
            Inside = 2
        }
    }
}
