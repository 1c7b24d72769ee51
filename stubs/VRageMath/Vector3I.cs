// Stand-in for the engine's VRageMath: integer 3D vector with real math.
using System;
using System.Collections.Generic;

namespace VRageMath
{
    /// <summary>
    /// Integer 3D vector with componentwise int operators, where Length() sums absolute components
    /// just as RectangularLength() does. Conversions from floating vectors truncate when cast, or
    /// floor, ceil or round through the named helpers. Transforms run through the float or double
    /// vector transform and round back to integers. EnumerateRange treats its max corner as
    /// exclusive and advances X fastest, and Comparer orders by X, then Y, then Z.
    /// </summary>
    [Serializable]
    public struct Vector3I : IEquatable<Vector3I>, IComparable<Vector3I>
    {
        public int X;
        public int Y;
        public int Z;

        public static Vector3I Zero = new Vector3I(0, 0, 0);
        public static Vector3I One = new Vector3I(1, 1, 1);
        public static Vector3I UnitX = new Vector3I(1, 0, 0);
        public static Vector3I UnitY = new Vector3I(0, 1, 0);
        public static Vector3I UnitZ = new Vector3I(0, 0, 1);
        public static Vector3I Up = new Vector3I(0, 1, 0);
        public static Vector3I Down = new Vector3I(0, -1, 0);
        public static Vector3I Right = new Vector3I(1, 0, 0);
        public static Vector3I Left = new Vector3I(-1, 0, 0);
        public static Vector3I Forward = new Vector3I(0, 0, -1);
        public static Vector3I Backward = new Vector3I(0, 0, 1);
        public static Vector3I MaxValue = new Vector3I(int.MaxValue, int.MaxValue, int.MaxValue);
        public static Vector3I MinValue = new Vector3I(int.MinValue, int.MinValue, int.MinValue);
        public static readonly IEqualityComparer<Vector3I> Comparer = new EqualityComparer();

        public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }
        public Vector3I(int value) { X = Y = Z = value; }
        public Vector3I(Vector2I xy, int z) { X = xy.X; Y = xy.Y; Z = z; }
        public Vector3I(Vector3D v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; }

