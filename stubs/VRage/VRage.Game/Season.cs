// Stand-in for the engine's VRage.Game: seasons and times of day as flag masks.
using System;

namespace VRage.Game
{
    [Flags]
    public enum Season
    {
        None = 0,
        Spring = 1,
        Summer = 2,
        Autumn = 4,
        Winter = 8,
    }

    [Flags]
    public enum TimesOfDay
    {
        None = 0,
        Midnight = 1,
        Dawn = 2,
        Morning = 4,
        Noon = 8,
        Afternoon = 16,
        Dusk = 32,
        Evening = 64,
        Night = 128,
    }
}
