// Stand-in for the engine's VRage.Library: the environment's millisecond tick count.
using System;

namespace VRage.Library
{
    public static class MyEnvironment
    {
        public static int TickCount => Environment.TickCount;
    }
}
