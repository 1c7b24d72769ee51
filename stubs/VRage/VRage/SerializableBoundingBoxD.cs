// Stand-in for the engine's VRage: a box and a sphere as they are saved in XML.
using VRageMath;

namespace VRage
{
    public struct SerializableBoundingBoxD
    {
        public SerializableVector3D Min;
        public SerializableVector3D Max;

        public static implicit operator BoundingBoxD(SerializableBoundingBoxD box) => new BoundingBoxD(box.Min, box.Max);
        public static implicit operator SerializableBoundingBoxD(BoundingBoxD box) => new SerializableBoundingBoxD { Min = box.Min, Max = box.Max };
    }

    public struct SerializableBoundingSphereD
    {
        public SerializableVector3D Center;
        public double Radius;

        public static implicit operator BoundingSphereD(SerializableBoundingSphereD sphere) => new BoundingSphereD(sphere.Center, sphere.Radius);
        public static implicit operator SerializableBoundingSphereD(BoundingSphereD sphere) => new SerializableBoundingSphereD { Center = sphere.Center, Radius = sphere.Radius };
    }
}
