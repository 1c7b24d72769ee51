// Stand-in for the engine's VRageMath: double-precision 3D vector with real math.
using System;
using System.Globalization;

namespace VRageMath
{
    /// <summary>
    /// Double-precision 3D vector with public, mutable fields; its instance and static helpers
    /// compute results directly from X, Y and Z, and the ref and out overloads forward to the
    /// by-value forms. Matrix transforms treat the vector as a row with w set to 1, then divide by
    /// the resulting w unless it is 0 or 1. TransformNormal drops the translation row. Float Matrix
    /// and Quaternion arguments are converted to MatrixD and QuaternionD before the same double
    /// math runs.
    /// </summary>
    [Serializable]
    public struct Vector3D : IEquatable<Vector3D>
    {
        public double X;
        public double Y;
        public double Z;

        public static Vector3D Zero = new Vector3D(0, 0, 0);
        public static Vector3D One = new Vector3D(1, 1, 1);
        public static Vector3D UnitX = new Vector3D(1, 0, 0);
        public static Vector3D UnitY = new Vector3D(0, 1, 0);
        public static Vector3D UnitZ = new Vector3D(0, 0, 1);
        public static Vector3D Up = new Vector3D(0, 1, 0);
        public static Vector3D Down = new Vector3D(0, -1, 0);
        public static Vector3D Right = new Vector3D(1, 0, 0);
        public static Vector3D Left = new Vector3D(-1, 0, 0);
        public static Vector3D Forward = new Vector3D(0, 0, -1);
        public static Vector3D Backward = new Vector3D(0, 0, 1);
        public static Vector3D MaxValue = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
        public static Vector3D MinValue = new Vector3D(double.MinValue, double.MinValue, double.MinValue);

        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3D(double value) { X = Y = Z = value; }
        public Vector3D(Vector2D xy, double z) { X = xy.X; Y = xy.Y; Z = z; }
        public Vector3D(Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }
        public Vector3D(Vector3I v) { X = v.X; Y = v.Y; Z = v.Z; }
        public Vector3D(Vector4D v) { X = v.X; Y = v.Y; Z = v.Z; }

        public double this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();
            set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
        }

        public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double LengthSquared() => X * X + Y * Y + Z * Z;
        public double Sum => X + Y + Z;
        public double Volume => X * Y * Z;

        public double Normalize()
        {
            double len = Length();
            if (len > 0) { double inv = 1.0 / len; X *= inv; Y *= inv; Z *= inv; }
            return len;
        }

