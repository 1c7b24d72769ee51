// Stand-in for the engine's VRageMath: double-precision 4x4 matrix (row vectors, right-handed, Forward = -Z) with real math.
using System;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct MatrixD : IEquatable<MatrixD>
    {
        public double M11, M12, M13, M14;
        public double M21, M22, M23, M24;
        public double M31, M32, M33, M34;
        public double M41, M42, M43, M44;

        public static MatrixD Identity = new MatrixD(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        public static MatrixD Zero = new MatrixD();

        public MatrixD(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34, double m41, double m42, double m43, double m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        [XmlIgnore] public Vector3D Right { get => new Vector3D(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        [XmlIgnore] public Vector3D Left { get => -Right; set => Right = -value; }
        [XmlIgnore] public Vector3D Up { get => new Vector3D(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        [XmlIgnore] public Vector3D Down { get => -Up; set => Up = -value; }
        [XmlIgnore] public Vector3D Backward { get => new Vector3D(M31, M32, M33); set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        [XmlIgnore] public Vector3D Forward { get => -Backward; set => Backward = -value; }
        [XmlIgnore] public Vector3D Translation { get => new Vector3D(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }
        public Vector3D Scale => new Vector3D(Right.Length(), Up.Length(), Backward.Length());

        public double this[int row, int column]
        {
            get { var a = ToArray(); return a[row * 4 + column]; }
            set { var a = ToArray(); a[row * 4 + column] = value; this = FromArray(a); }
        }

        public MatrixD GetOrientation() { var m = this; m.M41 = m.M42 = m.M43 = 0; m.M14 = m.M24 = m.M34 = 0; m.M44 = 1; return m; }
        public bool IsValid() => Array.TrueForAll(ToArray(), x => !double.IsNaN(x) && !double.IsInfinity(x));
        public double Determinant() => Determinant(ToArray(), 4);

        public Vector3D GetDirectionVector(Base6Directions.Direction direction)
        {
            switch (direction)
            {
                case Base6Directions.Direction.Forward: return Forward;
                case Base6Directions.Direction.Backward: return Backward;
                case Base6Directions.Direction.Left: return Left;
                case Base6Directions.Direction.Right: return Right;
                case Base6Directions.Direction.Up: return Up;
                default: return Down;
            }
        }

        public Base6Directions.Direction GetClosestDirection(Vector3D referenceVector)
        {
            var dir = Base6Directions.Direction.Forward;
            double best = double.MinValue;
            foreach (var d in Base6Directions.EnumDirections)
            {
                double dot = Vector3D.Dot(GetDirectionVector(d), referenceVector);
                if (dot > best) { best = dot; dir = d; }
            }
            return dir;
        }

        internal double[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        internal static MatrixD FromArray(double[] a) => new MatrixD(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);

        private static double Determinant(double[] a, int n)
        {
            if (n == 1) return a[0];
            double det = 0;
            var sub = new double[(n - 1) * (n - 1)];
            for (int c = 0; c < n; c++)
            {
                int k = 0;
                for (int i = 1; i < n; i++)
                    for (int j = 0; j < n; j++)
                        if (j != c) sub[k++] = a[i * n + j];
                det += ((c & 1) == 0 ? 1 : -1) * a[c] * Determinant(sub, n - 1);
            }
            return det;
        }

        public static MatrixD CreateWorld(Vector3D position) { var m = Identity; m.Translation = position; return m; }

        public static MatrixD CreateWorld(Vector3D position, Vector3D forward, Vector3D up)
        {
            Vector3D f = Vector3D.Normalize(forward);
            Vector3D r = Vector3D.Normalize(Vector3D.Cross(f, up));
            Vector3D u = Vector3D.Cross(r, f);
            var m = Identity;
            m.Right = r; m.Up = u; m.Backward = -f; m.Translation = position;
            return m;
        }

        public static MatrixD CreateWorld(Vector3D position, Vector3 forward, Vector3 up) => CreateWorld(position, (Vector3D)forward, (Vector3D)up);
        public static void CreateWorld(ref Vector3D position, ref Vector3D forward, ref Vector3D up, out MatrixD result) => result = CreateWorld(position, forward, up);
        public static MatrixD CreateFromDir(Vector3D dir) => CreateWorld(Vector3D.Zero, dir, Vector3D.CalculatePerpendicularVector(dir));
        public static MatrixD CreateFromDir(Vector3D dir, Vector3D up) => CreateWorld(Vector3D.Zero, dir, up);
        public static MatrixD CreateLookAtInverse(Vector3D cameraPosition, Vector3D target, Vector3D up) => CreateWorld(cameraPosition, target - cameraPosition, up);
        public static MatrixD CreateLookAt(Vector3D cameraPosition, Vector3D target, Vector3D up) => Invert(CreateLookAtInverse(cameraPosition, target, up));
        public static MatrixD CreateTranslation(Vector3D position) => CreateWorld(position);
        public static MatrixD CreateTranslation(double x, double y, double z) => CreateWorld(new Vector3D(x, y, z));
        public static MatrixD CreateScale(double scale) => CreateScale(scale, scale, scale);
        public static MatrixD CreateScale(Vector3D scale) => CreateScale(scale.X, scale.Y, scale.Z);
        public static MatrixD CreateScale(double x, double y, double z) { var m = Identity; m.M11 = x; m.M22 = y; m.M33 = z; return m; }

        public static MatrixD CreateRotationX(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity; m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
        }

        public static MatrixD CreateRotationY(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity; m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
        }

        public static MatrixD CreateRotationZ(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity; m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
        }

        public static MatrixD CreateFromQuaternion(QuaternionD q)
        {
            double xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            double xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X, yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
            var m = Identity;
            m.M11 = 1 - 2 * (yy + zz); m.M12 = 2 * (xy + zw); m.M13 = 2 * (zx - yw);
            m.M21 = 2 * (xy - zw); m.M22 = 1 - 2 * (zz + xx); m.M23 = 2 * (yz + xw);
            m.M31 = 2 * (zx + yw); m.M32 = 2 * (yz - xw); m.M33 = 1 - 2 * (yy + xx);
            return m;
        }

        public static MatrixD CreateFromQuaternion(Quaternion q) => CreateFromQuaternion((QuaternionD)q);
        public static void CreateFromQuaternion(ref Quaternion q, out MatrixD result) => result = CreateFromQuaternion((QuaternionD)q);
        public static MatrixD CreateFromAxisAngle(Vector3D axis, double angle) => CreateFromQuaternion(QuaternionD.CreateFromAxisAngle(axis, angle));
        public static MatrixD CreateFromYawPitchRoll(double yaw, double pitch, double roll) => CreateFromQuaternion(QuaternionD.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static MatrixD CreateTranslationOrientation(ref Vector3D position, ref Quaternion orientation)
        {
            var m = CreateFromQuaternion(orientation);
            m.Translation = position;
            return m;
        }

        public static MatrixD Transform(MatrixD value, Quaternion rotation) => value * CreateFromQuaternion(rotation);
        public static void Transform(ref MatrixD value, ref Quaternion rotation, out MatrixD result) => result = value * CreateFromQuaternion(rotation);

        public static MatrixD Slerp(MatrixD a, MatrixD b, double amount)
        {
            var qa = QuaternionD.CreateFromRotationMatrix(a);
            var qb = QuaternionD.CreateFromRotationMatrix(b);
            var m = CreateFromQuaternion(QuaternionD.Slerp(qa, qb, amount));
            m.Translation = Vector3D.Lerp(a.Translation, b.Translation, amount);
            return m;
        }

        public static MatrixD Normalize(MatrixD m)
        {
            m.Right = Vector3D.Normalize(m.Right);
            m.Up = Vector3D.Normalize(m.Up);
            m.Backward = Vector3D.Normalize(m.Backward);
            return m;
        }

        public static MatrixD Orthogonalize(MatrixD m)
        {
            Vector3D r = Vector3D.Normalize(m.Right);
            Vector3D u = Vector3D.Normalize(m.Up - Vector3D.Dot(m.Up, r) * r);
            m.Right = r; m.Up = u; m.Backward = Vector3D.Cross(r, u);
            return m;
        }

        public static void Rescale(ref MatrixD m, double scale)
        {
            m.M11 *= scale; m.M12 *= scale; m.M13 *= scale;
            m.M21 *= scale; m.M22 *= scale; m.M23 *= scale;
            m.M31 *= scale; m.M32 *= scale; m.M33 *= scale;
        }

        public static MatrixD Transpose(MatrixD m) => new MatrixD(m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42, m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44);
        public static void Transpose(ref MatrixD m, out MatrixD result) => result = Transpose(m);

        public static MatrixD Invert(MatrixD m)
        {
            var a = m.ToArray();
            var inv = Identity.ToArray();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                // In this stub, a singular matrix gives an all-zero result, and only when a pivot
                // is exactly zero; a nearly singular matrix still returns very large values. The
                // VRageMath Invert divides by the determinant without checking it, so a singular
                // input gives infinities or NaN instead of zeros.
                if (a[p * 4 + c] == 0) return FromArray(new double[16]);
                if (p != c)
                    for (int k = 0; k < 4; k++)
                    {
                        (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
                        (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
                    }
                double d = 1 / a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] *= d; inv[c * 4 + k] *= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return FromArray(inv);
        }

        public static void Invert(ref MatrixD m, out MatrixD result) => result = Invert(m);

        public static MatrixD Multiply(MatrixD a, MatrixD b) => a * b;
        public static void Multiply(ref MatrixD a, ref MatrixD b, out MatrixD result) => result = a * b;
        public static MatrixD Multiply(MatrixD a, double s) => a * s;

        public static MatrixD operator *(MatrixD a, MatrixD b) => new MatrixD(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
            a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
            a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
            a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
            a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
            a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
            a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
            a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
            a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);

        public static MatrixD operator *(MatrixD a, double s) { var x = a.ToArray(); for (int i = 0; i < 16; i++) x[i] *= s; return FromArray(x); }
        public static MatrixD operator +(MatrixD a, MatrixD b) { var x = a.ToArray(); var y = b.ToArray(); for (int i = 0; i < 16; i++) x[i] += y[i]; return FromArray(x); }
        public static MatrixD operator -(MatrixD a, MatrixD b) { var x = a.ToArray(); var y = b.ToArray(); for (int i = 0; i < 16; i++) x[i] -= y[i]; return FromArray(x); }
        public static MatrixD operator -(MatrixD a) => a * -1;
        public static bool operator ==(MatrixD a, MatrixD b) => a.Equals(b);
        public static bool operator !=(MatrixD a, MatrixD b) => !a.Equals(b);

        public static implicit operator MatrixD(Matrix m) => new MatrixD(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        public static explicit operator Matrix(MatrixD m) => new Matrix((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14, (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
            (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34, (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);

        public bool Equals(MatrixD other)
        {
            var a = ToArray(); var b = other.ToArray();
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }

        public bool EqualsFast(ref MatrixD other, double epsilon = 0.0001)
        {
            var a = ToArray(); var b = other.ToArray();
            for (int i = 0; i < 16; i++) if (Math.Abs(a[i] - b[i]) > epsilon) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is MatrixD m && Equals(m);
        public override int GetHashCode() { int h = 17; foreach (var x in ToArray()) h = h * 31 + x.GetHashCode(); return h; }
        public override string ToString() => "{ " + string.Join(" ", Array.ConvertAll(ToArray(), x => x.ToString())) + " }";
    }
}
