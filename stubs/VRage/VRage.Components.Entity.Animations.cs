// Stand-in for the engine's VRage.Components.Entity.Animations: the skeleton component with its bones and their transforms, and the dynamic offset an animation controller may use.
using VRage.Game.Components;
using VRageMath;

namespace VRage.Components.Entity.Animations
{
    public interface IMyAnimationDynamicOffset
    {
        bool Enabled { get; set; }

        Vector3 ComputeOffset();
    }

    public class MyAnimationBoneTransform
    {
        public MyTransform AbsoluteTransform = MyTransform.Identity;
        public Matrix RigTransform = Matrix.Identity;

        public Matrix AbsoluteMatrix => AbsoluteTransform.TransformMatrix;

        public Matrix GetAbsoluteRigMatrix() => RigTransform;
    }

    public class MyCharacterBone
    {
        public MyCharacterBone(string name, int index, MyCharacterBone parent = null)
        {
            Name = name;
            Index = index;
            Parent = parent;
        }

        public string Name { get; }
        public int Index { get; }
        public MyCharacterBone Parent { get; }
        public MyAnimationBoneTransform Transform { get; } = new MyAnimationBoneTransform();
    }

    public class MyObjectBuilder_SkeletonComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_SkeletonComponent))]
    public class MySkeletonComponent : MyEntityComponent
    {
        public MyCharacterBone[] CharacterBones { get; private set; } = new MyCharacterBone[0];
        public Matrix[] BoneAbsoluteTransforms { get; private set; } = new Matrix[0];

        public void SetBones(MyCharacterBone[] bones)
        {
            CharacterBones = bones;
            BoneAbsoluteTransforms = new Matrix[bones.Length];
            for (var i = 0; i < bones.Length; i++)
                BoneAbsoluteTransforms[i] = bones[i].Transform.AbsoluteMatrix;
        }

        public MyCharacterBone FindBone(string name, out int index)
        {
            index = System.Array.FindIndex(CharacterBones, b => b.Name == name);
            return index >= 0 ? CharacterBones[index] : null;
        }
    }
}
