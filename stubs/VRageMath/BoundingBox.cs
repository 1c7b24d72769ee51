// Stand-in for the engine's VRageMath: single-precision axis-aligned bounding box with real math.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public static BoundingBox CreateInvalid() => new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));

        public static BoundingBox CreateFromPoints(IEnumerable<Vector3> points)
        {
            var box = CreateInvalid();
            foreach (var p in points) box.Include(p);
            return box;
        }

        public static BoundingBox CreateFromSphere(BoundingSphere sphere) => new BoundingBox(sphere.Center - new Vector3(sphere.Radius), sphere.Center + new Vector3(sphere.Radius));

        public Vector3 Center => (Min + Max) * 0.5f;
        public Vector3 Size => Max - Min;
        public Vector3 Extents => Max - Min;
        public Vector3 HalfExtents => (Max - Min) * 0.5f;
        public bool IsValid() => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public float Volume() => Size.X * Size.Y * Size.Z;
        public float SurfaceArea() { var s = Size; return 2 * (s.X * s.Y + s.X * s.Z + s.Y * s.Z); }

        public BoundingBox Include(Vector3 point) { Min = Vector3.Min(Min, point); Max = Vector3.Max(Max, point); return this; }
        public BoundingBox Include(ref Vector3 point) => Include(point);
        public BoundingBox Include(BoundingBox box) { Min = Vector3.Min(Min, box.Min); Max = Vector3.Max(Max, box.Max); return this; }
        public BoundingBox Include(ref BoundingBox box) => Include(box);
        public BoundingBox Inflate(float size) { Min -= new Vector3(size); Max += new Vector3(size); return this; }
        public BoundingBox Inflate(Vector3 size) { Min -= size; Max += size; return this; }
        public BoundingBox Translate(Vector3 offset) { Min += offset; Max += offset; return this; }
        public BoundingBox Scale(Vector3 scale) { Min *= scale; Max *= scale; return this; }
        public BoundingBox Intersect(BoundingBox box) => new BoundingBox(Vector3.Max(Min, box.Min), Vector3.Min(Max, box.Max));

        public ContainmentType Contains(Vector3 point) =>
            point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z
                ? ContainmentType.Contains : ContainmentType.Disjoint;

        public ContainmentType Contains(ref Vector3 point) => Contains(point);

        public ContainmentType Contains(BoundingBox box)
        {
            if (!Intersects(box)) return ContainmentType.Disjoint;
            return box.Min.X >= Min.X && box.Min.Y >= Min.Y && box.Min.Z >= Min.Z && box.Max.X <= Max.X && box.Max.Y <= Max.Y && box.Max.Z <= Max.Z
                ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public ContainmentType Contains(ref BoundingBox box) => Contains(box);

        public ContainmentType Contains(BoundingSphere sphere)
        {
            if (!Intersects(sphere)) return ContainmentType.Disjoint;
            var r = new Vector3(sphere.Radius);
            return Contains(new BoundingBox(sphere.Center - r, sphere.Center + r)) == ContainmentType.Contains ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public bool Intersects(BoundingBox box) => Min.X <= box.Max.X && Max.X >= box.Min.X && Min.Y <= box.Max.Y && Max.Y >= box.Min.Y && Min.Z <= box.Max.Z && Max.Z >= box.Min.Z;
        public bool Intersects(ref BoundingBox box) => Intersects(box);
        public void Intersects(ref BoundingBox box, out bool result) => result = Intersects(box);
        public bool Intersects(BoundingSphere sphere) => DistanceSquared(sphere.Center) <= sphere.Radius * sphere.Radius;
        public bool Intersects(ref BoundingSphere sphere) => Intersects(sphere);

        public float? Intersects(Ray ray)
        {
            float tMin = float.MinValue, tMax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.Position[i], d = ray.Direction[i], lo = Min[i], hi = Max[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return null;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return null;
            }
            if (tMax < 0) return null;
            return Math.Max(tMin, 0);
        }

        public float? Intersects(ref Ray ray) => Intersects(ray);

        public bool Intersects(ref Line line, out float distance)
        {
            var hit = Intersects(new Ray(line.From, line.Direction));
            distance = hit ?? 0;
            return hit.HasValue && hit.Value <= line.Length;
        }

        public bool Intersects(ref Line line) => Intersects(ref line, out _);

        public float Distance(Vector3 point) => (float)Math.Sqrt(DistanceSquared(point));
        public float DistanceSquared(Vector3 point) => Vector3.DistanceSquared(Vector3.Clamp(point, Min, Max), point);

        [XmlIgnore] public Vector3[] Corners => GetCorners();
        public Vector3[] GetCorners() { var c = new Vector3[8]; GetCorners(c); return c; }

        public void GetCorners(Vector3[] corners)
        {
            corners[0] = new Vector3(Min.X, Max.Y, Max.Z);
            corners[1] = new Vector3(Max.X, Max.Y, Max.Z);
            corners[2] = new Vector3(Max.X, Min.Y, Max.Z);
            corners[3] = new Vector3(Min.X, Min.Y, Max.Z);
            corners[4] = new Vector3(Min.X, Max.Y, Min.Z);
            corners[5] = new Vector3(Max.X, Max.Y, Min.Z);
            corners[6] = new Vector3(Max.X, Min.Y, Min.Z);
            corners[7] = new Vector3(Min.X, Min.Y, Min.Z);
        }

        public BoundingBox Transform(Matrix m)
        {
            var box = CreateInvalid();
            foreach (var c in GetCorners()) box.Include(Vector3.Transform(c, m));
            return box;
        }

        public BoundingBox Transform(ref Matrix m) => Transform(m);
        public BoundingBoxD Transform(ref MatrixD m) => ((BoundingBoxD)this).Transform(m);
        public BoundingBox TransformFast(Matrix m) => Transform(m);
        public BoundingBox TransformFast(ref Matrix m) => Transform(m);
        public void Transform(ref Matrix m, out BoundingBox result) => result = Transform(m);

        public static BoundingBox CreateMerged(BoundingBox a, BoundingBox b) => new BoundingBox(Vector3.Min(a.Min, b.Min), Vector3.Max(a.Max, b.Max));

        public static bool operator ==(BoundingBox a, BoundingBox b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);


        public bool Equals(BoundingBox other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBox b && this == b;
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public override string ToString() => "{Min:" + Min + " Max:" + Max + "}";
    }
}
