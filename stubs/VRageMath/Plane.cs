// Stand-in for the engine's VRageMath: planes (float and double) as normal and distance, with projection and intersection.
using System;

namespace VRageMath
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
        public Plane(Vector3 point, Vector3 normal) { Normal = normal; D = -Vector3.Dot(point, normal); }

        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            D = -Vector3.Dot(Normal, a);
        }

        public float DotCoordinate(Vector3 point) => Vector3.Dot(Normal, point) + D;
        public float DistanceToPoint(Vector3 point) => DotCoordinate(point);
        public Vector3 ProjectPoint(ref Vector3 point) => point - DotCoordinate(point) * Normal;
        public void Project(ref Vector3 point, ref Vector3 result) => result = ProjectPoint(ref point);

        public static bool operator ==(Plane a, Plane b) => a.Normal == b.Normal && a.D == b.D;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => Normal.GetHashCode() * 397 ^ D.GetHashCode();
        public override string ToString() => "{Normal:" + Normal + " D:" + D + "}";
    }

    [Serializable]
    public struct PlaneD : IEquatable<PlaneD>
    {
        public Vector3D Normal;
        public double D;

        public PlaneD(Vector3D normal, double d) { Normal = normal; D = d; }
        public PlaneD(Vector3D point, Vector3D normal) { Normal = normal; D = -Vector3D.Dot(point, normal); }

        public PlaneD(Vector3D a, Vector3D b, Vector3D c)
        {
            Normal = Vector3D.Normalize(Vector3D.Cross(b - a, c - a));
            D = -Vector3D.Dot(Normal, a);
        }

        public double DotCoordinate(Vector3D point) => Vector3D.Dot(Normal, point) + D;
        public double DistanceToPoint(Vector3D point) => DotCoordinate(point);
        public Vector3D ProjectPoint(ref Vector3D point) => point - DotCoordinate(point) * Normal;

        public Vector3D Intersection(ref Vector3D from, ref Vector3D direction)
        {
            double t = -DotCoordinate(from) / Vector3D.Dot(Normal, direction);
            return from + t * direction;
        }

        public static explicit operator Plane(PlaneD p) => new Plane((Vector3)p.Normal, (float)p.D);
        public static implicit operator PlaneD(Plane p) => new PlaneD(p.Normal, p.D);

        public static bool operator ==(PlaneD a, PlaneD b) => a.Normal == b.Normal && a.D == b.D;
        public static bool operator !=(PlaneD a, PlaneD b) => !(a == b);
        public bool Equals(PlaneD other) => this == other;
        public override bool Equals(object obj) => obj is PlaneD p && this == p;
        public override int GetHashCode() => Normal.GetHashCode() * 397 ^ D.GetHashCode();
        public override string ToString() => "{Normal:" + Normal + " D:" + D + "}";
    }
}
