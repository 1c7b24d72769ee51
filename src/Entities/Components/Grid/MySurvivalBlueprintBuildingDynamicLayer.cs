/*
 * Runs the dynamic-layer phase of building a blueprint in survival. Blocks are staged, which makes
 * them visible and collidable, and are then built in batches, nearest to the builder first. When
 * the session requires resources, each built block costs one construction item. Serialize and
 * Deserialize persist the staged and finished sets, and restored staged blocks wait in a pending
 * list until OnActivate spawns them. Once no staged or pending blocks remain, the next build takes
 * the group's resources, and Finish clones the original grids into the real scene and hands the
 * results to the group.
 */
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.Scene;
using VRageMath;

namespace Medieval.Entities.Components.Grid
{
    public class MySurvivalBlueprintBuildingDynamicLayer
    {
        readonly MySurvivalBlueprintBuildingGroup m_blueprintGroup;
        /// <summary>
        /// Blocks that are visible and waiting to be built; a block leaves this set only when
        /// BuildStagedBlocks moves it into m_finishedBlocks.
        /// </summary>
        readonly HashSet<MyAbsoluteBlockId> m_stagedBlocks = new HashSet<MyAbsoluteBlockId>(MyAbsoluteBlockId.DefaultComparer);
        readonly HashSet<MyAbsoluteBlockId> m_finishedBlocks = new HashSet<MyAbsoluteBlockId>(MyAbsoluteBlockId.DefaultComparer);
        /// <summary>
        /// Staged blocks restored by Deserialize but not yet spawned; it stays null on a fresh
        /// layer and becomes null again once OnActivate consumes it.
        /// </summary>
        private List<MyAbsoluteBlockId> m_blocksToStage;

        MyScene Scene => m_blueprintGroup.Scene;
        /// <summary>
        /// Finished blocks are not counted, so a layer with nothing staged or pending reports done
        /// straight away.
        /// </summary>
        public bool IsDone => m_stagedBlocks.Count == 0 && (m_blocksToStage == null || m_blocksToStage.Count == 0);

        public HashSetReader<MyAbsoluteBlockId> StagedBlocks => m_stagedBlocks;
        public HashSetReader<MyAbsoluteBlockId> FinishedBlocks => m_finishedBlocks;

        public MySurvivalBlueprintBuildingDynamicLayer(MySurvivalBlueprintBuildingGroup blueprintGroup)
        {
            m_blueprintGroup = blueprintGroup ?? throw new ArgumentNullException(nameof(blueprintGroup));
        }

        /// <inheritdoc cref="MySurvivalBlueprintBuildingGroup.Serialize"/>
        public void Serialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
        {
            ob.Stage = MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.DynamicLayer;
            // Each id is written as its raw grid and block values, in hash set enumeration order;
            // finished blocks are written the same way below.
            ob.CurrentLayerStaged = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(StagedBlocks.Count);
            foreach (var index in StagedBlocks)
            {
                var indexOb = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(index.GridId.Value, index.BlockId.Value);
                ob.CurrentLayerStaged.Add(indexOb);
            }

            ob.CurrentLayerFinished = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(FinishedBlocks.Count);
            foreach (var index in FinishedBlocks)
            {
                var indexOb = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(index.GridId.Value, index.BlockId.Value);
                ob.CurrentLayerFinished.Add(indexOb);
            }
        }

        /// <inheritdoc cref="MySurvivalBlueprintBuildingGroup.Deserialize"/>
        public void Deserialize(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus ob)
        {
            // Any status saved under another stage is rejected, so it is never read into this
            // layer.
            if (ob.Stage != MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.DynamicLayer)
                throw new InvalidOperationException("Cannot deserialize to static layer when the blueprint building stage in object builder is not static.");

            // Finished blocks are restored without checking the scene, while staged blocks below
            // are filtered.
            foreach (var indexOb in ob.CurrentLayerFinished)
            {
                var blockId = new MyAbsoluteBlockId((EntityId)indexOb.GridId, (BlockId)indexOb.BlockId);
                m_finishedBlocks.Add(blockId);
            }

            // Staged blocks go into the pending list, not m_stagedBlocks, so they are only made
            // visible and collidable when OnActivate calls Spawn.
            m_blocksToStage = new List<MyAbsoluteBlockId>(ob.CurrentLayerStaged.Count);
            foreach (var indexOb in ob.CurrentLayerStaged)
            {
                var blockId = new MyAbsoluteBlockId((EntityId)indexOb.GridId, (BlockId)indexOb.BlockId);
                // A staged block that no longer resolves in the scene is logged and dropped, so
                // the load does not fail.
                if (blockId.IsInScene(Scene) == false)
                {
                    m_blueprintGroup.GetLogger().Error($"Staged block {blockId} is missing from scene.");
                    continue;
                }

                m_blocksToStage.Add(blockId);
            }
        }

