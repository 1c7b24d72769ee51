// Stand-in for the engine's VRageMath: single-precision 3D vector with real math.
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public static Vector3 Zero = new Vector3(0, 0, 0);
        public static Vector3 One = new Vector3(1, 1, 1);
        public static Vector3 UnitX = new Vector3(1, 0, 0);
        public static Vector3 UnitY = new Vector3(0, 1, 0);
        public static Vector3 UnitZ = new Vector3(0, 0, 1);
        public static Vector3 Up = new Vector3(0, 1, 0);
        public static Vector3 Down = new Vector3(0, -1, 0);
        public static Vector3 Right = new Vector3(1, 0, 0);
        public static Vector3 Left = new Vector3(-1, 0, 0);
        public static Vector3 Forward = new Vector3(0, 0, -1);
        public static Vector3 Backward = new Vector3(0, 0, 1);
        public static Vector3 MaxValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        public static Vector3 MinValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(float value) { X = Y = Z = value; }
        public Vector3(Vector2 xy, float z) { X = xy.X; Y = xy.Y; Z = z; }
        public Vector3(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }
        public Vector3(Vector3I v) { X = v.X; Y = v.Y; Z = v.Z; }
        public Vector3(Vector4 v) { X = v.X; Y = v.Y; Z = v.Z; }

        public float this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();
            set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
        }

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public float LengthSquared() => X * X + Y * Y + Z * Z;
        public float Sum => X + Y + Z;
        public float Volume => X * Y * Z;

        public float Normalize()
        {
            float len = Length();
            if (len > 0) { float inv = 1f / len; X *= inv; Y *= inv; Z *= inv; }
            return len;
        }

        public Vector3 Normalized() { var v = this; v.Normalize(); return v; }
        public float Dot(Vector3 v) => X * v.X + Y * v.Y + Z * v.Z;
        public float Dot(in Vector3 v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3 Cross(Vector3 v) => Cross(this, v);
        public float Max() => Math.Max(X, Math.Max(Y, Z));
        public float Min() => Math.Min(X, Math.Min(Y, Z));
        public float AbsMax() => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
        public float AbsMin() => Math.Min(Math.Abs(X), Math.Min(Math.Abs(Y), Math.Abs(Z)));
        public bool IsValid() => !float.IsNaN(X) && !float.IsNaN(Y) && !float.IsNaN(Z) && !float.IsInfinity(X) && !float.IsInfinity(Y) && !float.IsInfinity(Z);
        public bool IsNaN() => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z);
        public bool IsZero() => X == 0 && Y == 0 && Z == 0;
        public Vector3 Abs() => Abs(this);
        public Vector3 Sign() => new Vector3(Math.Sign(X), Math.Sign(Y), Math.Sign(Z));
        public Vector3 Round() => Round(this);

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static float Dot(Vector3D a, Vector3 b) => (float)(a.X * b.X + a.Y * b.Y + a.Z * b.Z);
        public static void Dot(ref Vector3 a, ref Vector3 b, out float result) => result = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static float Dot(ref Vector3 a, ref Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Cross(a, b);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
        public static void Distance(ref Vector3 a, ref Vector3 b, out float result) => result = (a - b).Length();
        public static float DistanceSquared(Vector3 a, Vector3 b) => (a - b).LengthSquared();
        public static void DistanceSquared(ref Vector3 a, ref Vector3 b, out float result) => result = (a - b).LengthSquared();
        public static float DistanceSquared(ref Vector3 a, ref Vector3 b) => (a - b).LengthSquared();
        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
        public static Vector3 Normalize(Vector3D v) => (Vector3)Vector3D.Normalize(v);
        public static void Normalize(ref Vector3 v, out Vector3 result) { result = v; result.Normalize(); }
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static void Min(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Min(a, b);
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static void Max(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Max(a, b);
        public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max) => Max(min, Min(v, max));
        public static void Clamp(ref Vector3 v, ref Vector3 min, ref Vector3 max, out Vector3 result) => result = Clamp(v, min, max);
        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        public static Vector3 Floor(Vector3 v) => new Vector3((float)Math.Floor(v.X), (float)Math.Floor(v.Y), (float)Math.Floor(v.Z));
        public static Vector3 Ceiling(Vector3 v) => new Vector3((float)Math.Ceiling(v.X), (float)Math.Ceiling(v.Y), (float)Math.Ceiling(v.Z));
        public static Vector3 Round(Vector3 v) => new Vector3((float)Math.Round(v.X), (float)Math.Round(v.Y), (float)Math.Round(v.Z));
        public static Vector3 Round(Vector3 v, int digits) => new Vector3((float)Math.Round(v.X, digits), (float)Math.Round(v.Y, digits), (float)Math.Round(v.Z, digits));
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static void Lerp(ref Vector3 a, ref Vector3 b, float t, out Vector3 result) => result = a + (b - a) * t;
        public static Vector3 Negate(Vector3 v) => -v;
        public static Vector3 Multiply(Vector3 v, float s) => v * s;
        public static void Multiply(ref Vector3 v, float s, out Vector3 result) => result = v * s;
        public static Vector3 Add(Vector3 a, Vector3 b) => a + b;
        public static Vector3 Subtract(Vector3 a, Vector3 b) => a - b;
        public static Vector3 Reflect(Vector3 v, Vector3 normal) => v - 2 * Dot(v, normal) * normal;
        public static Vector3 Reject(Vector3 v, Vector3 direction) => v - Dot(v, direction) / direction.LengthSquared() * direction;
        public static Vector3 ProjectOnVector(ref Vector3 v, ref Vector3 direction) => Dot(v, direction) / direction.LengthSquared() * direction;
        public static Vector3 ProjectOnPlane(ref Vector3 v, ref Vector3 planeNormal) => v - Dot(v, planeNormal) / planeNormal.LengthSquared() * planeNormal;
        public static Vector3 ProjectPointToPlane(Vector3 point, Vector3 planePoint, Vector3 planeNormal) => point - Dot(point - planePoint, planeNormal) / planeNormal.LengthSquared() * planeNormal;
        public static bool IsZero(Vector3 v) => v.X == 0 && v.Y == 0 && v.Z == 0;
        public static bool IsZero(Vector3 v, float epsilon) => Math.Abs(v.X) < epsilon && Math.Abs(v.Y) < epsilon && Math.Abs(v.Z) < epsilon;
        public static bool IsZero(ref Vector3 v) => IsZero(v);
        public static bool IsUnit(ref Vector3 v) => Math.Abs(v.LengthSquared() - 1) < 1e-5f;

        public static Vector3 CalculatePerpendicularVector(Vector3 v)
        {
            Vector3 other = Math.Abs(v.Y) < 0.99f * v.Length() ? Up : Right;
            return Normalize(Cross(v, other));
        }

        public static void CalculatePerpendicularVector(ref Vector3 v, out Vector3 result) => result = CalculatePerpendicularVector(v);

        public static Vector3 DominantAxisProjection(Vector3 v)
        {
            float ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            if (ax >= ay && ax >= az) return new Vector3(v.X, 0, 0);
            if (ay >= az) return new Vector3(0, v.Y, 0);
            return new Vector3(0, 0, v.Z);
        }

        public static Vector3 Transform(Vector3 v, Matrix m) { Transform(ref v, ref m, out var r); return r; }
        public static Vector3 Transform(Vector3 v, ref Matrix m) { Transform(ref v, ref m, out var r); return r; }

        public static void Transform(ref Vector3 v, ref Matrix m, out Vector3 result)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            if (w != 1 && w != 0) { x /= w; y /= w; z /= w; }
            result = new Vector3(x, y, z);
        }

        public static void TransformNoProjection(ref Vector3 v, ref Matrix m, out Vector3 result)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            result = new Vector3(x, y, z);
        }

        public static Vector3 Transform(Vector3 v, MatrixD m) { Matrix d = (Matrix)m; return Transform(v, d); }
        public static void Transform(ref Vector3 v, ref MatrixD m, out Vector3 result) { Matrix d = (Matrix)m; Transform(ref v, ref d, out result); }
        public static Vector3 Transform(Vector3 v, QuaternionD q) => Transform(v, (Quaternion)q);
        public static void Transform(ref Vector3 v, ref QuaternionD q, out Vector3 result) => result = Transform(v, (Quaternion)q);

        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            float x2 = q.X + q.X, y2 = q.Y + q.Y, z2 = q.Z + q.Z;
            float wx = q.W * x2, wy = q.W * y2, wz = q.W * z2;
            float xx = q.X * x2, xy = q.X * y2, xz = q.X * z2;
            float yy = q.Y * y2, yz = q.Y * z2, zz = q.Z * z2;
            return new Vector3(
                v.X * (1 - yy - zz) + v.Y * (xy - wz) + v.Z * (xz + wy),
                v.X * (xy + wz) + v.Y * (1 - xx - zz) + v.Z * (yz - wx),
                v.X * (xz - wy) + v.Y * (yz + wx) + v.Z * (1 - xx - yy));
        }

        public static void Transform(ref Vector3 v, ref Quaternion q, out Vector3 result) => result = Transform(v, q);

        public static Vector3 TransformNormal(Vector3 v, Matrix m) { TransformNormal(ref v, ref m, out var r); return r; }
        public static Vector3 TransformNormal(Vector3 v, ref Matrix m) { TransformNormal(ref v, ref m, out var r); return r; }

        public static void TransformNormal(ref Vector3 v, ref Matrix m, out Vector3 result)
        {
            result = new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        public static Vector3 TransformNormal(Vector3 v, MatrixD m) { Matrix d = (Matrix)m; return TransformNormal(v, d); }
        public static Vector3D TransformNormal(Vector3D v, Matrix m) => Vector3D.TransformNormal(v, m);
        public static void TransformNormal(ref Vector3 v, ref MatrixD m, out Vector3 result) { Matrix d = (Matrix)m; TransformNormal(ref v, ref d, out result); }

        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator +(Vector3 a, float b) => new Vector3(a.X + b, a.Y + b, a.Z + b);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a, float b) => new Vector3(a.X - b, a.Y - b, a.Z - b);
        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3 a) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
        public static Vector3 operator /(float s, Vector3 a) => new Vector3(s / a.X, s / a.Y, s / a.Z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static implicit operator Vector3(Vector3I v) => new Vector3(v.X, v.Y, v.Z);

        public bool Equals(Vector3 other) => this == other;
        public bool Equals(Vector3 other, float epsilon) => Math.Abs(X - other.X) < epsilon && Math.Abs(Y - other.Y) < epsilon && Math.Abs(Z - other.Z) < epsilon;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
        public string ToString(string format) => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X.ToString(format), Y.ToString(format), Z.ToString(format));
    }
}
