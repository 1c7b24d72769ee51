// Stand-in for the engine's VRageMath: double-precision rotation quaternion with real math.
using System;

namespace VRageMath
{
    [Serializable]
    public struct QuaternionD : IEquatable<QuaternionD>
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public static QuaternionD Identity = new QuaternionD(0, 0, 0, 1);

        public QuaternionD(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
        public QuaternionD(Vector3D xyz, double w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }

        public Vector3D Forward => Vector3D.Transform(Vector3D.Forward, this);
        public Vector3D Up => Vector3D.Transform(Vector3D.Up, this);
        public Vector3D Right => Vector3D.Transform(Vector3D.Right, this);

        public double Length() => Math.Sqrt(LengthSquared());
        public double LengthSquared() => X * X + Y * Y + Z * Z + W * W;
        public void Normalize() { double len = Length(); if (len > 0) { X /= len; Y /= len; Z /= len; W /= len; } }
        public void Conjugate() { X = -X; Y = -Y; Z = -Z; }

        public void GetAxisAngle(out Vector3D axis, out double angle)
        {
            var q = this; q.Normalize();
            angle = 2 * Math.Acos(Math.Max(-1, Math.Min(1, q.W)));
            double s = Math.Sqrt(1 - q.W * q.W);
            axis = s < 1e-6 ? Vector3D.Right : new Vector3D(q.X / s, q.Y / s, q.Z / s);
        }

        public static QuaternionD Normalize(QuaternionD q) { q.Normalize(); return q; }
        public static QuaternionD Conjugate(QuaternionD q) { q.Conjugate(); return q; }
        public static QuaternionD Inverse(QuaternionD q) { double l = q.LengthSquared(); return new QuaternionD(-q.X / l, -q.Y / l, -q.Z / l, q.W / l); }
        public static double Dot(QuaternionD a, QuaternionD b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;

        public static QuaternionD CreateFromAxisAngle(Vector3D axis, double angle)
        {
            double s = Math.Sin(angle * 0.5), c = Math.Cos(angle * 0.5);
            return new QuaternionD(axis.X * s, axis.Y * s, axis.Z * s, c);
        }

        public static QuaternionD CreateFromYawPitchRoll(double yaw, double pitch, double roll)
        {
            double sr = Math.Sin(roll * 0.5), cr = Math.Cos(roll * 0.5);
            double sp = Math.Sin(pitch * 0.5), cp = Math.Cos(pitch * 0.5);
            double sy = Math.Sin(yaw * 0.5), cy = Math.Cos(yaw * 0.5);
            return new QuaternionD(cy * sp * cr + sy * cp * sr, sy * cp * cr - cy * sp * sr, cy * cp * sr - sy * sp * cr, cy * cp * cr + sy * sp * sr);
        }

        public static QuaternionD CreateFromRotationMatrix(MatrixD m)
        {
            double trace = m.M11 + m.M22 + m.M33;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1), inv = 0.5 / s;
                return new QuaternionD((m.M23 - m.M32) * inv, (m.M31 - m.M13) * inv, (m.M12 - m.M21) * inv, s * 0.5);
            }
            if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                double s = Math.Sqrt(1 + m.M11 - m.M22 - m.M33), inv = 0.5 / s;
                return new QuaternionD(0.5 * s, (m.M12 + m.M21) * inv, (m.M13 + m.M31) * inv, (m.M23 - m.M32) * inv);
            }
            if (m.M22 > m.M33)
            {
                double s = Math.Sqrt(1 + m.M22 - m.M11 - m.M33), inv = 0.5 / s;
                return new QuaternionD((m.M21 + m.M12) * inv, 0.5 * s, (m.M32 + m.M23) * inv, (m.M31 - m.M13) * inv);
            }
            {
                double s = Math.Sqrt(1 + m.M33 - m.M11 - m.M22), inv = 0.5 / s;
                return new QuaternionD((m.M31 + m.M13) * inv, (m.M32 + m.M23) * inv, 0.5 * s, (m.M12 - m.M21) * inv);
            }
        }

        public static void CreateFromRotationMatrix(ref MatrixD m, out QuaternionD result) => result = CreateFromRotationMatrix(m);
        public static QuaternionD CreateFromForwardUp(Vector3D forward, Vector3D up) => CreateFromRotationMatrix(MatrixD.CreateWorld(Vector3D.Zero, forward, up));

        public static QuaternionD CreateFromTwoVectors(Vector3D from, Vector3D to)
        {
            Vector3D a = Vector3D.Normalize(from), b = Vector3D.Normalize(to);
            double dot = Vector3D.Dot(a, b);
            if (dot < -0.999999)
                return CreateFromAxisAngle(Vector3D.CalculatePerpendicularVector(a), Math.PI);
            Vector3D c = Vector3D.Cross(a, b);
            return Normalize(new QuaternionD(c.X, c.Y, c.Z, 1 + dot));
        }

        public static QuaternionD CreateRotation(Vector3D from, Vector3D to) => CreateFromTwoVectors(from, to);

        public static QuaternionD Slerp(QuaternionD a, QuaternionD b, double t)
        {
            double dot = Dot(a, b);
            if (dot < 0) { b = new QuaternionD(-b.X, -b.Y, -b.Z, -b.W); dot = -dot; }
            double wa, wb;
            if (dot > 0.9995) { wa = 1 - t; wb = t; }
            else
            {
                double theta = Math.Acos(dot), sin = Math.Sin(theta);
                wa = Math.Sin((1 - t) * theta) / sin;
                wb = Math.Sin(t * theta) / sin;
            }
            return Normalize(new QuaternionD(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb));
        }

        public static QuaternionD Lerp(QuaternionD a, QuaternionD b, double t) => Slerp(a, b, t);

        public static QuaternionD operator *(QuaternionD a, QuaternionD b) => new QuaternionD(
            a.X * b.W + a.W * b.X + a.Y * b.Z - a.Z * b.Y,
            a.Y * b.W + a.W * b.Y + a.Z * b.X - a.X * b.Z,
            a.Z * b.W + a.W * b.Z + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public static QuaternionD operator -(QuaternionD q) => new QuaternionD(-q.X, -q.Y, -q.Z, -q.W);
        public static bool operator ==(QuaternionD a, QuaternionD b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(QuaternionD a, QuaternionD b) => !(a == b);

        public static implicit operator QuaternionD(Quaternion q) => new QuaternionD(q.X, q.Y, q.Z, q.W);
        public static implicit operator Quaternion(QuaternionD q) => new Quaternion((float)q.X, (float)q.Y, (float)q.Z, (float)q.W);

        public bool Equals(QuaternionD other) => this == other;
        public override bool Equals(object obj) => obj is QuaternionD q && this == q;
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
