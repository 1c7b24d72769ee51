// Stand-in for the engine's VRage.Utils: MyPerformanceCounter's switch for logging loaded files, kept as set.
namespace VRage.Utils
{
    public static class MyPerformanceCounter
    {
        public static bool LogFiles;
    }
}
