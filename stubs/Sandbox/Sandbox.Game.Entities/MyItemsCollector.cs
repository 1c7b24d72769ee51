// Stand-in for the engine's Sandbox.Game.Entities: MyItemsCollector, which finds the floating objects (their items and amounts) in a radius, and the block of a grid that a hit position lies in.
using System.Collections.Generic;
using System.Linq;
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

        public static List<CollectibleInfo> FindCollectiblesInRadius(Vector3D position, double radius, bool doRaycast = false)
        {
            var sphere = new BoundingSphereD(position, radius);
            return MyEntities.GetEntitiesInSphere(ref sphere).OfType<MyFloatingObject>().Where(floating => floating.Item != null && !floating.MarkedForClose)
                .Select(floating => new CollectibleInfo { EntityId = floating.EntityId, DefinitionId = floating.Item.DefinitionId, Amount = floating.Item.Amount }).ToList();
        }

        // A grid of one block is that block; otherwise the block whose bounds hold the hit position.
        public static bool TryGetAsComponent(MyGridDataComponent gridData, out MyBlock block, bool blockManipulatedEntity = true, Vector3D? hitPosition = null)
        {
            block = gridData.BlockCount == 1 ? gridData.Blocks.First()
                : hitPosition is Vector3D hit ? gridData.Blocks.FirstOrDefault(b => gridData.GetBlockWorldBounds(b).Contains(ref hit) != ContainmentType.Disjoint) : null;
            return block != null;
        }
    }
}
