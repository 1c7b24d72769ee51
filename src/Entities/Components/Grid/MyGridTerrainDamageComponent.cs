/*
 * On the server, for grids that are static or have no physics component, adds terrain damage under
 * blocks whose buildable definition sets DamagesVoxels, and asks the terrain to regenerate those
 * ranges when such blocks are removed. Each block's world bounds are used to find voxel maps, and
 * every map carrying a MyTerrainDamageComponent receives AddDamage or RegenerateRange with those
 * bounds. A one-time whole-grid pass runs when the grid enters the scene, or when its physics
 * changes and it is static, while the loaded m_regenerate flag is still set; after that only the
 * per-block events apply.
 */
using System.Collections.Generic;
using Medieval.Definitions.Block;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;

namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridTerrainDamageComponent))]
    [MyDependency(typeof(MyGridDataComponent), Critical = true)]
    [MyDependency(typeof(MyPhysicsComponentBase))]
    public class MyGridTerrainDamageComponent : MyEntityComponent
    {
        [Automatic]
        public readonly MyGridDataComponent GridData;

        [Automatic]
        private readonly MyPhysicsComponentBase m_physics;

        /// <summary>
        /// Stays true until the whole-grid pass has run; Deserialize can set it from the saved
        /// builder.
        /// </summary>
        private bool m_regenerate = true;
        
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            var terrainDmg = ((MyObjectBuilder_GridTerrainDamageComponent)builder);
            m_regenerate = terrainDmg.Regenerate;
        }

        public override bool IsSerialized => true;

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // Clients never subscribe, so all terrain changes here are made on the server.
            if (!Sync.IsServer)
                return;
            GridData.BlockAdded += GridDataOnBlockAdded;
            GridData.BlockRemoved += GridDataOnBlockRemoved;
            // Without physics the grid is treated as static by the handlers.
            if(m_physics!=null)
                m_physics.OnPhysicsChanged += PhysicsOnOnPhysicsChanged;
        }

        public override void OnBeforeRemovedFromContainer()
        {
            if (Sync.IsServer)
            {
                GridData.BlockAdded -= GridDataOnBlockAdded;
                GridData.BlockRemoved -= GridDataOnBlockRemoved;
                if (m_physics != null)
                    m_physics.OnPhysicsChanged -= PhysicsOnOnPhysicsChanged;
            }
            base.OnBeforeRemovedFromContainer();
        }

        private void PhysicsOnOnPhysicsChanged(MyPhysicsComponentBase obj)
        {
            // Changes are ignored while the entity is out of the scene or closing.
            if(!Entity.InScene || Entity.MarkedForClose)
                return;
            // Runs the pass only if it has not run yet and the grid is now static.
            if (m_regenerate && m_physics.IsStatic)
                RegenerateWholeGrid(false);
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if(!Sync.IsServer)
                return;
            // A missing physics component counts as static.
            if (m_regenerate && (m_physics==null || m_physics.IsStatic))
                RegenerateWholeGrid(false);
        }
        
        private void RegenerateWholeGrid(bool delayed = true)
        {
            using (PoolManager.ReturnHandle<List<MyVoxelBase>> handle = PoolManager.Get<List<MyVoxelBase>>(out var voxels))
            {
                foreach (var block in GridData.Blocks)
                {
                    // Only buildable blocks whose definition sets DamagesVoxels leave terrain
                    // damage.
                    if (block.Definition is MyBuildableBlockDefinition buildable && buildable.DamagesVoxels)
                    {
                        var bounds = GridData.GetBlockWorldBounds(block);
                        var aabb = bounds.GetAABB();
                        // Widens the box by half a grid cell on every side, for example 0.125 with
                        // a cell size of 0.25, so maps just beyond the block are also found; the
                        // per-block handlers do not widen it.
                        aabb.Inflate(GridData.Size * 0.5);
                        // The pooled list is reused for each block, so it is cleared to avoid
                        // revisiting maps found for the previous block.
                        voxels.Clear();
                        MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref aabb, voxels);
                        foreach (var voxel in voxels)
                        {
                            if (voxel.Components.TryGet(out MyTerrainDamageComponent terrainDamage))
                                terrainDamage.AddDamage(bounds);
                        }
                    }
                }
            }

            // Cleared after the pass so later physics changes or scene re-entries do not repeat
            // it.
            m_regenerate = false;
        }
        
        private void GridDataOnBlockRemoved(MyBlock block, MyGridDataComponent grid)
        {
            if(!Entity.InScene || Entity.MarkedForClose)
                return;
            // Blocks removed from a dynamic grid leave the terrain alone.
            if (m_physics != null && !m_physics.IsStatic)
                return;

            if (!(block.Definition is MyBuildableBlockDefinition buildable) || !buildable.DamagesVoxels)
                return;
            var bounds = GridData.GetBlockWorldBounds(block);
            using (PoolManager.ReturnHandle<List<MyVoxelBase>> handle = PoolManager.Get<List<MyVoxelBase>>(out var voxels))
            {
                var aabb = bounds.GetAABB();
                // Each map in the block's box that has a terrain damage component regenerates the
                // range covered by the block's oriented bounds.
                MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref aabb, voxels);
                foreach (var voxel in voxels)
                {
                    if (voxel.Components.TryGet(out MyTerrainDamageComponent terrainDamage))
                        terrainDamage.RegenerateRange(bounds);
                }
            }
        }

        private void GridDataOnBlockAdded(MyBlock block, MyGridDataComponent grid)
        {
            if(!Entity.InScene || Entity.MarkedForClose)
                return;
            // Blocks added to a dynamic grid do not damage terrain.
            if (m_physics != null && !m_physics.IsStatic)
                return;

            if (!(block.Definition is MyBuildableBlockDefinition buildable) || !buildable.DamagesVoxels)
                return;
            var bounds = GridData.GetBlockWorldBounds(block);
            using (PoolManager.ReturnHandle<List<MyVoxelBase>> handle = PoolManager.Get<List<MyVoxelBase>>(out var voxels))
            {
                var aabb = bounds.GetAABB();
                // Each map in the block's box that has a terrain damage component records damage
                // over the block's oriented bounds, as the whole-grid pass does but without the
                // widened box.
                MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref aabb, voxels);
                foreach (var voxel in voxels)
                {
                    if (voxel.Components.TryGet(out MyTerrainDamageComponent terrainDamage))
                        terrainDamage.AddDamage(bounds);
                }
            }
        }
    }
}
