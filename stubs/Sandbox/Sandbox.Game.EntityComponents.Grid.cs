// Stand-in for the engine's Sandbox.Game.EntityComponents.Grid: a grid's rigid body component (made from its builder) (static or dynamic, as set, and saved so), whose body in the scene is the box of the grid's blocks, and its voxel support component (made from its builder: a grid with a corner of its box in a voxel map rests on it and is made static; nothing is in voxels block by block, support is compacted at once and updates are announced).
using System;
using System.ComponentModel;
using Havok;
using VRage.Components.Physics;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Components.Grid;
using VRageMath;

namespace Sandbox.Game.EntityComponents.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridRigidBodyComponent))]
    public class MyGridRigidBodyComponent : MyPhysicsComponentBase
    {
        // In the scene the grid has a body: the box of its blocks where the grid stands, fixed while the grid is static.
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            RigidBody ??= new HkRigidBody { UserObject = this };
            Entity.PositionComp.OnLocalAABBChanged += FitBody;
            Entity.PositionComp.OnPositionChanged += FitBody;
            FitBody(Entity.PositionComp);
        }

        public override void OnRemovedFromScene()
        {
            Entity.PositionComp.OnLocalAABBChanged -= FitBody;
            Entity.PositionComp.OnPositionChanged -= FitBody;
            base.OnRemovedFromScene();
        }

        private void FitBody(MyPositionComponentBase position)
        {
            RigidBody.SetShape(new HkBoxShape(position.LocalAABB.HalfExtents));
            RigidBody.SetWorldMatrix((Matrix)MatrixD.CreateWorld(position.WorldAABB.Center, position.WorldMatrix.Forward, position.WorldMatrix.Up));
            RigidBody.MotionType = IsStatic ? HkMotionType.Fixed : HkMotionType.Dynamic;
        }

        public void ConvertToStatic()
        {
            IsStatic = true;
            if (RigidBody != null)
                RigidBody.MotionType = HkMotionType.Fixed;
        }

        // Saved, it keeps whether it is static.
        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_GridRigidBodyComponent)base.Serialize(copy);
            builder.IsStatic = IsStatic;
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder) => IsStatic = ((MyObjectBuilder_GridRigidBodyComponent)builder).IsStatic;
    }

    [MyComponent(typeof(MyObjectBuilder_GridVoxelSupportComponent))]
    public class MyGridVoxelSupportComponent : MyEntityComponent
    {
        public event Action<MyGridVoxelSupportComponent, CancelEventArgs> OnBeforeConvertToDynamic;
        public event Action OnVoxelSupportCompated;
        public event Action OnVoxelSupportUpdated;

        public bool IsCompated => true;

        public bool IsInVoxel(BlockId blockId) => false;

        private bool m_supported;

        public bool IsSupported() => m_supported;

        // A grid whose box has a corner inside a voxel map rests on it: its body is made static.
        public void UpdateVoxelSupport(OrientedBoundingBoxD worldBox)
        {
            var bounds = new BoundingBoxD(worldBox.Center - worldBox.HalfExtent.Length(), worldBox.Center + worldBox.HalfExtent.Length());
            var voxelMaps = new System.Collections.Generic.List<Sandbox.Game.Entities.MyVoxelBase>();
            Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref bounds, voxelMaps);
            var transform = worldBox.GetTransform();
            m_supported = voxelMaps.Exists(voxelMap => voxelMap.IsAnyAabbCornerInside(ref transform, new BoundingBoxD(-worldBox.HalfExtent, worldBox.HalfExtent)));
            if (m_supported)
                Entity?.Get<MyGridRigidBodyComponent>()?.ConvertToStatic();
            OnVoxelSupportUpdated?.Invoke();
        }
    }
}
