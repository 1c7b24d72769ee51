/*
 * Marks voxel maps for a contact check around places where static grids appear or grow. Adding a
 * static grid entity, or building a block on a static grid, merges the affected block range into a
 * bounding box for that grid and schedules one UpdateGridContact pass. That pass turns each box
 * into world space and finds the voxel maps inside it. It sets NeedToCheckContact on their
 * storage, then clears the pending boxes and the queued flag.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Medieval.World;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.ModAPI;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using Sandbox.Game.Entities;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Game.Entity;

namespace Medieval.GameSystems
{
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
    [MyDependency(typeof(MyUpdateComponent))]
    public class MyVoxelMapEnvironmentSessionComponent : MySessionComponentBase
    {
        /// <summary>
        /// Pending block-coordinate bounds for each grid between passes; several changes on one
        /// grid grow a single box.
        /// </summary>
        private readonly Dictionary<MyGridDataComponent, BoundingBoxI> m_grids = new Dictionary<MyGridDataComponent, BoundingBoxI>();
        /// <summary>
        /// Reused query buffer, emptied after each grid.
        /// </summary>
        private readonly List<MyEntity> m_tmpEntities = new List<MyEntity>();
        private MyUpdateComponent m_update;
        /// <summary>
        /// True while a pass is scheduled, so many changes before it runs schedule it only once.
        /// </summary>
        private bool m_queued;

        public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
        {
            base.Init(sessionComponent);

            MyGridDataComponent.BlockBuilt += MyCubeGridsOnBlockBuilt;
            MyEntities.OnEntityAdd += MyEntitiesOnEntityAdd;
            m_update = MySession.Static.Components.Get<MyUpdateComponent>();
        }

        protected override void UnloadData()
        {
            MyEntities.OnEntityAdd -= MyEntitiesOnEntityAdd;
            MyGridDataComponent.BlockBuilt -= MyCubeGridsOnBlockBuilt;

            base.UnloadData();
        }

        private void MyEntitiesOnEntityAdd(MyEntity entity)
        {
            MyGridDataComponent grid = entity.Get<MyGridDataComponent>();
            // A newly added static grid adds its whole block range; grids without physics or with
            // dynamic physics are ignored.
            if (grid != null && grid.Entity.Physics != null && grid.Entity.Physics.IsStatic)
            {
                CheckGrid(grid, grid.Min, grid.Max);
            }
        }

        private void MyCubeGridsOnBlockBuilt(MyGridDataComponent gridData, MyBlock block)
        {
            // Only static grids are tracked; blocks built on dynamic grids are ignored.
            if (!gridData.Entity.Physics.IsStatic)
            {
                return;
            }

            block.GetRange(out Vector3I min, out Vector3I max);
            CheckGrid(gridData, min, max);
        }

        private void CheckGrid(MyGridDataComponent grid, Vector3I min, Vector3I max)
        {
            if (!m_grids.TryGetValue(grid, out BoundingBoxI gridBounds))
            {
                // CreateInvalid gives an empty box, so the first Include calls set both corners
                // from the given range.
                gridBounds = BoundingBoxI.CreateInvalid();
            }

            gridBounds.Include(min);
            gridBounds.Include(max);
            m_grids[grid] = gridBounds;

            if (!m_queued)
            {
                m_update.Schedule(UpdateGridContact, 0);
                m_queued = true;
            }
        }

        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Added for Dependency Manager")]
        public void UpdateGridContact(long deltaMillis)
        {
            foreach (KeyValuePair<MyGridDataComponent, BoundingBoxI> pair in m_grids)
            {
                // Closed or closing grids are skipped here but still dropped by the Clear below.
                if (pair.Key.Entity.MarkedForClose || pair.Key.Entity.Closed)
                {
                    continue;
                }

                float size = pair.Key.Size;
                BoundingBoxI grid = pair.Value;
                // Cell i covers i*size - size/2 to (i+1)*size - size/2 in grid-local space. For
                // example, size 2.5 with Min 0 and Max 1 gives -1.25 to 3.75 on that axis.
                var bounds = new BoundingBoxD(grid.Min * size - size / 2, (grid.Max + 1) * size - size / 2);
                // The grid's world matrix turns the local box into a world-space box for the
                // pruning query.
                bounds = bounds.TransformFast(pair.Key.Entity.PositionComp.WorldMatrix);
                MyGamePruningStructure.GetTopmostEntitiesInBox(ref bounds, m_tmpEntities);
                foreach (MyEntity entity in m_tmpEntities)
                {
                    // Only open root voxel maps with Save false and a MyVoxelStorage are marked.
                    if (entity is MyVoxelBase voxel && !voxel.Closed && voxel.RootVoxel == voxel && !voxel.Save && voxel.Storage is Sandbox.Engine.Voxels.MyVoxelStorage storage)
                    {
                        storage.NeedToCheckContact = true;
                    }
                }

                m_tmpEntities.Clear();
            }

            // Resetting the flag after clearing lets the next change schedule a new pass.
            m_grids.Clear();
            m_queued = false;
        }
    }
}
