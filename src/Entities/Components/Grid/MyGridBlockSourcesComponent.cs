/*
 * Keeps two per-grid maps: which absolute block (grid id plus block id) each block was generated
 * from, and which scene group should hear about structural-state changes of a block. Registering a
 * watcher stores the group and subscribes BlockStateWatcher with the building component, which
 * then forwards each change to the group if it still exists and implements IMyBlockStateWatcher.
 * Unregistering drops the mapping at once but defers the building-component unsubscribe to a
 * scheduled UnregisterWatch callback. Both maps are written to and read from the object builder,
 * and on a grid merge AfterMerge copies the other grid's entries into the surviving grid's
 * component.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Grid;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// The two dependencies match the [Automatic] fields below that the methods call.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_GridBlockSourcesComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    [MyDependency(typeof(MyGridBuildingComponent))]
    public class MyGridBlockSourcesComponent : MyEntityComponent
    {
        // block -> source that generates it
        private readonly Dictionary<BlockId, MyAbsoluteBlockId> m_blockSources = new Dictionary<BlockId, MyAbsoluteBlockId>();
        
        /// <summary>
        /// Block id to the group that receives that block's structural-state changes; filled by
        /// RegisterGroupStateWatcher, Deserialize and AfterMerge.
        /// </summary>
        private readonly Dictionary<BlockId, GroupId> m_blockStateWatcherGroups = new Dictionary<BlockId, GroupId>();
        
        [Automatic]
        private readonly MyGridDataComponent m_gridData;

        [Automatic]
        private readonly MyGridBuildingComponent m_gridBuilding;

        public void SetBlockSource(BlockId blockId, MyAbsoluteBlockId blockSource)
        {
            // Overwrites any source already recorded for the same block.
            m_blockSources[blockId] = blockSource;
        }

        public bool TryGetBlockSource(BlockId blockId, out MyAbsoluteBlockId blockSource)
        {
            // Returns false, with blockSource left at its default, when no source was recorded for
            // the block.
            return m_blockSources.TryGetValue(blockId, out blockSource);
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // AfterMerge is static, so the handler does not capture this instance; it is
            // unsubscribed again in OnBeforeRemovedFromContainer.
            m_gridData.AfterMerge += AfterMerge;
        }

        public override void OnBeforeRemovedFromContainer()
        {
            m_gridData.AfterMerge -= AfterMerge;
            // Unsubscribes the watcher for every block still mapped, then clears the map so no
            // entries outlive the removal.
            foreach (KeyValuePair<BlockId, GroupId> valuePair in m_blockStateWatcherGroups)
                m_gridBuilding.UnregisterFromWatching(valuePair.Key, BlockStateWatcher);

            m_blockStateWatcherGroups.Clear();
            base.OnBeforeRemovedFromContainer();
        }

        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_GridBlockSourcesComponent builderGridBlockSourcesComponent = (MyObjectBuilder_GridBlockSourcesComponent) base.Serialize(copy);
            // Blocks stays null when there are no sources, whereas BlockStateWatchers below always
            // gets a list, possibly empty.
            if(m_blockSources.Count>0)
            {
                builderGridBlockSourcesComponent.Blocks = new List<MyObjectBuilder_GridBlockSourcesComponent.MyBlockReference>(m_blockSources.Count);
                foreach (KeyValuePair<BlockId, MyAbsoluteBlockId> blockSource in m_blockSources)
                {
                    // The absolute id is flattened into source entity id and source block id;
                    // Deserialize recombines them into a MyAbsoluteBlockId.
                    MyObjectBuilder_GridBlockSourcesComponent.MyBlockReference myBlockReference = new MyObjectBuilder_GridBlockSourcesComponent.MyBlockReference()
                    {
                        Id = blockSource.Key.Value,
                        SourceEntityId = blockSource.Value.GridId.Value,
                        SourceBlockId = blockSource.Value.BlockId.Value
                    };
                    builderGridBlockSourcesComponent.Blocks.Add(myBlockReference);
                }
            }
            builderGridBlockSourcesComponent.BlockStateWatchers = new List<MyObjectBuilder_GridBlockSourcesComponent.MyBlockStateWatcher>(m_blockStateWatcherGroups.Count);
            foreach (KeyValuePair<BlockId, GroupId> blockStateWatcherGroup in m_blockStateWatcherGroups)
            {
                MyObjectBuilder_GridBlockSourcesComponent.MyBlockStateWatcher stateWatcher = new MyObjectBuilder_GridBlockSourcesComponent.MyBlockStateWatcher
                {
                    Id = blockStateWatcherGroup.Key.Value,
                    Group = blockStateWatcherGroup.Value.Value
                };
                builderGridBlockSourcesComponent.BlockStateWatchers.Add(stateWatcher);
            }
            return builderGridBlockSourcesComponent;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            MyObjectBuilder_GridBlockSourcesComponent sourcesComponent = (MyObjectBuilder_GridBlockSourcesComponent) builder;
            base.Deserialize(sourcesComponent);
            // Loaded sources are added on top of existing entries; a null list leaves the map as
            // it is.
            if (sourcesComponent.Blocks != null)
            {
                foreach (MyObjectBuilder_GridBlockSourcesComponent.MyBlockReference block in sourcesComponent.Blocks)
                    this.m_blockSources[(BlockId) block.Id] = new MyAbsoluteBlockId((EntityId) block.SourceEntityId, (BlockId) block.SourceBlockId);
            }
            // A null watcher list keeps the current watcher groups; otherwise the map is cleared
            // and each loaded entry is re-registered, which also subscribes it with the building
            // component.
            if (sourcesComponent.BlockStateWatchers == null)
                return;
            m_blockStateWatcherGroups.Clear();
            foreach (MyObjectBuilder_GridBlockSourcesComponent.MyBlockStateWatcher stateWatcher in sourcesComponent.BlockStateWatchers)
                RegisterGroupStateWatcher((BlockId)stateWatcher.Id, (GroupId) stateWatcher.Group);
        }

        /// <summary>
        /// Re-registering a block replaces its group and calls RegisterForWatching again.
        /// </summary>
        public void RegisterGroupStateWatcher(BlockId blockId, GroupId id)
        {
            m_blockStateWatcherGroups[blockId] = id;
            m_gridBuilding.RegisterForWatching(blockId, BlockStateWatcher);
        }

        /// <summary>
        /// Blocks whose building-component unsubscribe is pending until UnregisterWatch runs.
        /// </summary>
        private HashSet<BlockId> m_unregisterFromWatch = new HashSet<BlockId>();
        public void UnregisterGroupStateWatcher(BlockId blockId, GroupId groupId)
        {
            GroupId result;
            // Unknown blocks are ignored; the stored group is removed whatever groupId is passed.
            if (!m_blockStateWatcherGroups.TryGetValue(blockId, out result))
                return;
            m_blockStateWatcherGroups.Remove(blockId);
            // The callback is scheduled only when the pending set goes from empty to non-empty, so
            // three unregisters before it runs share one callback that handles all three ids.
            if (m_unregisterFromWatch.Count == 0)
                AddScheduledCallback(UnregisterWatch, 1);
            m_unregisterFromWatch.Add(blockId);
        }

        [Update(false)]
        private void UnregisterWatch(long deltaFrames)
        {
            foreach (var blockId in m_unregisterFromWatch)
            {
                // If the building entity is gone or closing, the method returns before clearing,
                // leaving the ids in the pending set.
                if(m_gridBuilding?.Entity==null || m_gridBuilding.Entity.MarkedForClose)
                    return;
                m_gridBuilding.UnregisterFromWatching(blockId, BlockStateWatcher);
            }
            m_unregisterFromWatch.Clear();
        }

        /// <summary>
        /// Events for blocks no longer mapped are dropped, which covers the gap between
        /// UnregisterGroupStateWatcher and the deferred unsubscribe; so are groups missing from the
        /// scene or not implementing IMyBlockStateWatcher.
        /// </summary>
        private void BlockStateWatcher(MyGridBuildingComponent buildingComp, BlockId blockId, MyBlockStructuralState structuralState)
        {
            GroupId groupId;
            if (!m_blockStateWatcherGroups.TryGetValue(blockId, out groupId))
                return;
            MyGroup group;
            if (!Scene.TryGetGroup(groupId, out group))
                return;
            (group as IMyBlockStateWatcher)?.OnBlockStateChange(buildingComp, blockId, structuralState);
        }
        
        private static void AfterMerge(
            MyGridDataComponent finalGridData, 
            MyGridDataComponent otherGridData, 
            List<MyBlock> thisBlocks,
            List<MyBlock> otherBlocks)
        {
            // A component is created on the surviving grid when it has none, so the other grid's
            // entries have somewhere to go.
            MyGridBlockSourcesComponent destSource = finalGridData.Entity.Get<MyGridBlockSourcesComponent>() ?? finalGridData.Entity.Components.Add(new MyGridBlockSourcesComponent());
            MyGridBlockSourcesComponent sourcesComponent = otherGridData.Entity.Get<MyGridBlockSourcesComponent>();
            // If the other grid had no component there is nothing to copy.
            if (destSource != null && sourcesComponent != null)
            {
                // The other grid's entries overwrite entries with the same block id.
                foreach (KeyValuePair<BlockId, MyAbsoluteBlockId> blockSource in sourcesComponent.m_blockSources)
                    destSource.m_blockSources[blockSource.Key] = blockSource.Value;
                // Goes through RegisterGroupStateWatcher so the surviving grid's building
                // component also subscribes each copied watcher.
                foreach (KeyValuePair<BlockId, GroupId> blockStateWatcherGroup in sourcesComponent.m_blockStateWatcherGroups)
                    destSource.RegisterGroupStateWatcher(blockStateWatcherGroup.Key, blockStateWatcherGroup.Value);
            }
        }
    }
}
