// Stand-in for the engine's VRage.Components.Physics: the physics component, plain; it keeps velocities, mass and flags and simulates nothing.
using System;
using VRage.Game.Components;
using VRage.Utils;
using VRageMath;

namespace VRage.Components.Physics
{
    public enum MyPhysicsForceType
    {
        APPLY_WORLD_IMPULSE_AND_WORLD_ANGULAR_IMPULSE,
        ADD_BODY_FORCE_AND_BODY_TORQUE,
        APPLY_WORLD_FORCE,
        FORCE,
    }

    public class MyPhysicsComponentBase : MyEntityComponent
    {
        public event Action<MyPhysicsComponentBase> OnPhysicsChanged;

        public bool IsStatic { get; set; }
        public bool Enabled { get; set; } = true;
        public float Mass { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
        public Vector3 Gravity { get; set; }
        public MyStringHash MaterialType { get; set; }

        public virtual MyStringHash? GetMaterialAt(Vector3D worldPosition) => MaterialType;

        public void AddForce(MyPhysicsForceType type, Vector3? impulse = null, Vector3D? position = null, Vector3? torque = null) { }

        public void Activate() => Enabled = true;
        public void Deactivate() => Enabled = false;

        public void ConvertToDynamic()
        {
            IsStatic = false;
            OnPhysicsChanged?.Invoke(this);
        }
    }
}
