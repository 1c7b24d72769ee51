/*
 * Carries network events for a blueprint building group. Client helpers raise reliable server
 * events that advance a layer or cancel the build. The server broadcasts block visibility and
 * physics changes, and building progress, to all clients. Every handler ignores inactive groups.
 * Block ids are grouped by grid so that one event carries all of that grid's blocks.
 */
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game.World;
using System.Collections.Generic;
using VRage.Entity.Block;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
    [StaticEventOwner]
    internal static class MySurvivalBlueprintBuildingGroupSync
    {
        #region Sync Methods

        //send request to server
        [Event, Reliable, Server]
        static void RequestNextLayer_Server(this MySurvivalBlueprintBuildingGroup g, bool skip)
        {
            // Null or inactive groups are ignored, so requests that arrive after the group has
            // finished are harmless.
            if (g == null || !g.Active) return;
            g.NextLayer(skip);
        }

        [Event, Reliable, Server]
        static void RequestCancel_Server(this MySurvivalBlueprintBuildingGroup g)
        {
            // Unlike the next-layer handler, this one has no null check on the group.
            if (!g.Active) return;
            g.Cancel();
        }

        public static void RequestNextLayer(this MySurvivalBlueprintBuildingGroup g, bool skip)
        {
            // The skip flag is forwarded unchanged to NextLayer on the server.
            MyMultiplayer.RaiseEvent(g, _ => RequestNextLayer_Server, skip);
        }

        public static void RequestCancel(this MySurvivalBlueprintBuildingGroup g)
        {
            MyMultiplayer.RaiseEvent(g, _ => RequestCancel_Server);
        }

        [Event, Reliable, Broadcast]
        static void BroadcastShowBlocks_Client(this MySurvivalBlueprintBuildingGroup g, EntityId entityId, List<BlockId> blockIds, bool show)
        {
            if (!g.Active) return;
            // Grids that are not in this group's scene are ignored.
            if (g.Scene.TryGetEntity(entityId, out var entity) == false)
                return;

            var renderComp = entity.Render as VRage.Components.Entity.CubeGrid.MyRenderComponentGrid;
            var physics = entity.Get<VRage.Components.Entity.CubeGrid.MyGridPhysicsShapeComponent>();

            // Visibility and physics are applied independently with the same flag, so a grid that
            // lacks one component still gets the other.
            if (renderComp != null)
            {
                foreach (var blockId in blockIds)
                {
                    renderComp.SetBlockVisibility(blockId, show);
                }
            }

            if (physics != null)
            {
                foreach (var blockId in blockIds)
                {
                    physics.SetBlockEnabled(blockId, show);
                }
            }
        }

        public static void BroadcastShowBlocks(this MySurvivalBlueprintBuildingGroup g, ICollection<MyAbsoluteBlockId> absoluteBlockIds, bool show)
        {
            // Called off the server, this returns without sending anything.
            if (MySession.Static.IsServer == false)
                return;

            // Example: ids (G1,B1), (G1,B2) and (G2,B3) become two events, one for G1 with [B1,B2]
            // and one for G2 with [B3].
            PoolManager.Get(out MyListDictionary<EntityId, BlockId> entitiesBlocks);
            foreach (var id in absoluteBlockIds)
            {
                entitiesBlocks.Add(id.GridId, id.BlockId);
            }

            foreach (var entity in entitiesBlocks)
            {
                EntityId entityId = entity.Key;
                var blockIds = entity.Value;
                MyMultiplayer.RaiseEvent(g, _ => BroadcastShowBlocks_Client, entityId, blockIds, show);
            }

            PoolManager.Return(ref entitiesBlocks);
        }

        /// <summary>
        /// Applies the same grouping locally by calling the client handler directly, with no
        /// network event, so inactive groups are still ignored.
        /// </summary>
        public static void ShowBlocks(this MySurvivalBlueprintBuildingGroup g, ICollection<MyAbsoluteBlockId> absoluteBlockIds, bool show)
        {
            PoolManager.Get(out MyListDictionary<EntityId, BlockId> entitiesBlocks);
            foreach (var id in absoluteBlockIds)
            {
                entitiesBlocks.Add(id.GridId, id.BlockId);
            }

            foreach (var entity in entitiesBlocks)
            {
                EntityId entityId = entity.Key;
                var blockIds = entity.Value;
                BroadcastShowBlocks_Client(g, entityId, blockIds, show);
            }

            PoolManager.Return(ref entitiesBlocks);
        }
        #endregion

        #region Building Progress Sync
        [Event, Reliable, Broadcast]
        public static void BroadcastBuildingProgress_Client(this MySurvivalBlueprintBuildingGroup g, int totalBuiltBlocks, Dictionary<SerializableDefinitionId, int> missingResources)
        {
            if (!g.Active)
                return;
            // Progress is dropped when the group has no resource tracker.
            if (g.Resources == null)
                return;

            g.Resources.Deserialize(totalBuiltBlocks, missingResources);
        }

        public static void BroadcastBuildingProgress(this MySurvivalBlueprintBuildingGroup g)
        {
            // Sends the built-block total and a copy of the missing resources; the pooled copy is
            // returned right after the event is raised.
            int totalBuiltBlocks = g.Resources.TotalBuiltBlocks;

            PoolManager.Get(out Dictionary<SerializableDefinitionId, int> missingResources);
            foreach (var pair in g.Resources.MissingResources)
                missingResources.Add(pair.Key, pair.Value);

            MyMultiplayer.RaiseEvent(g, _ => BroadcastBuildingProgress_Client, totalBuiltBlocks, missingResources);

            PoolManager.Return(ref missingResources);
        }
        #endregion
    }
}
