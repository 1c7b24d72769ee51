// Stand-in for the engine's Sandbox.Game.EntityComponents.Grid: a grid's rigid body (made from its builder) (static or dynamic, as set) and its voxel support component (made from its builder; plain: nothing is in voxels, support is compacted at once and updates are announced).
using System;
using System.ComponentModel;
using Havok;
using VRage.Components.Physics;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.ObjectBuilders.Components.Grid;
using VRageMath;

namespace Sandbox.Game.EntityComponents.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridRigidBodyComponent))]
    public class MyGridRigidBodyComponent : MyPhysicsComponentBase
    {
        public void ConvertToStatic()
        {
            IsStatic = true;
            if (RigidBody != null)
                RigidBody.MotionType = HkMotionType.Fixed;
        }
    }

    [MyComponent(typeof(MyObjectBuilder_GridVoxelSupportComponent))]
    public class MyGridVoxelSupportComponent : MyEntityComponent
    {
        public event Action<MyGridVoxelSupportComponent, CancelEventArgs> OnBeforeConvertToDynamic;
        public event Action OnVoxelSupportCompated;
        public event Action OnVoxelSupportUpdated;

        public bool IsCompated => true;

        public bool IsInVoxel(BlockId blockId) => false;

        public bool IsSupported() => false;

        public void UpdateVoxelSupport(OrientedBoundingBoxD worldBox) => OnVoxelSupportUpdated?.Invoke();
    }
}
