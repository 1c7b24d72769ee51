/*
 * Reachability flags that can be combined.
 */
using System;

namespace Medieval.GameSystems
{
    [Flags]
    public enum MyReachabilityState
    {
        Passable = 1,
        BlockedByEnvironment = 2,
        BlockedByEnemy = 4,
        OutOfRange = 8,
        AvailableForTravel = 16,
        QueuedForCalculation = 32,

        /// <summary>
        /// Zero, with no flag set, so not even Passable.
        /// </summary>
        Blocked = 0,
    }
}
