// Stand-in for the engine's Sandbox.Engine.Voxels.Shape: voxel shapes with their transform; a sphere gives its real volume per point.
using System;
using VRageMath;

namespace Sandbox.Engine.Voxels.Shape
{
    [Serializable]
    public abstract class MyShape
    {
        public MyTransformD Transform = MyTransformD.Identity;

        public MyTransformD InverseTransform
        {
            get { var t = Transform; return MyTransformD.Invert(ref t); }
        }

        public abstract byte GetVolume(ref Vector3 localPosition);

        public virtual void Prepare(ref MyVoxelManipulator.ChunkData opData) { }

        public virtual void Clean() { }

        protected static float SignedDistanceToDensity(float signedDistance)
        {
            return MathHelper.Clamp(-signedDistance, -1f, 1f) * 0.5f + 0.5f;
        }
    }

    [Serializable]
    public class MyShapeSphere : MyShape
    {
        public Vector3D Center;
        public float Radius;

        public MyShapeSphere() { }

        public MyShapeSphere(Vector3D center, float radius)
        {
            Center = center;
            Radius = radius;
            Transform = new MyTransformD(center, Quaternion.Identity);
        }

        public Vector3D Position => Transform.Position;

        public override byte GetVolume(ref Vector3 localPosition)
        {
            float distance = localPosition.Length() - Radius;
            return (byte)(SignedDistanceToDensity(distance) * 255);
        }
    }
}
