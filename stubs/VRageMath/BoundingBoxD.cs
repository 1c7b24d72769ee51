// Stand-in for the engine's VRageMath: double-precision axis-aligned bounding box with real math.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct BoundingBoxD : IEquatable<BoundingBoxD>
    {
        public Vector3D Min;
        public Vector3D Max;

        public BoundingBoxD(Vector3D min, Vector3D max) { Min = min; Max = max; }

        public static BoundingBoxD CreateInvalid() => new BoundingBoxD(new Vector3D(double.MaxValue), new Vector3D(double.MinValue));

        public static BoundingBoxD CreateFromPoints(IEnumerable<Vector3D> points)
        {
            var box = CreateInvalid();
            foreach (var p in points) box.Include(p);
            return box;
        }

        public static BoundingBoxD CreateFromSphere(BoundingSphereD sphere) => new BoundingBoxD(sphere.Center - new Vector3D(sphere.Radius), sphere.Center + new Vector3D(sphere.Radius));

        public Vector3D Center => (Min + Max) * 0.5;
        public Vector3D Size => Max - Min;
        public Vector3D Extents => Max - Min;
        public Vector3D HalfExtents => (Max - Min) * 0.5;
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public double Volume() => Size.X * Size.Y * Size.Z;
        public double SurfaceArea() { var s = Size; return 2 * (s.X * s.Y + s.X * s.Z + s.Y * s.Z); }

        public BoundingBoxD Include(Vector3D point) { Min = Vector3D.Min(Min, point); Max = Vector3D.Max(Max, point); return this; }
        public BoundingBoxD Include(ref Vector3D point) => Include(point);
        public BoundingBoxD Include(BoundingBoxD box) { Min = Vector3D.Min(Min, box.Min); Max = Vector3D.Max(Max, box.Max); return this; }
        public BoundingBoxD Include(ref BoundingBoxD box) => Include(box);
        public BoundingBoxD Inflate(double size) { Min -= new Vector3D(size); Max += new Vector3D(size); return this; }
        public BoundingBoxD Inflate(Vector3D size) { Min -= size; Max += size; return this; }
        public BoundingBoxD Translate(Vector3D offset) { Min += offset; Max += offset; return this; }
        public BoundingBoxD Scale(Vector3D scale) { Min *= scale; Max *= scale; return this; }
        public BoundingBoxD Intersect(BoundingBoxD box) => new BoundingBoxD(Vector3D.Max(Min, box.Min), Vector3D.Min(Max, box.Max));

        public ContainmentType Contains(Vector3D point) =>
            point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z
                ? ContainmentType.Contains : ContainmentType.Disjoint;

        public ContainmentType Contains(ref Vector3D point) => Contains(point);

        public ContainmentType Contains(BoundingBoxD box)
        {
            if (!Intersects(box)) return ContainmentType.Disjoint;
            return box.Min.X >= Min.X && box.Min.Y >= Min.Y && box.Min.Z >= Min.Z && box.Max.X <= Max.X && box.Max.Y <= Max.Y && box.Max.Z <= Max.Z
                ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public ContainmentType Contains(ref BoundingBoxD box) => Contains(box);

        public ContainmentType Contains(BoundingSphereD sphere)
        {
            if (!Intersects(sphere)) return ContainmentType.Disjoint;
            var r = new Vector3D(sphere.Radius);
            return Contains(new BoundingBoxD(sphere.Center - r, sphere.Center + r)) == ContainmentType.Contains ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public bool Intersects(BoundingBoxD box) => Min.X <= box.Max.X && Max.X >= box.Min.X && Min.Y <= box.Max.Y && Max.Y >= box.Min.Y && Min.Z <= box.Max.Z && Max.Z >= box.Min.Z;
        public bool Intersects(ref BoundingBoxD box) => Intersects(box);
        public void Intersects(ref BoundingBoxD box, out bool result) => result = Intersects(box);
        public bool Intersects(BoundingSphereD sphere) => DistanceSquared(sphere.Center) <= sphere.Radius * sphere.Radius;
        public bool Intersects(ref BoundingSphereD sphere) => Intersects(sphere);

        public double? Intersects(RayD ray)
        {
            double tMin = double.MinValue, tMax = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                double o = ray.Position[i], d = ray.Direction[i], lo = Min[i], hi = Max[i];
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi) return null;
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return null;
            }
            if (tMax < 0) return null;
            return Math.Max(tMin, 0);
        }

        public double? Intersects(ref RayD ray) => Intersects(ray);

        public bool Intersects(ref LineD line, out double distance)
        {
            var hit = Intersects(new RayD(line.From, line.Direction));
            distance = hit ?? 0;
            return hit.HasValue && hit.Value <= line.Length;
        }

        public bool Intersects(ref LineD line) => Intersects(ref line, out _);

        public double Distance(Vector3D point) => Math.Sqrt(DistanceSquared(point));
        public double DistanceSquared(Vector3D point) => Vector3D.DistanceSquared(Vector3D.Clamp(point, Min, Max), point);

        [XmlIgnore] public Vector3D[] Corners => GetCorners();
        public Vector3D[] GetCorners() { var c = new Vector3D[8]; GetCorners(c); return c; }

        public void GetCorners(Vector3D[] corners)
        {
            corners[0] = new Vector3D(Min.X, Max.Y, Max.Z);
            corners[1] = new Vector3D(Max.X, Max.Y, Max.Z);
            corners[2] = new Vector3D(Max.X, Min.Y, Max.Z);
            corners[3] = new Vector3D(Min.X, Min.Y, Max.Z);
            corners[4] = new Vector3D(Min.X, Max.Y, Min.Z);
            corners[5] = new Vector3D(Max.X, Max.Y, Min.Z);
            corners[6] = new Vector3D(Max.X, Min.Y, Min.Z);
            corners[7] = new Vector3D(Min.X, Min.Y, Min.Z);
        }

        public BoundingBoxD Transform(MatrixD m)
        {
            var box = CreateInvalid();
            foreach (var c in GetCorners()) box.Include(Vector3D.Transform(c, m));
            return box;
        }

        public BoundingBoxD Transform(ref MatrixD m) => Transform(m);
        public BoundingBoxD TransformFast(MatrixD m) => Transform(m);
        public BoundingBoxD TransformFast(ref MatrixD m) => Transform(m);
        public void Transform(ref MatrixD m, out BoundingBoxD result) => result = Transform(m);

        public static BoundingBoxD CreateMerged(BoundingBoxD a, BoundingBoxD b) => new BoundingBoxD(Vector3D.Min(a.Min, b.Min), Vector3D.Max(a.Max, b.Max));

        public static bool operator ==(BoundingBoxD a, BoundingBoxD b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBoxD a, BoundingBoxD b) => !(a == b);

        public static implicit operator BoundingBoxD(BoundingBox b) => new BoundingBoxD(b.Min, b.Max);
        public static explicit operator BoundingBox(BoundingBoxD b) => new BoundingBox((Vector3)b.Min, (Vector3)b.Max);

        public bool Equals(BoundingBoxD other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBoxD b && this == b;
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public override string ToString() => "{Min:" + Min + " Max:" + Max + "}";
    }
}
