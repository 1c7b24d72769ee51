// Stand-in for the engine's VRage.Components.Entity.Camera: camera components placed at their entity (the first-person one at its head), and the active camera (kept as set, its change announced; nothing rendered).
using System;
using Sandbox.Game.World;
using VRage.Game.Components;
using VRageMath;

namespace VRage.Components.Entity.Camera
{
    public class MyCameraComponent : MyEntityComponent
    {
        private static MyCameraComponent s_activeCamera;

        public static event Action<MyCameraComponent, MyCameraComponent> OnActiveCameraChanged;

        public static MyCameraComponent ActiveCamera
        {
            get => s_activeCamera;
            set
            {
                if (s_activeCamera == value)
                    return;
                var old = s_activeCamera;
                s_activeCamera = value;
                OnActiveCameraChanged?.Invoke(old, value);
            }
        }

        public MyCameraShake Shake { get; } = new MyCameraShake();

        public virtual MatrixD GetWorldMatrix() => Entity?.WorldMatrix ?? MatrixD.Identity;

        public Vector3D GetPosition() => GetWorldMatrix().Translation;

        public MatrixD GetViewMatrix() => MatrixD.Invert(GetWorldMatrix());
    }

    public class MyFirstPersonCameraComponent : MyCameraComponent
    {
        // Sees from the entity's eyes, turned up or down with its head.
        public override MatrixD GetWorldMatrix() => Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity);
    }

    public class MyThirdPersonCameraComponent : MyCameraComponent
    {
    }
}
