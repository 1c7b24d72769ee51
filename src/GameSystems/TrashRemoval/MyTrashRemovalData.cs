/*
 * Flag bits selecting which entities trash removal considers, and the operation to apply to them.
 */
using System;
using VRage.Game;

namespace Medieval.GameSystems.TrashRemoval;

[Flags]
public enum MyTrashRemovalFlags
{
    None = 0x00,
    Enabled = 0x01,

    Static = 0x02,
    Dynamic = 0x04,

    Large = 0x08,
    Small = 0x10,

    WithBlockCount = 0x20,

    Stationary = 0x40,
    Moving = 0x80,

    DistanceFurtherFrom = 0x100,
    DistanceModeInverted = 0x200,

    Claimed = 0x400,
    Unclaimed = 0x800,
}

public enum MyTrashRemovalOperation
{
    None,
    Remove,
    Stop,
    /// <summary>
    /// Value 4, not 3, so Remove, Stop and Depower each occupy a distinct bit.
    /// </summary>
    Depower = 4,
}
