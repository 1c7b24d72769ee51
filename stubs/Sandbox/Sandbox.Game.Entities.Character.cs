// Stand-in for the engine's Sandbox.Game.Entities.Character: what a character detects, the targeting component base (aiming from the head the way its entity faces, pitched by the head pitch; a change of what is detected raised to its listeners), the character tag and colour-change event, and character hit info (plain).
using System;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using System.Collections.Generic;
using VRage.Entity.Block;
using VRage.Game.Entity.UseObject;
using VRage.Game.Models;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.Entities.Character
{
    public struct MyDetectedEntityProperties
    {
        public MyEntity Entity;
        public MyBlock Block;
        public Vector3D Position;
        public Vector3 Normal;
        public uint ShapeKey;
        public MyStringHash HitMaterial;
        public float HitDistance;
    }

    public abstract class MyTargetingComponentBase : MyEntityComponent
    {
        public event Action<MyDetectedEntityProperties> EntityChanged;

        public MyDetectedEntityProperties Detected { get; private set; }

        // A character aims from its head the way it faces, pitched up (positive) or down by its movement's head pitch.
        public MyTransformD AimTransform
        {
            get
            {
                var facing = Entity.PositionComp.WorldMatrix;
                double pitch = Entity.Components.Get<Sandbox.Game.EntityComponents.Character.MyCharacterMovementComponent>()?.HeadPitch ?? 0f;
                var forward = facing.Forward * Math.Cos(pitch) + facing.Up * Math.Sin(pitch);
                var up = facing.Up * Math.Cos(pitch) - facing.Forward * Math.Sin(pitch);
                return new MyTransformD(MatrixD.CreateWorld(Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity).Translation, forward, up));
            }
        }

        public Vector3 DetectorLocalPosition { get; set; }
        public List<MyEntity> DetectableEntities { get; } = new List<MyEntity>();

        public virtual float GetDetectionDistance() => 0f;

        public virtual void DoDetection()
        {
        }

        // What the detection found; the targeting's listeners hear of each change. (Public for what the stand-in's
        // detection doesn't find: an environment sector's item.)
        public void SetDetected(MyDetectedEntityProperties detected)
        {
            if (detected.Entity == Detected.Entity && detected.Block == Detected.Block && detected.Position == Detected.Position)
                return;
            Detected = detected;
            EntityChanged?.Invoke(detected);
        }
    }

    public enum MyCharacterMovementState
    {
        Standing,
        Sit,
    }

    public static class MyCharacterExtensions
    {
        public static readonly MyStringHash CharacterTag = MyStringHash.GetOrCompute("Character");

        public static event Action<MyEntity> OnColorChanged;

        public static void ChangeModelColor(this MyEntity character, Vector3 color) => OnColorChanged?.Invoke(character);

        public static void ChangeCharacter(this MyEntity character, MyDefinitionId model, Action onFinished) => onFinished?.Invoke();
    }

    public class MyCharacterHitInfo : MyIntersectionResult
    {
        public MyIntersectionResultLineTriangleEx Triangle;
        public bool HitHead;
    }
}
