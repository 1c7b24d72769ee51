/*
 * Flags for the land a region holds; values combine, and zero means none.
 */
using System;

namespace Medieval.GUI.Ingame.Map.RenderLayers;

[Flags]
public enum RegionState
{
    ContainsNoLand = 0,
    ContainsPlayerLand = 1,
    ContainsEnemyLand = 2,
    ContainsAllyLand = 4,
}
