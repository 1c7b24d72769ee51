// Stand-in for the engine's VRageMath: 4D vectors (float, double, int) with real math.
using System;
using System.Globalization;

namespace VRageMath
{
    /// <summary>
    /// Float, double and integer 4D vectors with componentwise operators and exact field-by-field
    /// equality. Transform multiplies the vector as a row by the matrix and keeps W without
    /// dividing by it. The Vector3D overload of Vector4D.Transform sets W to 1 first.
    /// </summary>
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static Vector4 Zero = new Vector4(0, 0, 0, 0);
        public static Vector4 One = new Vector4(1, 1, 1, 1);
        public static Vector4 UnitW = new Vector4(0, 0, 0, 1);

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(float value) { X = Y = Z = W = value; }
        public Vector4(Vector3 xyz, float w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
        public Vector4(Vector2 xy, float z, float w) { X = xy.X; Y = xy.Y; Z = z; W = w; }

        public float Length() => (float)Math.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z + W * W;

        public static Vector4 Lerp(Vector4 a, Vector4 b, float t) => a + (b - a) * t;
        public static Vector4 Min(Vector4 a, Vector4 b) => new Vector4(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        public static Vector4 Max(Vector4 a, Vector4 b) => new Vector4(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        public static Vector4 Clamp(Vector4 v, Vector4 min, Vector4 max) => Max(min, Min(v, max));

        public static Vector4 Transform(Vector4 v, Matrix m) => new Vector4(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
            v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);

        public static Vector4 operator -(Vector4 v) => new Vector4(-v.X, -v.Y, -v.Z, -v.W);
        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Vector4 operator *(Vector4 a, Vector4 b) => new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
        public static Vector4 operator *(float s, Vector4 a) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
        public static Vector4 operator /(Vector4 a, float s) => new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s);
        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        public static explicit operator Vector3(Vector4 v) => new Vector3(v.X, v.Y, v.Z);

        public bool Equals(Vector4 other) => this == other;
        public override bool Equals(object obj) => obj is Vector4 v && this == v;
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W);
    }

    [Serializable]
    public struct Vector4D : IEquatable<Vector4D>
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Vector4D(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
        public Vector4D(Vector3D xyz, double w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }

        public static Vector4D Transform(Vector4D v, MatrixD m) => new Vector4D(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
            v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);

        public static Vector4D Transform(Vector3D v, MatrixD m) => Transform(new Vector4D(v, 1), m);

        public static Vector4D operator /(Vector4D a, double s) => new Vector4D(a.X / s, a.Y / s, a.Z / s, a.W / s);
        public static bool operator ==(Vector4D a, Vector4D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4D a, Vector4D b) => !(a == b);

        public bool Equals(Vector4D other) => this == other;
        public override bool Equals(object obj) => obj is Vector4D v && this == v;
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W);
    }

    [Serializable]
    public struct Vector4I : IEquatable<Vector4I>
    {
        public int X;
        public int Y;
        public int Z;
        public int W;

        public Vector4I(int x, int y, int z, int w) { X = x; Y = y; Z = z; W = w; }

        public static Vector4I operator /(Vector4I a, int s) => new Vector4I(a.X / s, a.Y / s, a.Z / s, a.W / s);
        public static bool operator ==(Vector4I a, Vector4I b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4I a, Vector4I b) => !(a == b);

        public bool Equals(Vector4I other) => this == other;
        public override bool Equals(object obj) => obj is Vector4I v && this == v;
        public override int GetHashCode() => ((X * 397 ^ Y) * 397 ^ Z) * 397 ^ W;
        public override string ToString() => "[X:" + X + ", Y:" + Y + ", Z:" + Z + ", W:" + W + "]";
    }
}
