// Stand-in for the engine's Sandbox.Game.Entities: MyItemsCollector, which finds no collectible items or blocks.
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRageMath;

namespace Sandbox.Game.Entities
{
    public static class MyItemsCollector
    {
        public struct CollectibleInfo
        {
            public long EntityId;
            public MyDefinitionId DefinitionId;
            public int Amount;
        }

        public static List<CollectibleInfo> FindCollectiblesInRadius(Vector3D position, double radius, bool doRaycast = false) => new List<CollectibleInfo>();

        public static bool TryGetAsComponent(MyGridDataComponent gridData, out MyBlock block, bool blockManipulatedEntity = true, Vector3D? hitPosition = null)
        {
            block = null;
            return false;
        }
    }
}
