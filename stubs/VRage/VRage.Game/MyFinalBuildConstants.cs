// Stand-in for the engine's VRage.Game: the build's version constants.
using System;
using System.Text;

namespace VRage.Game
{
    public static class MyFinalBuildConstants
    {
        public static Version GAME_VERSION = new Version(0, 7, 2, 0);
        public static StringBuilder GAME_VERSION_STRINGBUILDER = new StringBuilder(GAME_VERSION.ToString());
    }
}