        public Vector3D Normalized() { var v = this; v.Normalize(); return v; }
        public double Dot(Vector3D v) => X * v.X + Y * v.Y + Z * v.Z;
        public double Dot(ref Vector3D v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3D Cross(Vector3D v) => Cross(this, v);
        public double Max() => Math.Max(X, Math.Max(Y, Z));
        public double Min() => Math.Min(X, Math.Min(Y, Z));
        public double AbsMax() => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
        public double AbsMin() => Math.Min(Math.Abs(X), Math.Min(Math.Abs(Y), Math.Abs(Z)));
        public bool IsValid() => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z) && !double.IsInfinity(X) && !double.IsInfinity(Y) && !double.IsInfinity(Z);
        public bool IsNaN() => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);
        public bool IsZero() => X == 0 && Y == 0 && Z == 0;
        public Vector3D Abs() => Abs(this);
        public Vector3D Sign() => new Vector3D(Math.Sign(X), Math.Sign(Y), Math.Sign(Z));
        public Vector3D Round() => Round(this);

        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static void Dot(ref Vector3D a, ref Vector3D b, out double result) => result = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double Dot(ref Vector3D a, ref Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3D Cross(Vector3D a, Vector3D b) => new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static void Cross(ref Vector3D a, ref Vector3D b, out Vector3D result) => result = Cross(a, b);
        public static double Distance(Vector3D a, Vector3D b) => (a - b).Length();
        public static double Distance(ref Vector3D a, ref Vector3D b) => (a - b).Length();
        public static void Distance(ref Vector3D a, ref Vector3D b, out double result) => result = (a - b).Length();
        public static double DistanceSquared(Vector3D a, Vector3D b) => (a - b).LengthSquared();
        public static void DistanceSquared(ref Vector3D a, ref Vector3D b, out double result) => result = (a - b).LengthSquared();
        public static double DistanceSquared(ref Vector3D a, ref Vector3D b) => (a - b).LengthSquared();
        public static Vector3D Normalize(Vector3D v) { v.Normalize(); return v; }
        public static void Normalize(ref Vector3D v, out Vector3D result) { result = v; result.Normalize(); }
        public static Vector3D Min(Vector3D a, Vector3D b) => new Vector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static void Min(ref Vector3D a, ref Vector3D b, out Vector3D result) => result = Min(a, b);
        public static Vector3D Max(Vector3D a, Vector3D b) => new Vector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static void Max(ref Vector3D a, ref Vector3D b, out Vector3D result) => result = Max(a, b);
        public static Vector3D Clamp(Vector3D v, Vector3D min, Vector3D max) => Max(min, Min(v, max));
        public static void Clamp(ref Vector3D v, ref Vector3D min, ref Vector3D max, out Vector3D result) => result = Clamp(v, min, max);
        public static Vector3D Abs(Vector3D v) => new Vector3D(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        public static Vector3D Floor(Vector3D v) => new Vector3D(Math.Floor(v.X), Math.Floor(v.Y), Math.Floor(v.Z));
        public static Vector3D Ceiling(Vector3D v) => new Vector3D(Math.Ceiling(v.X), Math.Ceiling(v.Y), Math.Ceiling(v.Z));
        public static Vector3D Round(Vector3D v) => new Vector3D(Math.Round(v.X), Math.Round(v.Y), Math.Round(v.Z));
        public static Vector3D Round(Vector3D v, int digits) => new Vector3D(Math.Round(v.X, digits), Math.Round(v.Y, digits), Math.Round(v.Z, digits));
        public static Vector3D Lerp(Vector3D a, Vector3D b, double t) => a + (b - a) * t;
        public static void Lerp(ref Vector3D a, ref Vector3D b, double t, out Vector3D result) => result = a + (b - a) * t;
        public static Vector3D Negate(Vector3D v) => -v;
        public static Vector3D Multiply(Vector3D v, double s) => v * s;
        public static void Multiply(ref Vector3D v, double s, out Vector3D result) => result = v * s;
        public static Vector3D Add(Vector3D a, Vector3D b) => a + b;
        public static Vector3D Subtract(Vector3D a, Vector3D b) => a - b;
        public static Vector3D Reflect(Vector3D v, Vector3D normal) => v - 2 * Dot(v, normal) * normal;
        public static Vector3D Reject(Vector3D v, Vector3D direction) => v - Dot(v, direction) / direction.LengthSquared() * direction;
        public static Vector3D ProjectOnVector(ref Vector3D v, ref Vector3D direction) => Dot(v, direction) / direction.LengthSquared() * direction;
        public static Vector3D ProjectOnPlane(ref Vector3D v, ref Vector3D planeNormal) => v - Dot(v, planeNormal) / planeNormal.LengthSquared() * planeNormal;
        public static Vector3D ProjectPointToPlane(Vector3D point, Vector3D planePoint, Vector3D planeNormal) => point - Dot(point - planePoint, planeNormal) / planeNormal.LengthSquared() * planeNormal;
        public static bool IsZero(Vector3D v) => v.X == 0 && v.Y == 0 && v.Z == 0;
        public static bool IsZero(Vector3D v, double epsilon) => Math.Abs(v.X) < epsilon && Math.Abs(v.Y) < epsilon && Math.Abs(v.Z) < epsilon;
        public static bool IsZero(ref Vector3D v) => IsZero(v);
        public static bool IsUnit(ref Vector3D v) => Math.Abs(v.LengthSquared() - 1) < 1e-6;

        public static Vector3D CalculatePerpendicularVector(Vector3D v)
        {
            Vector3D other = Math.Abs(v.Y) < 0.99 * v.Length() ? Up : Right;
            return Normalize(Cross(v, other));
        }

        public static void CalculatePerpendicularVector(ref Vector3D v, out Vector3D result) => result = CalculatePerpendicularVector(v);

        public static Vector3D DominantAxisProjection(Vector3D v)
        {
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            if (ax >= ay && ax >= az) return new Vector3D(v.X, 0, 0);
            if (ay >= az) return new Vector3D(0, v.Y, 0);
            return new Vector3D(0, 0, v.Z);
        }

        public static Vector3D Transform(Vector3D v, MatrixD m) { Transform(ref v, ref m, out var r); return r; }
        public static Vector3D Transform(Vector3D v, ref MatrixD m) { Transform(ref v, ref m, out var r); return r; }
        public static Vector3D Transform(ref Vector3D v, ref MatrixD m) { Transform(ref v, ref m, out var r); return r; }
        public static Vector3D Transform(ref Vector3D v, ref Matrix m) { Transform(ref v, ref m, out var r); return r; }

        public static void Transform(ref Vector3D v, ref MatrixD m, out Vector3D result)
        {
            double x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            double y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            double z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            double w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            if (w != 1 && w != 0) { x /= w; y /= w; z /= w; }
            result = new Vector3D(x, y, z);
        }

        public static void TransformNoProjection(ref Vector3D v, ref MatrixD m, out Vector3D result)
        {
            double x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            double y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            double z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            result = new Vector3D(x, y, z);
        }

        public static Vector3D Transform(Vector3D v, Matrix m) { MatrixD d = m; return Transform(v, d); }
        public static void Transform(ref Vector3D v, ref Matrix m, out Vector3D result) { MatrixD d = m; Transform(ref v, ref d, out result); }
        public static Vector3D Transform(Vector3D v, Quaternion q) => Transform(v, (QuaternionD)q);
        public static void Transform(ref Vector3D v, ref Quaternion q, out Vector3D result) => result = Transform(v, (QuaternionD)q);

        public static Vector3D Transform(Vector3D v, QuaternionD q)
        {
            double x2 = q.X + q.X, y2 = q.Y + q.Y, z2 = q.Z + q.Z;
            double wx = q.W * x2, wy = q.W * y2, wz = q.W * z2;
            double xx = q.X * x2, xy = q.X * y2, xz = q.X * z2;
            double yy = q.Y * y2, yz = q.Y * z2, zz = q.Z * z2;
            return new Vector3D(
                v.X * (1 - yy - zz) + v.Y * (xy - wz) + v.Z * (xz + wy),
                v.X * (xy + wz) + v.Y * (1 - xx - zz) + v.Z * (yz - wx),
                v.X * (xz - wy) + v.Y * (yz + wx) + v.Z * (1 - xx - yy));
        }

        public static void Transform(ref Vector3D v, ref QuaternionD q, out Vector3D result) => result = Transform(v, q);

        public static Vector3D TransformNormal(Vector3D v, MatrixD m) { TransformNormal(ref v, ref m, out var r); return r; }
        public static Vector3D TransformNormal(Vector3D v, ref MatrixD m) { TransformNormal(ref v, ref m, out var r); return r; }

        public static void TransformNormal(ref Vector3D v, ref MatrixD m, out Vector3D result)
        {
            result = new Vector3D(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        public static Vector3D TransformNormal(Vector3D v, Matrix m) { MatrixD d = m; return TransformNormal(v, d); }
        public static void TransformNormal(ref Vector3D v, ref Matrix m, out Vector3D result) { MatrixD d = m; TransformNormal(ref v, ref d, out result); }

        public static Vector3D operator -(Vector3D v) => new Vector3D(-v.X, -v.Y, -v.Z);
        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator +(Vector3D a, double b) => new Vector3D(a.X + b, a.Y + b, a.Z + b);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D a, double b) => new Vector3D(a.X - b, a.Y - b, a.Z - b);
        public static Vector3D operator *(Vector3D a, Vector3D b) => new Vector3D(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);
        public static Vector3D operator *(double s, Vector3D a) => new Vector3D(a.X * s, a.Y * s, a.Z * s);
        public static Vector3D operator /(Vector3D a, Vector3D b) => new Vector3D(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static Vector3D operator /(Vector3D a, double s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);
        public static Vector3D operator /(double s, Vector3D a) => new Vector3D(s / a.X, s / a.Y, s / a.Z);
        public static bool operator ==(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);

        public static implicit operator Vector3D(Vector3 v) => new Vector3D(v.X, v.Y, v.Z);
        public static implicit operator Vector3D(Vector3I v) => new Vector3D(v.X, v.Y, v.Z);
        public static explicit operator Vector3(Vector3D v) => new Vector3((float)v.X, (float)v.Y, (float)v.Z);

        public bool Equals(Vector3D other) => this == other;
        public bool Equals(Vector3D other, double epsilon) => Math.Abs(X - other.X) < epsilon && Math.Abs(Y - other.Y) < epsilon && Math.Abs(Z - other.Z) < epsilon;
        public override bool Equals(object obj) => obj is Vector3D v && this == v;
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
        public string ToString(string format) => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X.ToString(format), Y.ToString(format), Z.ToString(format));
    }
}