        public void OnActivate()
        {
            // Finished blocks are re-dithered only on an activation that has pending blocks to
            // spawn.
            if (m_blocksToStage == null || m_blocksToStage.Count == 0)
                return;

            Spawn(m_blocksToStage);
            m_blocksToStage.Clear();
            // With the list null, IsDone depends only on m_stagedBlocks from here on.
            m_blocksToStage = null;

            foreach (var finished in m_finishedBlocks)
            {
                finished.GetGridBlock(Scene, out var gridComp, out MyBlock block);
                if (gridComp.Entity.Render is VRage.Components.Entity.CubeGrid.MyRenderComponentGrid renderComp)
                {
                    renderComp.SetBlockVisibility(block.Id, true);
                    // Uses the same 0.3 dithering that BuildStagedBlocks applies to a freshly
                    // built block.
                    renderComp.SetBlockDithering(block.Id, 0.3f);
                }
            }
        }

        /// <summary>
        /// Finished ids are skipped, and adding an id that is already staged does nothing. A block
        /// whose grid cannot be found is still staged, but nothing is shown or enabled for it.
        /// </summary>
        public void Spawn(ICollection<MyAbsoluteBlockId> blocks)
        {
            foreach (var blockIndex in blocks)
            {
                if (!m_finishedBlocks.Contains(blockIndex))
                {
                    m_stagedBlocks.Add(blockIndex);
                    var gridEntity = blockIndex.GetGrid(Scene);

                    if (gridEntity?.Render is VRage.Components.Entity.CubeGrid.MyRenderComponentGrid renderComp)
                        renderComp.SetBlockVisibility(blockIndex.BlockId, true);

                    if (gridEntity == null)
                        continue;

                    var physics = gridEntity.Get<VRage.Components.Entity.CubeGrid.MyGridPhysicsShapeComponent>();
                    physics?.SetBlockEnabled(blockIndex.BlockId, true);
                }
            }
        }

        /// <summary>
        /// Server only. amountPercentage is a fraction of the whole layer (staged plus finished) to
        /// build in this call.
        /// </summary>
        public MySurvivalBlueprintBuildingGroup.BlockBuildingResult BuildStagedBlocks(MyEntity builder, float amountPercentage)
        {
            if (MySession.Static.IsServer == false)
                return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.OnlyServerSideCall;

            // When nothing is left to build, the call only tries to take the group's resources and
            // finish.
            if (IsDone)
            {
                // Building the final block. Necessary to handle it accordingly, because we ignore its resource requirements
                if (m_blueprintGroup.Resources.TryTakeGroupResources(builder) == false)
                    return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.MissingResources;

                Finish();
                return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.Ok;
            }

            PoolManager.Get(out List<MyAbsoluteBlockId> blocksToBuild);

            blocksToBuild.AddRange(m_stagedBlocks);

            Vector3D builderPos = builder.PositionComp.WorldAABB.Center;
            // Orders blocks by squared distance from the centre of the builder's world bounding
            // box to each block's world translation, nearest first.
            Comparison<MyAbsoluteBlockId> comparison = (a, b) =>
            {
                a.GetGridBlock(Scene, out var agrid, out var ab);
                b.GetGridBlock(Scene, out var bgrid, out var bb);

                var apos = agrid.GetBlockWorldMatrix(ab).Translation;
                var bpos = bgrid.GetBlockWorldMatrix(bb).Translation;
                Vector3D.DistanceSquared(ref apos, ref builderPos, out double adist);
                Vector3D.DistanceSquared(ref bpos, ref builderPos, out double bdist);

                return adist.CompareTo(bdist);
            };

            blocksToBuild.Sort(comparison);

            // Example: with 30 staged, 70 finished and 0.05, (100 × 0.05) gives 5 blocks. At 0.001
            // the cast gives 0, and Max raises it to 1. Any count above 30 is clipped to 30.
            int count = Math.Max(1, (int)((m_stagedBlocks.Count + m_finishedBlocks.Count) * amountPercentage));
            count = Math.Min(count, m_stagedBlocks.Count);

            // The sorted list holds every staged block, so trimming keeps the nearest count
            // entries.
            if (count < m_stagedBlocks.Count)
            {
                blocksToBuild.RemoveRange(count, blocksToBuild.Count - count);
            }

            var session = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
            if (session != null && session.BuildingRequiresResources)
            {
                // Construction consumes resources.
                PoolManager.Get(out List<VRage.Game.Entity.MyInventoryBase> inventories);
                inventories.AddRange(builder.Components.GetComponents<VRage.Game.Entity.MyInventoryBase>());

                // Each block pays one required construction item from any of the builder's
                // inventories. A block that cannot be paid for is dropped with RemoveAtFast, which
                // moves the last entry into slot i, so i is not advanced. Items already paid stay
                // removed even if later blocks fail.
                for (int i = 0; i < blocksToBuild.Count;)
                {
                    var blockIndex = blocksToBuild[i];
                    Medieval.GameSystems.Building.MyBlockRequirements.GetRequiredConstructionItem(blockIndex.GetBlock(Scene).DefinitionId, out var item, out _);
                    if (Medieval.GameSystems.Building.MyBlockRequirements.RemoveRequiredItem(inventories, item))
                    {
                        i++;
                        continue;
                    }

                    blocksToBuild.RemoveAtFast(i);
                }

                PoolManager.Return(ref inventories);
            }

            // Reached when no block could be paid for; no state has changed.
            if (blocksToBuild.Count == 0)
            {
                PoolManager.Return(ref blocksToBuild);
                return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.MissingResources;
            }

            for (int i = 0; i < blocksToBuild.Count; i++)
            {
                blocksToBuild[i].GetGridBlock(Scene, out var grid, out var absoluteBlockIndex);
                if (grid.Entity.Render is VRage.Components.Entity.CubeGrid.MyRenderComponentGrid renderComp)
                {
                    renderComp.SetBlockDithering(absoluteBlockIndex.Id, 0.3f);
                }

                // Moving a block from staged to finished is what eventually makes IsDone true.
                m_stagedBlocks.Remove(blocksToBuild[i]);
                m_finishedBlocks.Add(blocksToBuild[i]);

                if (absoluteBlockIndex != null)
                    m_blueprintGroup.Resources.NotifyBlockBuilt(absoluteBlockIndex.DefinitionId);
            }

            // Send building stats every slew
            MySurvivalBlueprintBuildingGroupSync.BroadcastBuildingProgress(m_blueprintGroup);

            PoolManager.Return(ref blocksToBuild);

            // Did we finish now.
            if (IsDone && m_blueprintGroup.Resources.TryTakeGroupResources(builder))
                Finish();

            // Returns Ok even if the layer completed but the group resources could not be taken;
            // the next call then retries them through the IsDone branch.
            return MySurvivalBlueprintBuildingGroup.BlockBuildingResult.Ok;
        }

