/*
 * Handles interactions for voxel entities. On container add, it caches the entity as a voxel, or
 * logs an error when the entity is not one. It reports the world origin as the interaction
 * position and offers no interactions at any point.
 */
using Sandbox.Game.Entities;
using System.Collections.Generic;
using VRage.Components.Entity.WorldInteraction;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.WorldInteraction;
using VRageMath;

namespace Medieval.Entities.Components.WorldInteraction
{
    [MyComponent(typeof(MyObjectBuilder_VoxelInteractionComponent))]
    public class MyVoxelInteractionComponent : MyEntityInteractionComponent
    {
        private MyVoxelBase Voxel { get; set; }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            Voxel = Entity as MyVoxelBase;

            if (Voxel == null)
            {
                MyLog.Default.Error("Entity is of incorrect type for MyFloatingObjectEntInteractionComponent");
            }
        }

        protected override Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey)
        {
            var voxelPos = Voxel.PositionComp.WorldMatrixNormalizedInv;
            // Transforms the hit point into the voxel's normalized local frame, then adds half the
            // voxel's size in metres.
            var localPos = Vector3D.Transform(triggeringPosition, ref voxelPos) + Voxel.SizeInMetresHalf;
            // The origin is returned whatever the transformed point is.
            return Vector3D.Zero;
        }

        protected override IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D triggeringPosition, uint shapeKey)
        {
            // Always empty, so voxels offer no interactions.
            return new List<MyDefinitionId>();
        }
    }
}
