// Stand-in for the engine's VRageMath: integer bounding box (Max exclusive when enumerating points) and containment kinds.
using System;
using System.Collections.Generic;

namespace VRageMath
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects,
    }

    [Serializable]
    public struct BoundingBoxI : IEquatable<BoundingBoxI>
    {
        public Vector3I Min;
        public Vector3I Max;

        public BoundingBoxI(Vector3I min, Vector3I max) { Min = min; Max = max; }
        public BoundingBoxI(int min, int max) { Min = new Vector3I(min); Max = new Vector3I(max); }

        public static BoundingBoxI CreateInvalid() => new BoundingBoxI(int.MaxValue, int.MinValue);

        public Vector3I Center => (Min + Max) / 2;
        public Vector3I Size => Max - Min;
        public Vector3I Extents => Max - Min;
        public Vector3I HalfExtents => (Max - Min) / 2;
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public int Volume() => Size.X * Size.Y * Size.Z;

        public BoundingBoxI Include(Vector3I point) { Min = Vector3I.Min(Min, point); Max = Vector3I.Max(Max, point); return this; }
        public BoundingBoxI Include(ref Vector3I point) => Include(point);
        public BoundingBoxI Include(BoundingBoxI box) { Min = Vector3I.Min(Min, box.Min); Max = Vector3I.Max(Max, box.Max); return this; }
        public BoundingBoxI Inflate(int size) { Min -= size; Max += size; return this; }
        public BoundingBoxI Translate(Vector3I offset) { Min += offset; Max += offset; return this; }
        public BoundingBoxI Intersect(BoundingBoxI box) => new BoundingBoxI(Vector3I.Max(Min, box.Min), Vector3I.Min(Max, box.Max));

        public void IntersectWith(ref BoundingBoxI box) { Min = Vector3I.Max(Min, box.Min); Max = Vector3I.Min(Max, box.Max); }
        public bool Intersects(BoundingBoxI box) => Min.X <= box.Max.X && Max.X >= box.Min.X && Min.Y <= box.Max.Y && Max.Y >= box.Min.Y && Min.Z <= box.Max.Z && Max.Z >= box.Min.Z;
        public bool Intersects(ref BoundingBoxI box) => Intersects(box);

        public bool Contains(Vector3I point) =>
            point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;

        public bool Contains(ref Vector3I point) => Contains(point);

        public ContainmentType Contains(BoundingBoxI box)
        {
            if (!Intersects(box)) return ContainmentType.Disjoint;
            return box.Min.X >= Min.X && box.Min.Y >= Min.Y && box.Min.Z >= Min.Z && box.Max.X <= Max.X && box.Max.Y <= Max.Y && box.Max.Z <= Max.Z
                ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public IEnumerable<Vector3I> EnumeratePoints() => Vector3I.EnumerateRange(Min, Max);
        public static IEnumerable<Vector3I> EnumeratePoints(BoundingBoxI box) => Vector3I.EnumerateRange(box.Min, box.Max);

        public static IEnumerable<Vector3I> IterateDifference(BoundingBoxI left, BoundingBoxI right)
        {
            foreach (var p in Vector3I.EnumerateRange(left.Min, left.Max))
                if (p.X < right.Min.X || p.Y < right.Min.Y || p.Z < right.Min.Z || p.X >= right.Max.X || p.Y >= right.Max.Y || p.Z >= right.Max.Z)
                    yield return p;
        }

        public static bool operator ==(BoundingBoxI a, BoundingBoxI b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBoxI a, BoundingBoxI b) => !(a == b);

        public static implicit operator BoundingBox(BoundingBoxI b) => new BoundingBox(b.Min, b.Max);
        public static implicit operator BoundingBoxD(BoundingBoxI b) => new BoundingBoxD(b.Min, b.Max);
        public static explicit operator BoundingBoxI(BoundingBox b) => new BoundingBoxI((Vector3I)b.Min, (Vector3I)b.Max);
        public static explicit operator BoundingBoxI(BoundingBoxD b) => new BoundingBoxI((Vector3I)b.Min, (Vector3I)b.Max);

        public bool Equals(BoundingBoxI other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBoxI b && this == b;
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public override string ToString() => "{Min:" + Min + " Max:" + Max + "}";
    }
}
