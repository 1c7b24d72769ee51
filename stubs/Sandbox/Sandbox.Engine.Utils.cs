// Stand-in for the engine's Sandbox.Engine.Utils: joining a listed game, which an offline game service cannot do.
using VRage.GameServices;

namespace Sandbox.Engine.Utils
{
    public static class MyJoinGameHelper
    {
        public static void JoinGame(MyGameServerItem server) { }

        public static void JoinGame(IMyLobby lobby, bool isClientHosted = false) { }
    }
}
