// Stand-in for the engine's Sandbox.Game.SessionComponents: the spectator camera, keeping its matrix and bound entity (no tracking or rotation events raised).
using System;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.SessionComponents
{
    public class MySessionComponentSpectator
    {
        public static MySessionComponentSpectator Static { get; } = new MySessionComponentSpectator();

        public static event Action<MyEntity, bool> OnTargetTrackingChanged;

        public event Action<Vector2> OnRotationIndicatorChanged;

        public bool IsActive { get; private set; }
        public bool AlignWithGravity { get; set; }
        public MatrixD WorldMatrix { get; set; } = MatrixD.Identity;
        public MyEntity BoundEntity { get; private set; }

        public void Activate(bool active) => IsActive = active;

        public void BindToEntity(MyEntity entity) => BoundEntity = entity;
    }
}
