// Stand-in for the engine's Sandbox.Game.Entities.Character: what a character detects, the targeting component base (aiming from the head the way its entity faces, pitched by the head pitch; a change of what is detected raised to its listeners), the character tag and colour-change event, the change of a character into another character definition (its definition and model), and character hit info (plain).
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
        public MyTransformD AimTransform => new MyTransformD(Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity));

        public Vector3 DetectorLocalPosition { get; set; }
        public List<MyEntity> DetectableEntities { get; } = new List<MyEntity>();

        public virtual float GetDetectionDistance() => 0f;

        public virtual void DoDetection()
        {
        }

        // What the detection found; the targeting's listeners hear of each change.
        protected void SetDetected(MyDetectedEntityProperties detected)
        {
            if (detected.Entity == Detected.Entity && detected.Block == Detected.Block && detected.ShapeKey == Detected.ShapeKey && detected.Position == Detected.Position)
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

        // The character becomes of the chosen character definition and takes its model (its model component's), then the change is finished.
        public static void ChangeCharacter(this MyEntity character, MyDefinitionId model, Action onFinished)
        {
            character.Definition = MyDefinitionManager.Get<MyContainerDefinition>(model);
            foreach (var component in character.Definition.Components)
                if (component.Definition is VRage.Definitions.Components.Entity.MyModelComponentDefinition definition)
                    character.ModelComp.SetModel(definition.Model);
            onFinished?.Invoke();
        }
    }

    public class MyCharacterHitInfo : MyIntersectionResult
    {
        public MyIntersectionResultLineTriangleEx Triangle;
        public bool HitHead;
    }
}
