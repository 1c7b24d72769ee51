// Stand-in for the engine's VRageMath: single-precision 4x4 matrix (row vectors, right-handed, Forward = -Z) with real math.
using System;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity = new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        public static Matrix Zero = new Matrix();

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        [XmlIgnore] public Vector3 Right { get => new Vector3(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        [XmlIgnore] public Vector3 Left { get => -Right; set => Right = -value; }
        [XmlIgnore] public Vector3 Up { get => new Vector3(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        [XmlIgnore] public Vector3 Down { get => -Up; set => Up = -value; }
        [XmlIgnore] public Vector3 Backward { get => new Vector3(M31, M32, M33); set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        [XmlIgnore] public Vector3 Forward { get => -Backward; set => Backward = -value; }
        [XmlIgnore] public Vector3 Translation { get => new Vector3(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }
        public Vector3 Scale => new Vector3(Right.Length(), Up.Length(), Backward.Length());

        public float this[int row, int column]
        {
            get { var a = ToArray(); return a[row * 4 + column]; }
            set { var a = ToArray(); a[row * 4 + column] = value; this = FromArray(a); }
        }

        public Matrix GetOrientation() { var m = this; m.M41 = m.M42 = m.M43 = 0; m.M14 = m.M24 = m.M34 = 0; m.M44 = 1; return m; }
        public bool IsValid() => Array.TrueForAll(ToArray(), x => !float.IsNaN(x) && !float.IsInfinity(x));
        public float Determinant() => Determinant(ToArray(), 4);

        public Vector3 GetDirectionVector(Base6Directions.Direction direction)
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

        public Base6Directions.Direction GetClosestDirection(Vector3 referenceVector)
        {
            var dir = Base6Directions.Direction.Forward;
            float best = float.MinValue;
            foreach (var d in Base6Directions.EnumDirections)
            {
                float dot = Vector3.Dot(GetDirectionVector(d), referenceVector);
                if (dot > best) { best = dot; dir = d; }
            }
            return dir;
        }

        internal float[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        internal static Matrix FromArray(float[] a) => new Matrix(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);

        private static float Determinant(float[] a, int n)
        {
            if (n == 1) return a[0];
            float det = 0;
            var sub = new float[(n - 1) * (n - 1)];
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

        public static Matrix CreateWorld(Vector3 position) { var m = Identity; m.Translation = position; return m; }

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            Vector3 f = Vector3.Normalize(forward);
            Vector3 r = Vector3.Normalize(Vector3.Cross(f, up));
            Vector3 u = Vector3.Cross(r, f);
            var m = Identity;
            m.Right = r; m.Up = u; m.Backward = -f; m.Translation = position;
            return m;
        }

        public static void CreateWorld(ref Vector3 position, ref Vector3 forward, ref Vector3 up, out Matrix result) => result = CreateWorld(position, forward, up);
        public static Matrix CreateFromDir(Vector3 dir) => CreateWorld(Vector3.Zero, dir, Vector3.CalculatePerpendicularVector(dir));
        public static Matrix CreateFromDir(Vector3 dir, Vector3 up) => CreateWorld(Vector3.Zero, dir, up);
        public static Matrix CreateLookAtInverse(Vector3 cameraPosition, Vector3 target, Vector3 up) => CreateWorld(cameraPosition, target - cameraPosition, up);
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 target, Vector3 up) => Invert(CreateLookAtInverse(cameraPosition, target, up));
        public static Matrix CreateTranslation(Vector3 position) => CreateWorld(position);
        public static Matrix CreateTranslation(float x, float y, float z) => CreateWorld(new Vector3(x, y, z));
        public static Matrix CreateScale(float scale) => CreateScale(scale, scale, scale);
        public static Matrix CreateScale(Vector3 scale) => CreateScale(scale.X, scale.Y, scale.Z);
        public static Matrix CreateScale(float x, float y, float z) { var m = Identity; m.M11 = x; m.M22 = y; m.M33 = z; return m; }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            var m = Identity; m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            var m = Identity; m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            var m = Identity; m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
        }

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X, yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
            var m = Identity;
            m.M11 = 1 - 2 * (yy + zz); m.M12 = 2 * (xy + zw); m.M13 = 2 * (zx - yw);
            m.M21 = 2 * (xy - zw); m.M22 = 1 - 2 * (zz + xx); m.M23 = 2 * (yz + xw);
            m.M31 = 2 * (zx + yw); m.M32 = 2 * (yz - xw); m.M33 = 1 - 2 * (yy + xx);
            return m;
        }

        public static Matrix CreateFromQuaternion(QuaternionD q) => CreateFromQuaternion((Quaternion)q);
        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result) => result = CreateFromQuaternion(q);

        public static Matrix CreateFromQuaternion(Quaternion q, Vector3 translation)
        {
            var m = CreateFromQuaternion(q);
            m.Translation = translation;
            return m;
        }
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle) => CreateFromQuaternion(Quaternion.CreateFromAxisAngle(axis, angle));
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) => CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static Matrix CreateTranslationOrientation(ref Vector3 position, ref Quaternion orientation)
        {
            var m = CreateFromQuaternion(orientation);
            m.Translation = position;
            return m;
        }

        public static Matrix Transform(Matrix value, Quaternion rotation) => value * CreateFromQuaternion(rotation);
        public static void Transform(ref Matrix value, ref Quaternion rotation, out Matrix result) => result = value * CreateFromQuaternion(rotation);

        public static Matrix Slerp(Matrix a, Matrix b, float amount)
        {
            var qa = Quaternion.CreateFromRotationMatrix(a);
            var qb = Quaternion.CreateFromRotationMatrix(b);
            var m = CreateFromQuaternion(Quaternion.Slerp(qa, qb, amount));
            m.Translation = Vector3.Lerp(a.Translation, b.Translation, amount);
            return m;
        }

        public static Matrix Normalize(Matrix m)
        {
            m.Right = Vector3.Normalize(m.Right);
            m.Up = Vector3.Normalize(m.Up);
            m.Backward = Vector3.Normalize(m.Backward);
            return m;
        }

        public static Matrix Orthogonalize(Matrix m)
        {
            Vector3 r = Vector3.Normalize(m.Right);
            Vector3 u = Vector3.Normalize(m.Up - Vector3.Dot(m.Up, r) * r);
            m.Right = r; m.Up = u; m.Backward = Vector3.Cross(r, u);
            return m;
        }

        public static void Rescale(ref Matrix m, float scale)
        {
            m.M11 *= scale; m.M12 *= scale; m.M13 *= scale;
            m.M21 *= scale; m.M22 *= scale; m.M23 *= scale;
            m.M31 *= scale; m.M32 *= scale; m.M33 *= scale;
        }

        public static Matrix Transpose(Matrix m) => new Matrix(m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42, m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44);
        public static void Transpose(ref Matrix m, out Matrix result) => result = Transpose(m);

        public static Matrix Invert(Matrix m)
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
                if (a[p * 4 + c] == 0) return FromArray(new float[16]);
                if (p != c)
                    for (int k = 0; k < 4; k++)
                    {
                        (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
                        (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
                    }
                float d = 1 / a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] *= d; inv[c * 4 + k] *= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    float f = a[r * 4 + c];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return FromArray(inv);
        }

        public static void Invert(ref Matrix m, out Matrix result) => result = Invert(m);

        public static Matrix Multiply(Matrix a, Matrix b) => a * b;
        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) => result = a * b;
        public static Matrix Multiply(Matrix a, float s) => a * s;

        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(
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

        public static Matrix operator *(Matrix a, float s) { var x = a.ToArray(); for (int i = 0; i < 16; i++) x[i] *= s; return FromArray(x); }
        public static Matrix operator +(Matrix a, Matrix b) { var x = a.ToArray(); var y = b.ToArray(); for (int i = 0; i < 16; i++) x[i] += y[i]; return FromArray(x); }
        public static Matrix operator -(Matrix a, Matrix b) { var x = a.ToArray(); var y = b.ToArray(); for (int i = 0; i < 16; i++) x[i] -= y[i]; return FromArray(x); }
        public static Matrix operator -(Matrix a) => a * -1;
        public static bool operator ==(Matrix a, Matrix b) => a.Equals(b);
        public static bool operator !=(Matrix a, Matrix b) => !a.Equals(b);


        public bool Equals(Matrix other)
        {
            var a = ToArray(); var b = other.ToArray();
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }

        public bool EqualsFast(ref Matrix other, float epsilon = 0.0001f)
        {
            var a = ToArray(); var b = other.ToArray();
            for (int i = 0; i < 16; i++) if (Math.Abs(a[i] - b[i]) > epsilon) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix m && Equals(m);
        public override int GetHashCode() { int h = 17; foreach (var x in ToArray()) h = h * 31 + x.GetHashCode(); return h; }
        public override string ToString() => "{ " + string.Join(" ", Array.ConvertAll(ToArray(), x => x.ToString())) + " }";
    }
}