        public int this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();
            set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
        }

        public int Size => Math.Abs(X * Y * Z);
        public int Volume() => X * Y * Z;
        public int Length() => Math.Abs(X) + Math.Abs(Y) + Math.Abs(Z);
        public int LengthSquared() => X * X + Y * Y + Z * Z;
        public int RectangularLength() => Math.Abs(X) + Math.Abs(Y) + Math.Abs(Z);
        public int AbsMax() => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
        public int Max() => Math.Max(X, Math.Max(Y, Z));
        public int Min() => Math.Min(X, Math.Min(Y, Z));
        public int Dot(Vector3I v) => X * v.X + Y * v.Y + Z * v.Z;
        public bool IsInsideInclusive(ref Vector3I min, ref Vector3I max) => X >= min.X && Y >= min.Y && Z >= min.Z && X <= max.X && Y <= max.Y && Z <= max.Z;

        public static int Dot(Vector3I a, Vector3I b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3I Cross(Vector3I a, Vector3I b) => new Vector3I(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static int DistanceManhattan(Vector3I a, Vector3I b) => (a - b).RectangularLength();
        public static Vector3I Abs(Vector3I v) => new Vector3I(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        public static Vector3I Sign(Vector3 v) => new Vector3I(Math.Sign(v.X), Math.Sign(v.Y), Math.Sign(v.Z));
        public static Vector3I Sign(Vector3D v) => new Vector3I(Math.Sign(v.X), Math.Sign(v.Y), Math.Sign(v.Z));
        public static Vector3I Min(Vector3I a, Vector3I b) => new Vector3I(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static void Min(ref Vector3I a, ref Vector3I b, out Vector3I result) => result = Min(a, b);
        public static Vector3I Max(Vector3I a, Vector3I b) => new Vector3I(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static void Max(ref Vector3I a, ref Vector3I b, out Vector3I result) => result = Max(a, b);
        public static Vector3I Clamp(Vector3I v, Vector3I min, Vector3I max) => Max(min, Min(v, max));
        public static void Clamp(ref Vector3I v, ref Vector3I min, ref Vector3I max, out Vector3I result) => result = Clamp(v, min, max);
        public static Vector3I Floor(Vector3 v) => new Vector3I((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));
        public static Vector3I Floor(Vector3D v) => new Vector3I((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));
        public static void Floor(ref Vector3D v, out Vector3I result) => result = Floor(v);
        public static Vector3I Ceiling(Vector3 v) => new Vector3I((int)Math.Ceiling(v.X), (int)Math.Ceiling(v.Y), (int)Math.Ceiling(v.Z));
        public static Vector3I Ceiling(Vector3D v) => new Vector3I((int)Math.Ceiling(v.X), (int)Math.Ceiling(v.Y), (int)Math.Ceiling(v.Z));
        public static Vector3I Round(Vector3 v) => new Vector3I((int)Math.Round(v.X), (int)Math.Round(v.Y), (int)Math.Round(v.Z));
        public static Vector3I Round(Vector3D v) => new Vector3I((int)Math.Round(v.X), (int)Math.Round(v.Y), (int)Math.Round(v.Z));
        public static void Round(ref Vector3D v, out Vector3I result) => result = Round(v);
        public static Vector3I Shift(Vector3I v) => new Vector3I(v.Z, v.X, v.Y);
        public static Vector3D Shift(Vector3D v) => new Vector3D(v.Z, v.X, v.Y);

        public static Vector3I Transform(Vector3I v, Quaternion q) => Round(Vector3.Transform(v, q));
        public static void Transform(ref Vector3I v, ref Quaternion q, out Vector3I result) => result = Transform(v, q);
        public static Vector3I Transform(Vector3I v, Matrix m) => Round(Vector3.Transform(v, m));
        public static void Transform(ref Vector3I v, ref Matrix m, out Vector3I result) => result = Transform(v, m);
        public static Vector3I Transform(Vector3I v, MatrixD m) => Round(Vector3D.Transform(v, m));
        public static Vector3I TransformNormal(Vector3I v, Matrix m) => Round(Vector3.TransformNormal(v, m));
        public static void TransformNormal(ref Vector3I v, ref Matrix m, out Vector3I result) => result = TransformNormal(v, m);

        public static IEnumerable<Vector3I> EnumerateRange(Vector3I minInclusive, Vector3I maxExclusive)
        {
            for (int z = minInclusive.Z; z < maxExclusive.Z; z++)
                for (int y = minInclusive.Y; y < maxExclusive.Y; y++)
                    for (int x = minInclusive.X; x < maxExclusive.X; x++)
                        yield return new Vector3I(x, y, z);
        }

        public static Vector3I operator -(Vector3I v) => new Vector3I(-v.X, -v.Y, -v.Z);
        public static Vector3I operator +(Vector3I a, Vector3I b) => new Vector3I(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3I operator +(Vector3I a, int b) => new Vector3I(a.X + b, a.Y + b, a.Z + b);
        public static Vector3I operator -(Vector3I a, Vector3I b) => new Vector3I(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3I operator -(Vector3I a, int b) => new Vector3I(a.X - b, a.Y - b, a.Z - b);
        public static Vector3I operator *(Vector3I a, Vector3I b) => new Vector3I(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3I operator *(Vector3I a, int s) => new Vector3I(a.X * s, a.Y * s, a.Z * s);
        public static Vector3I operator *(int s, Vector3I a) => new Vector3I(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(Vector3I a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3I operator /(Vector3I a, Vector3I b) => new Vector3I(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static Vector3I operator /(Vector3I a, int s) => new Vector3I(a.X / s, a.Y / s, a.Z / s);
        public static Vector3 operator /(Vector3I a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
        public static Vector3I operator %(Vector3I a, int s) => new Vector3I(a.X % s, a.Y % s, a.Z % s);
        public static Vector3I operator >>(Vector3I a, int s) => new Vector3I(a.X >> s, a.Y >> s, a.Z >> s);
        public static Vector3I operator <<(Vector3I a, int s) => new Vector3I(a.X << s, a.Y << s, a.Z << s);
        public static bool operator ==(Vector3I a, Vector3I b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3I a, Vector3I b) => !(a == b);

        public static explicit operator Vector3I(Vector3 v) => new Vector3I((int)v.X, (int)v.Y, (int)v.Z);
        public static explicit operator Vector3I(Vector3D v) => new Vector3I((int)v.X, (int)v.Y, (int)v.Z);

        public bool Equals(Vector3I other) => this == other;
        public override bool Equals(object obj) => obj is Vector3I v && this == v;
        public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
        public int CompareTo(Vector3I other) => X != other.X ? X.CompareTo(other.X) : Y != other.Y ? Y.CompareTo(other.Y) : Z.CompareTo(other.Z);
        public override string ToString() => "[X:" + X + ", Y:" + Y + ", Z:" + Z + "]";

        private sealed class EqualityComparer : IEqualityComparer<Vector3I>, IComparer<Vector3I>
        {
            public bool Equals(Vector3I a, Vector3I b) => a == b;
            public int GetHashCode(Vector3I v) => v.GetHashCode();
            public int Compare(Vector3I a, Vector3I b) => a.CompareTo(b);
        }
    }
}
