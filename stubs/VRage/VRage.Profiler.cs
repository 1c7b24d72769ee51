// Stand-in for the engine's VRage.Profiler: profiler blocks that are opened and closed; nothing is measured.
namespace VRage.Profiler
{
    public static class ProfilerShort
    {
        public static void Begin(string blockName = null) { }

        public static void BeginNextBlock(string blockName) { }

        public static void End(float customValue = 0f, string customValueFormat = null) { }
    }
}