        /// <summary>
        /// Create static blocks by cloning the blocks that has already been build in the building group, 
        /// and injecting them into the actual scene.
        /// </summary>
        private void SpawnFinalBlocks(ref List<ulong> finishedBlocksIds, ref HashSet<EntityId> finishedEntities)
        {
            // Clones are loaded into the session's real scene, while block and grid positions are
            // read from the group's own Scene.
            var realScene = MySession.Static.Scene;
            PoolManager.Get(out List<MyEntity> loadedEnts);
            foreach (var blockId in m_finishedBlocks)
            {
                // Only finished blocks are listed, remapped through the group's remapper so the
                // ids match the cloned grids.
                ulong blockRemappedId = m_blueprintGroup.RemapperGroups.RemapObject(MyBlock.SceneType, blockId.BlockId.Value);
                finishedBlocksIds.Add(blockRemappedId);
            }

            // Each grid holding a finished or staged block is loaded once; finishedEntities both
            // removes duplicates and reports which grids were cloned.
            foreach (var blockId in m_finishedBlocks.Concat(m_stagedBlocks))
            {
                if (finishedEntities.Contains(blockId.GridId))
                {
                    continue;
                }

                // Grids with no stored original object builder are skipped.
                var ob = m_blueprintGroup.GetOriginalEntityOb(blockId.GridId);
                if (ob == null)
                {
                    continue;
                }

                // Cloning before remapping leaves the stored original unchanged. The clone is
                // placed at the group grid's current world matrix.
                ob = ob.DeepClone();
                ob.Remap(m_blueprintGroup.RemapperGroups);
                MyPositionAndOrientation? posAndOrientationOb = new MyPositionAndOrientation(blockId.GetGrid(Scene).WorldMatrix);
                ob.PositionAndOrientation = posAndOrientationOb;

                MyEntity loaded = realScene.LoadEntity(ob);
                loadedEnts.Add(loaded);
                finishedEntities.Add(blockId.GridId);
            }

            // Voxel support and immediate replication run after all grids are loaded, and only for
            // entities that have both components.
            foreach (var ent in loadedEnts)
            {
                if (ent.Components.TryGet<Sandbox.Game.EntityComponents.Grid.MyGridVoxelSupportComponent>(out var voxelSupportComp) &&
                    ent.Components.TryGet<VRage.Components.Entity.CubeGrid.MyGridDataComponent>(out var gridComp))
                {
                    voxelSupportComp.UpdateVoxelSupport(gridComp.WorldBoundingBox);
                    MyMultiplayer.ReplicateImmediately(ent, m_blueprintGroup);
                }
            }
            PoolManager.Return(ref loadedEnts);
        }

        /// <summary>
        /// Both pooled collections are returned right after the group's Finish call, so they are
        /// valid only during that call.
        /// </summary>
        public void Finish(bool isCancelled = false)
        {
            PoolManager.Get(out List<ulong> finishedBlocksIds);
            PoolManager.Get(out HashSet<EntityId> finishedEntities);

            SpawnFinalBlocks(ref finishedBlocksIds, ref finishedEntities);

            m_blueprintGroup.Finish(finishedBlocksIds, finishedEntities, isCancelled);

            PoolManager.Return(ref finishedBlocksIds);
            PoolManager.Return(ref finishedEntities);
        }

        public override string ToString()
        {
            int staged = StagedBlocks.Count;
            int finished = FinishedBlocks.Count;
            // Example output for 3 staged and 7 finished blocks: "Blueprint Dynamic Layer
            // (staged/finished 3/7)".
            return $"Blueprint Dynamic Layer (staged/finished {staged}/{finished})";
        }
    }
}
