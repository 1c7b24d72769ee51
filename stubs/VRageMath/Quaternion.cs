// Stand-in for the engine's VRageMath: single-precision rotation quaternion with real math.
using System;

namespace VRageMath
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static Quaternion Identity = new Quaternion(0, 0, 0, 1);

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 xyz, float w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }

        public Vector3 Forward => Vector3.Transform(Vector3.Forward, this);
        public Vector3 Up => Vector3.Transform(Vector3.Up, this);
        public Vector3 Right => Vector3.Transform(Vector3.Right, this);

        public float Length() => (float)Math.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z + W * W;
        public void Normalize() { float len = Length(); if (len > 0) { X /= len; Y /= len; Z /= len; W /= len; } }
        public void Conjugate() { X = -X; Y = -Y; Z = -Z; }

        public void GetAxisAngle(out Vector3 axis, out float angle)
        {
            var q = this; q.Normalize();
            angle = 2 * (float)Math.Acos(Math.Max(-1, Math.Min(1, q.W)));
            float s = (float)Math.Sqrt(1 - q.W * q.W);
            axis = s < 1e-6f ? Vector3.Right : new Vector3(q.X / s, q.Y / s, q.Z / s);
        }

        public static Quaternion Normalize(Quaternion q) { q.Normalize(); return q; }
        public static Quaternion Conjugate(Quaternion q) { q.Conjugate(); return q; }
        public static Quaternion Inverse(Quaternion q) { float l = q.LengthSquared(); return new Quaternion(-q.X / l, -q.Y / l, -q.Z / l, q.W / l); }
        public static float Dot(Quaternion a, Quaternion b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = (float)Math.Sin(angle * 0.5f), c = (float)Math.Cos(angle * 0.5f);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, c);
        }

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = (float)Math.Sin(roll * 0.5f), cr = (float)Math.Cos(roll * 0.5f);
            float sp = (float)Math.Sin(pitch * 0.5f), cp = (float)Math.Cos(pitch * 0.5f);
            float sy = (float)Math.Sin(yaw * 0.5f), cy = (float)Math.Cos(yaw * 0.5f);
            return new Quaternion(cy * sp * cr + sy * cp * sr, sy * cp * cr - cy * sp * sr, cy * cp * sr - sy * sp * cr, cy * cp * cr + sy * sp * sr);
        }

        public static Quaternion CreateFromRotationMatrix(Matrix m)
        {
            float trace = m.M11 + m.M22 + m.M33;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1), inv = 0.5f / s;
                return new Quaternion((m.M23 - m.M32) * inv, (m.M31 - m.M13) * inv, (m.M12 - m.M21) * inv, s * 0.5f);
            }
            if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                float s = (float)Math.Sqrt(1 + m.M11 - m.M22 - m.M33), inv = 0.5f / s;
                return new Quaternion(0.5f * s, (m.M12 + m.M21) * inv, (m.M13 + m.M31) * inv, (m.M23 - m.M32) * inv);
            }
            if (m.M22 > m.M33)
            {
                float s = (float)Math.Sqrt(1 + m.M22 - m.M11 - m.M33), inv = 0.5f / s;
                return new Quaternion((m.M21 + m.M12) * inv, 0.5f * s, (m.M32 + m.M23) * inv, (m.M31 - m.M13) * inv);
            }
            {
                float s = (float)Math.Sqrt(1 + m.M33 - m.M11 - m.M22), inv = 0.5f / s;
                return new Quaternion((m.M31 + m.M13) * inv, (m.M32 + m.M23) * inv, 0.5f * s, (m.M12 - m.M21) * inv);
            }
        }

        public static void CreateFromRotationMatrix(ref Matrix m, out Quaternion result) => result = CreateFromRotationMatrix(m);
        public static Quaternion CreateFromForwardUp(Vector3 forward, Vector3 up) => CreateFromRotationMatrix(Matrix.CreateWorld(Vector3.Zero, forward, up));
        public static Quaternion CreateFromForwardUp(Vector3D forward, Vector3D up) => QuaternionD.CreateFromForwardUp(forward, up);
        public static Quaternion CreateFromRotationMatrix(MatrixD m) => QuaternionD.CreateFromRotationMatrix(m);

        public static Quaternion CreateFromTwoVectors(Vector3 from, Vector3 to)
        {
            Vector3 a = Vector3.Normalize(from), b = Vector3.Normalize(to);
            float dot = Vector3.Dot(a, b);
            if (dot < -0.999999f)
                return CreateFromAxisAngle(Vector3.CalculatePerpendicularVector(a), (float)Math.PI);
            Vector3 c = Vector3.Cross(a, b);
            return Normalize(new Quaternion(c.X, c.Y, c.Z, 1 + dot));
        }

        public static Quaternion CreateRotation(Vector3 from, Vector3 to) => CreateFromTwoVectors(from, to);

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0) { b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W); dot = -dot; }
            float wa, wb;
            if (dot > 0.9995f) { wa = 1 - t; wb = t; }
            else
            {
                float theta = (float)Math.Acos(dot), sin = (float)Math.Sin(theta);
                wa = (float)Math.Sin((1 - t) * theta) / sin;
                wb = (float)Math.Sin(t * theta) / sin;
            }
            return Normalize(new Quaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb));
        }

        /// <summary>
        /// Lerp here runs a full Slerp, unlike the engine's Lerp, which blends the components
        /// linearly and then normalizes, so results between the ends differ unless the two inputs
        /// are nearly equal.
        /// </summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => Slerp(a, b, t);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.X * b.W + a.W * b.X + a.Y * b.Z - a.Z * b.Y,
            a.Y * b.W + a.W * b.Y + a.Z * b.X - a.X * b.Z,
            a.Z * b.W + a.W * b.Z + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public static Quaternion operator -(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);


        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
