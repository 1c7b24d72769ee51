// Stand-in for the engine's VRage.Logging: MyLogExtensions, the static form of MyLog's formatted info, warning and error lines.
namespace VRage.Logging
{
    public static class MyLogExtensions
    {
        public static void Info(MyLog log, string format, params object[] args) => log.Info(format, args);

        public static void Warning(MyLog log, string format, params object[] args) => log.Warning(format, args);

        public static void Error(MyLog log, string format, params object[] args) => log.Error(format, args);
    }
}
