/*
 * Grid destruction helpers. ShouldSpawnFp returns false for every combination of arguments, and
 * HandleDestructionEffects returns without touching the grid or the destroyed blocks.
 */
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;

namespace Medieval.Entities.Components.Grid.Destruction
{
    public static class MyDestructionHelper
    {
        public static bool ShouldSpawnFp(bool includeFixed, int softLimit, bool includeGenerated = false, bool tryNoCollide = false) => false;

        public static void HandleDestructionEffects(MyGridDataComponent gridData, Dictionary<BlockId, MyGridDestructionComponent.DestructionInfo> destroyedBlocks) { }
    }
}
