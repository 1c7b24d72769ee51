// Stand-in for the engine's VRageMath: scalar math helpers (constants, clamping, interpolation, angles, logarithms).
using System;

namespace VRageMath
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);
        public const float E = (float)Math.E;

        public static float ToRadians(float degrees) => degrees * (Pi / 180f);
        public static double ToRadians(double degrees) => degrees * (Math.PI / 180);
        public static float ToDegrees(float radians) => radians * (180f / Pi);
        public static double ToDegrees(double radians) => radians * (180 / Math.PI);

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static float Saturate(float value) => Clamp(value, 0f, 1f);
        public static double Saturate(double value) => Clamp(value, 0.0, 1.0);

        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static double Max(double a, double b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static double Min(double a, double b) => Math.Min(a, b);

        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static double Lerp(double a, double b, double t) => a + (b - a) * t;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => Vector2.Lerp(a, b, t);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => Vector3.Lerp(a, b, t);
        public static Vector3D Lerp(Vector3D a, Vector3D b, double t) => Vector3D.Lerp(a, b, t);
        public static Vector4 Lerp(Vector4 a, Vector4 b, float t) => Vector4.Lerp(a, b, t);
        public static float SCurve3(float t) => t * t * (3 - 2 * t);
        public static double SCurve3(double t) => t * t * (3 - 2 * t);
        public static float SmoothStep(float a, float b, float t) => Lerp(a, b, SCurve3(Saturate(t)));

        public static bool IsValid(float f) => !float.IsNaN(f) && !float.IsInfinity(f);
        public static bool IsValid(double f) => !double.IsNaN(f) && !double.IsInfinity(f);
        public static bool IsValid(Vector3 v) => v.IsValid();
        public static bool IsValid(Vector3D v) => v.IsValid();
        public static bool IsZero(float f, float epsilon = 1e-6f) => Math.Abs(f) < epsilon;
        public static bool IsZero(double f, double epsilon = 1e-6) => Math.Abs(f) < epsilon;

        public static int Pow2(int n) => 1 << n;
        public static int Log2(int n) => Log2Floor(n);
        public static int Log2Floor(int n) { int r = 0; while ((n >>= 1) > 0) r++; return r; }
        public static int Log2Ceiling(int n) { int f = Log2Floor(n); return (1 << f) < n ? f + 1 : f; }
        public static bool IsPowerOfTwo(int n) => n > 0 && (n & (n - 1)) == 0;

        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, TwoPi);
            if (angle <= -Pi) angle += TwoPi; else if (angle > Pi) angle -= TwoPi;
            return angle;
        }
    }

    public static class MyMath
    {
        public static float Clamp(float value, float min, float max) => MathHelper.Clamp(value, min, max);
        public static double Clamp(double value, double min, double max) => MathHelper.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => MathHelper.Clamp(value, min, max);
        /// <summary>
        /// This stub gives the exact Math.Sin value. VRageMath's FastSin reads from a precomputed
        /// table instead, so results can differ slightly from the real library.
        /// </summary>
        public static float FastSin(float angle) => (float)Math.Sin(angle);
        /// <summary>
        /// This stub gives the exact Math.Cos value. VRageMath's table-based FastCos can give
        /// slightly different results.
        /// </summary>
        public static float FastCos(float angle) => (float)Math.Cos(angle);
    }
}
