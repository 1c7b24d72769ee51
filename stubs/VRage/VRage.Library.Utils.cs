// Stand-in for the engine's VRage.Library.Utils: easing curves that blend two values.
using System;

namespace VRage.Library.Utils
{
    public enum InterpolationMethod
    {
        Linear,
        Quadratic,
        Cubic,
        Cubic_Out,
        Cubic_InOut,
        InOutCircular,
        Soft,
    }

    public sealed class MySimpleTestTimer : IDisposable
    {
        private readonly System.Diagnostics.Stopwatch m_watch = System.Diagnostics.Stopwatch.StartNew();

        public MySimpleTestTimer(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// This stub only stops its stopwatch when disposed and reports nothing, whereas VRage's
        /// timer writes its name and the elapsed milliseconds to the default log.
        /// </summary>
        public void Dispose() => m_watch.Stop();
    }

    public static class InterpolationEquationsF
    {
        public static float Interpolate(InterpolationMethod method, float from, float to, float amount, Func<float, float> customEase = null)
        {
            var t = Math.Max(0f, Math.Min(1f, amount));
            return from + (to - from) * (customEase != null ? customEase(t) : Ease(method, t));
        }

        public static float Interpolate(InterpolationMethod method, float time, float from, float to, float duration)
        {
            var t = duration != 0f ? Math.Max(0f, time / duration) : 1f;
            return from + (to - from) * Ease(method, t);
        }

        private static float Ease(InterpolationMethod method, float t)
        {
            switch (method)
            {
                case InterpolationMethod.Quadratic:
                    return t * t;
                case InterpolationMethod.Cubic:
                    return t * t * t;
                case InterpolationMethod.Cubic_Out:
                    return 1 - (1 - t) * (1 - t) * (1 - t);
                case InterpolationMethod.Cubic_InOut:
                    return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                case InterpolationMethod.InOutCircular:
                    return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1) / 2;
                case InterpolationMethod.Soft:
                    return t * t * (3 - 2 * t);
                default:
                    return t;
            }
        }
    }
}
