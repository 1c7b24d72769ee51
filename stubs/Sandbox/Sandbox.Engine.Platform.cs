// Stand-in for the engine's Sandbox.Engine.Platform: what kind of program runs (a client, never a dedicated server).
namespace Sandbox.Engine.Platform
{
    public static class Game
    {
        public static bool IsDedicated => false;
    }
}
