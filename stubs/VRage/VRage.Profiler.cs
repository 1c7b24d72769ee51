// Stand-in for the engine's VRage.Profiler: the short profiler entry points, which measure nothing.
namespace VRage.Profiler
{
    public static class ProfilerShort
    {
        public static void Begin(string blockName = null, float customValue = 0f, string timeFormat = null) { }
        public static void BeginNextBlock(string blockName) { }
        public static void End(float customValue = 0f, string timeFormat = null) { }
    }
}
