// Stand-in for the engine's VRage.Components.Entity.Camera: camera components (made from their builders) placed at their entity (the first-person one at its head, the third-person one behind it), and the active camera (kept as set, its change announced; nothing rendered).
using System;
using Sandbox.Game.World;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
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

    public class MyObjectBuilder_FirstPersonCameraComponent : MyObjectBuilder_EntityComponent
    {
    }

    public class MyObjectBuilder_ThirdPersonCameraComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_FirstPersonCameraComponent))]
    public class MyFirstPersonCameraComponent : MyCameraComponent
    {
        // Sees from the entity's eyes, turned up or down with its head.
        public override MatrixD GetWorldMatrix() => Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity);
    }

    [MyComponent(typeof(MyObjectBuilder_ThirdPersonCameraComponent))]
    public class MyThirdPersonCameraComponent : MyCameraComponent
    {
        // Sees the entity from behind: from 3 m back of its eyes, the way they look.
        public override MatrixD GetWorldMatrix()
        {
            var head = Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity);
            head.Translation += head.Backward * 3;
            return head;
        }
    }
}
