// Stand-in for the engine's VRageMath: bounding spheres (float and double) with real math.
using System;

namespace VRageMath
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public static BoundingSphere CreateFromBoundingBox(BoundingBox box) => new BoundingSphere(box.Center, box.HalfExtents.Length());

        public bool Intersects(BoundingSphere sphere) => Vector3.DistanceSquared(Center, sphere.Center) <= (Radius + sphere.Radius) * (Radius + sphere.Radius);
        public bool Intersects(BoundingBox box) => box.Intersects(this);
        public ContainmentType Contains(Vector3 point) => Vector3.DistanceSquared(Center, point) <= Radius * Radius ? ContainmentType.Contains : ContainmentType.Disjoint;

        public static implicit operator BoundingSphereD(BoundingSphere s) => new BoundingSphereD(s.Center, s.Radius);
        public static explicit operator BoundingSphere(BoundingSphereD s) => new BoundingSphere((Vector3)s.Center, (float)s.Radius);

        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);
        public bool Equals(BoundingSphere other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphere s && this == s;
        public override int GetHashCode() => Center.GetHashCode() * 397 ^ Radius.GetHashCode();
        public override string ToString() => "{Center:" + Center + " Radius:" + Radius + "}";
    }

    [Serializable]
    public struct BoundingSphereD : IEquatable<BoundingSphereD>
    {
        public Vector3D Center;
        public double Radius;

        public BoundingSphereD(Vector3D center, double radius) { Center = center; Radius = radius; }

        public static BoundingSphereD CreateFromBoundingBox(BoundingBoxD box) => new BoundingSphereD(box.Center, box.HalfExtents.Length());

        public bool Intersects(BoundingSphereD sphere) => Vector3D.DistanceSquared(Center, sphere.Center) <= (Radius + sphere.Radius) * (Radius + sphere.Radius);
        public bool Intersects(BoundingBoxD box) => box.Intersects(this);
        public ContainmentType Contains(Vector3D point) => Vector3D.DistanceSquared(Center, point) <= Radius * Radius ? ContainmentType.Contains : ContainmentType.Disjoint;

        public ContainmentType Contains(BoundingBoxD box)
        {
            if (!box.Intersects(this)) return ContainmentType.Disjoint;
            foreach (var c in box.GetCorners())
                if (Contains(c) == ContainmentType.Disjoint) return ContainmentType.Intersects;
            return ContainmentType.Contains;
        }

        public BoundingSphereD Include(BoundingSphereD sphere)
        {
            var offset = sphere.Center - Center;
            double distance = offset.Length();
            if (distance + sphere.Radius <= Radius)
                return this;
            if (distance + Radius <= sphere.Radius)
                return sphere;
            double radius = (distance + Radius + sphere.Radius) / 2;
            return new BoundingSphereD(Center + offset * ((radius - Radius) / distance), radius);
        }

        public BoundingSphereD Transform(MatrixD m) => new BoundingSphereD(Vector3D.Transform(Center, m), Radius * Math.Max(m.Right.Length(), Math.Max(m.Up.Length(), m.Backward.Length())));

        public static bool operator ==(BoundingSphereD a, BoundingSphereD b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphereD a, BoundingSphereD b) => !(a == b);
        public bool Equals(BoundingSphereD other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphereD s && this == s;
        public override int GetHashCode() => Center.GetHashCode() * 397 ^ Radius.GetHashCode();
        public override string ToString() => "{Center:" + Center + " Radius:" + Radius + "}";
    }
}
