// Stand-in for the engine's VRage: MyCompilationSymbols, the build flavour, a release build.
namespace VRage
{
    public static class MyCompilationSymbols
    {
        public static readonly bool IsDebugBuild = false;
    }
}
