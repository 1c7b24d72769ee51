using System;

namespace Medieval.GameSystems.Tools;

// Flags used to represent the different cardinal directions.
[Flags]
public enum CardinalDirections
{
    /// <summary>
    /// Diagonals are pairs of bits. For example, NorthEast is 0x01 | 0x02 = 0x03 and SouthWest is
    /// 0x04 | 0x08 = 0x0C.
    /// </summary>
    None = 0x00,
    North = 0x01,
    East = 0x02,
    South = 0x04,
    West = 0x08,
    NorthEast = North | East,
    SouthEast = South | East,
    SouthWest = South | West,
    NorthWest = North | West
}
