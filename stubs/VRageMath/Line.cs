// Stand-in for the engine's VRageMath: line segments and rays (float and double).
using System;

namespace VRageMath
{
    [Serializable]
    public struct Line
    {
        public Vector3 From;
        public Vector3 To;
        public Vector3 Direction;
        public float Length;

        public Line(Vector3 from, Vector3 to)
        {
            From = from; To = to;
            Direction = to - from;
            Length = Direction.Normalize();
        }
    }

    [Serializable]
    public struct LineD
    {
        public Vector3D From;
        public Vector3D To;
        public Vector3D Direction;
        public double Length;

        public LineD(Vector3D from, Vector3D to)
        {
            From = from; To = to;
            Direction = to - from;
            Length = Direction.Normalize();
        }

        public static explicit operator Line(LineD l) => new Line((Vector3)l.From, (Vector3)l.To);
        public static implicit operator LineD(Line l) => new LineD(l.From, l.To);
    }

    [Serializable]
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        public float? Intersects(BoundingBox box) => box.Intersects(this);
    }

    [Serializable]
    public struct RayD
    {
        public Vector3D Position;
        public Vector3D Direction;

        public RayD(Vector3D position, Vector3D direction) { Position = position; Direction = direction; }

        public Vector3D Evaluate(double distance) => Position + Direction * distance;
        public double? Intersects(BoundingBoxD box) => box.Intersects(this);

        public double? Intersects(PlaneD plane)
        {
            double denominator = Vector3D.Dot(plane.Normal, Direction);
            if (Math.Abs(denominator) < 1e-12)
                return null;
            // The distance is returned even when it is negative, so a plane behind the ray origin
            // still counts as a hit here. VRageMath's ray instead returns null for a hit more than
            // a small tolerance behind the origin.
            double distance = -(Vector3D.Dot(plane.Normal, Position) + plane.D) / denominator;
            return distance;
        }

        public double? Intersects(BoundingSphereD sphere)
        {
            Vector3D d = Vector3D.Normalize(Direction), oc = Position - sphere.Center;
            double b = Vector3D.Dot(oc, d), c = oc.LengthSquared() - sphere.Radius * sphere.Radius;
            if (c <= 0) return 0;
            double disc = b * b - c;
            if (disc < 0 || b > 0) return null;
            return (-b - Math.Sqrt(disc)) / Direction.Length();
        }
    }
}
