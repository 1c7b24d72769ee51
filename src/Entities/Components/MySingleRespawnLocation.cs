/*
 * A respawn location tied to one entity. It takes its spawn matrix from the entity's world matrix
 * and derives the camera matrix from it, optionally offset by a stored camera transform.
 */
using VRage.Game.Entity;
using VRage.Scene;
using VRageMath;

namespace Medieval.Entities.Components
{
    public abstract class MySingleRespawnLocation : MyRespawnLocation
    {
        private MyTransform? m_cameraTransform;

        public EntityId EntityId { get; private set; }

        public virtual void Init(string name, MyEntity entity)
        {
            Name = name;
            UpdateEntityBounds(entity);
        }

        public void UpdateEntityBounds(MyEntity entity)
        {
            EntityId = entity.Id;
            SpawnMatrix = entity.PositionComp.WorldMatrix;
            UpdateCamera();
        }

        public void SetCameraTransform(MyTransform transform)
        {
            m_cameraTransform = transform;
            UpdateCamera();
        }

        private void UpdateCamera()
        {
            // The transform is applied in the spawn matrix's local frame, so the camera follows
            // whenever UpdateEntityBounds moves the spawn point.
            CameraMatrix = m_cameraTransform.HasValue ? (MatrixD)m_cameraTransform.Value.TransformMatrix * SpawnMatrix : SpawnMatrix;
        }
    }
}
