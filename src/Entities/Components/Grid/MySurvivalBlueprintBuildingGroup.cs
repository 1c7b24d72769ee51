/*
 * Coordinates survival construction of a blueprint spread over the grids in Components, each
 * holding a MySurvivalBlueprintBuildingComponent. On the server, NextLayer first stages blocks
 * that partly touch voxels as a static layer and marks blocks fully inside voxels as finished. It
 * then keeps growing new static layers from the neighbours of finished blocks, capped by altitude
 * and flood-filled sideways. When no static candidates remain, every unfinished block goes into a
 * single dynamic layer, and Finish loads the original groups and closes the blueprint entities.
 * Build forwards builder work to the active layer, block-state notifications tell the static layer
 * when a block is built, and Serialize/Deserialize carry the stage, finished set, resources and id
 * remapper, while clients only keep staged ids to show on activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Medieval.Entities.Block;
using Medieval.Entities.Components.Blocks;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.World;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Components.Entity.CubeGrid;
using VRage.Entities.Gravity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Voxels;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRageMath;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Profiler;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
    [MyGroup(typeof(MyObjectBuilder_SurvivalBlueprintBuildingGroup), true, Flags = GroupFlags.Contextual | GroupFlags.Global)]
    public class MySurvivalBlueprintBuildingGroup : MyComponentGroup<MySurvivalBlueprintBuildingComponent>, IMyBlockStateWatcher {
        /// <summary>
        /// Outcome of Build: OnlyServerSideCall off the server, NothingToBuild when neither layer
        /// is active, otherwise whatever the active layer returns.
        /// </summary>
        public enum BlockBuildingResult {
            Ok, MissingResources, NothingToBuild, OnlyServerSideCall,
        }

        /// <summary>
        /// isCancelled is true only when Finish runs through Cancel.
        /// </summary>
        public delegate void BlueprintLayerFinished(MySurvivalBlueprintBuildingGroup group, bool isCancelled);

        /// <summary>
        /// isSkipped is passed through unchanged from the NextLayer argument.
        /// </summary>
        public delegate void BlueprintLayerProgressed(MySurvivalBlueprintBuildingGroup group, bool isSkipped);

        /// <summary>
        /// Blocks done in earlier stages: blocks found inside voxels, plus every finished,
        /// construction and staged block of each static layer that was advanced past. It is the
        /// frontier new static layers grow from, and it excludes blocks from every later layer.
        /// </summary>
        private readonly HashSet<MyAbsoluteBlockId> m_finishedBlocks = new HashSet<MyAbsoluteBlockId>();

        /// <summary>
        /// Static layer; AdvanceToDynamicLayer sets it to null before the dynamic layer is created.
        /// </summary>
        private MySurvivalBlueprintBuildingLayer m_currentLayer;
        private MySurvivalBlueprintBuildingDynamicLayer m_currentDynamicLayer;

        /// <summary>
        /// Resolved through the scene on every access by BlueprintControlBlock.
        /// </summary>
        private EntityId m_controlBlockId;
        /// <summary>
        /// Stays Vector3.Up unless ComputeWorldUpVector finds non-zero gravity at a component's
        /// position.
        /// </summary>
        private Vector3 m_upVector = Vector3.Up;

        /// <summary>
        /// Snapshots kept as stored: Finish loads remapped clones of the groups, and OnActivate
        /// builds Resources from both lists when none was deserialized.
        /// </summary>
        private List<MyObjectBuilder_EntityBase> m_originalEntities = new List<MyObjectBuilder_EntityBase>();
        private List<MyObjectBuilder_Group> m_originalGroups = new List<MyObjectBuilder_Group>();
        private long? m_ownerIdentityId;

        public static event BlueprintLayerProgressed OnLayerProgressed;
        public static event BlueprintLayerFinished OnBlueprintCompleted;

        /// <summary>
        /// Null when no owner id was deserialized; otherwise the identity is looked up by id on
        /// each access.
        /// </summary>
        public MyIdentity Owner
        {
            get
            {
                if (!m_ownerIdentityId.HasValue)
                    return null;

                return m_ownerIdentityId == null ? null : MyIdentities.Static.GetIdentity(m_ownerIdentityId.Value);
            }
        }

        public MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor Descriptor { get; private set; }

        public MyRemapperEditable RemapperGroups { get; private set; }

        public MyBlueprintBuildingResources Resources { get; private set; }

        /// <summary>
        /// Null when the control block entity is not currently in the scene.
        /// </summary>
        public MyBlueprintControlBlockComponent BlueprintControlBlock
        {
            get
            {
                MyEntity entity;
                return Scene.TryGetEntity(m_controlBlockId, out entity) ? entity.Get<MyBlueprintControlBlockComponent>() : null;
            }
        }

        /// <summary>
        /// The active layers' finished blocks are added separately because they only move into
        /// m_finishedBlocks when a static layer is advanced; each Count() enumerates the layer's
        /// sequence again.
        /// </summary>
        public int FinishedBlockCount => m_finishedBlocks.Count
            + (m_currentDynamicLayer?.FinishedBlocks.Count() ?? 0)
            + (m_currentLayer?.FinishedBlocks.Count() ?? 0);

        /// <summary>
        /// Lazy sequence: the static layer's staged blocks, then its construction blocks, then the
        /// dynamic layer's staged blocks. It is empty when no layer is active.
        /// </summary>
        public IEnumerable<MyAbsoluteBlockId> CurrentUnfinishedBlocks
        {
            get
            {
                if (m_currentLayer != null) {
                    foreach (var b in m_currentLayer.StagedBlocks)
                        yield return b;
                    foreach (var b in m_currentLayer.ConstructionBlocks)
                        yield return b;
                }

                if (m_currentDynamicLayer != null) {
                    foreach (var b in m_currentDynamicLayer.StagedBlocks)
                        yield return b;
                }
            }
        }

        /// <summary>
        /// The dynamic layer counts as having staged blocks whenever it exists, whatever its actual
        /// contents.
        /// </summary>
        public bool HasStagedBlocks
        {
            get
            {
                return m_currentLayer?.StagedBlocks.Count > 0 || m_currentDynamicLayer != null;
            }
        }

        /// <summary>
        /// Null during the dynamic stage and before the first layer, because only the static layer
        /// is read.
        /// </summary>
        public IEnumerable<MyAbsoluteBlockId> CurrentStagedBlocks => m_currentLayer?.StagedBlocks;

        /// <summary>
        /// Client only: staged block ids read in Deserialize and shown once, then cleared, in
        /// OnActivate.
        /// </summary>
        private List<MyAbsoluteBlockId> m_clientSideDeferredBlockStaging = null;

        /// <summary>
        /// Server-only state machine, meant to be called again whenever the current layer may be
        /// complete. Each call either bootstraps the first layer, keeps waiting, advances to the
        /// next static layer, switches to the dynamic layer, or finishes the blueprint.
        /// </summary>
        public void NextLayer(bool isSkipped) {
            if (!MySession.Static.IsServer)
                return;

            // No layer yet: the up vector must be computed before the static layer is constructed,
            // because its constructor takes m_upVector. Physics is switched off before staging
            // starts. The bootstrap path raises no OnLayerProgressed.
            if (m_currentLayer == null && m_currentDynamicLayer == null) {
                // First layer, bootstrap using layer validation.
                ComputeWorldUpVector();
                DisableAllBlueprintPhysics();
                if (CreateVoxelSupportedLayer())
                    return;

                // The voxel layer had no anchors, so building goes straight to the dynamic stage;
                // the result is not checked here.
                AdvanceToDynamicLayer();
                return;
            }

            // Needs to build the current layer?
            if (m_currentLayer != null) {
                // Construction blocks do not hold the layer back; only blocks still staged do.
                if (m_currentLayer.StagedBlocks.Count > 0)
                    return; // Still needs to build.

                // Only a static layer that was actually replaced raises progress; when no
                // candidates are found, control falls through to the dynamic stage.
                if (AdvanceStaticBuildingLayer()) {
                    OnLayerProgressed?.Invoke(this, isSkipped);
                    return;
                }
            }

            // If we reached this part, we don't have any static blocks to build
            if (AdvanceToDynamicLayer()) {
                // AdvanceToDynamicLayer returns false when a dynamic layer already exists or
                // nothing is left unfinished, so either case ends in Finish.
                OnLayerProgressed?.Invoke(this, isSkipped);
                return;
            }

            // Done?
            Finish();
        }

        /// <summary>
        /// Server only. The static layer builds without using efficiency, while the dynamic layer
        /// gets efficiency mapped into the range 0.1 to 1.
        /// </summary>
        public BlockBuildingResult Build(MyEntity builder, float efficiency)
        {
            if (!Sync.IsServer)
                return BlockBuildingResult.OnlyServerSideCall;

            if (m_currentLayer != null)
                return m_currentLayer.BuildStagedBlocks(builder);

            if (m_currentDynamicLayer != null) {
                // slow it down more because we don't scale velocity down here
                float relative_b = MathHelper.Clamp(efficiency / (efficiency + 5000f), 0.1f, 1f);
                return m_currentDynamicLayer.BuildStagedBlocks(builder, relative_b);
            }

            return BlockBuildingResult.NothingToBuild;
        }

        /// <summary>
        /// Server only. The original groups are loaded and replicated before the blueprint entities
        /// are closed. When both optional collections are given, each listed entity (remapped to
        /// its spawned id) keeps only the blocks whose ids appear in finishedBlockIds. Completion
        /// is then broadcast and OnBlueprintCompleted is raised.
        /// </summary>
        internal void Finish(List<ulong> finishedBlockIds = null, HashSet<EntityId> finishedEntities = null, bool isCancelled = false)
        {
            if (!MySession.Static.IsServer)
                return;

            // For all the original entities, just spawn them on the scene. They will connect one to the other on their own.
            foreach (var ob in m_originalGroups.DeepClone()) {
                var ob2 = ob as IMyRemappable;
                // Group builders that implement IMyRemappable get their ids translated through the
                // same remapper that later maps finishedEntities.
                ob2?.Remap(RemapperGroups);
                // LoadGroup can return null; only loaded groups are replicated.
                var gr = Scene.LoadGroup(ob, false);
                if (gr != null)
                    MyMultiplayer.ReplicateImmediately(gr, this);
            }

            // Destroy myself.
            foreach (var building in Components) {
                // Closes every blueprint grid entity in the group.
                building.Entity.Close();
            }

            if (finishedBlockIds != null && finishedEntities != null) {
                ProfilerShort.Begin("BlueprintBuildingGroup - Finish.RemoveNotComplete");
                foreach (var entityId in finishedEntities) {
                    var remappedEntityId = (EntityId)RemapperGroups.RemapEntityId(entityId.Value);
                    // Entities that cannot be found after remapping are skipped, and their ids in
                    // finishedBlockIds stay in the list.
                    if (Scene.TryGetEntity(remappedEntityId, out var entity)) {
                        var gridData = entity.Get<MyGridDataComponent>();
                        var gridConnectivity = entity.Get<MyGridConnectivityComponent>();
                        // Every block starts as a removal candidate; blocks matched below are
                        // spared.
                        var removeBlocks = new HashSet<MyBlock>(gridData.Blocks);
                        gridConnectivity.SuspendSplitDetection();
                        // Iterates backwards because matched ids are removed from the list, so
                        // each id is claimed by the first grid that contains it. For example,
                        // blocks {1,2,3} with list [2,3,9] keep 2 and 3, remove block 1, and leave
                        // [9] for later entities.
                        for (var i = finishedBlockIds.Count - 1; i >= 0; i--) {
                            var block = gridData.GetBlock((BlockId)finishedBlockIds[i]);
                            if (block != null) {
                                removeBlocks.Remove(block);
                                finishedBlockIds.Remove(finishedBlockIds[i]);
                            }
                        }

                        foreach (var block in removeBlocks) {
                            // Removals happen while split detection is suspended and are followed
                            // by a single resume.
                            gridData.RemoveBlock(block, true);
                        }

                        gridConnectivity.ResumeSplitDetection();
                    }
                }

                ProfilerShort.End();
            }

            MySurvivalBlueprintBuildingGroupSync.BroadcastBuildingProgress(this);
            OnBlueprintCompleted?.Invoke(this, isCancelled);
        }

        /// <summary>
        /// Server only. With a dynamic layer active, cancellation is handed to that layer and the
        /// group's Finish is not called here. Otherwise the group finishes with isCancelled true,
        /// which still loads the original groups.
        /// </summary>
        public void Cancel()
        {
            if (!MySession.Static.IsServer)
                return;

            if (m_currentDynamicLayer != null) {
                m_currentDynamicLayer.Finish(true);
                return;
            }
            Finish(isCancelled: true);
        }

        internal MyObjectBuilder_EntityBase GetOriginalEntityOb(EntityId gridId)
        {
            // Returns null when no stored entity has that id.
            return m_originalEntities.FirstOrDefault(x => (EntityId)x.EntityId == gridId);
        }

        /// <summary>
        /// Only the static layer reports requirements; with no static layer the method returns
        /// false and isLargeMode stays false.
        /// </summary>
        public bool TryGetCurrentRequiredResources(Dictionary<MyDefinitionId, int> requiredItems, out bool isLargeMode)
        {
            isLargeMode = false;

            if (m_currentLayer == null)
                return false;

            return m_currentLayer.TryGetRequiredResources(requiredItems, out isLargeMode);
        }

        /// <summary>
        /// Restores the persisted state. The remapper is rebuilt only from saved state; OnActivate
        /// creates an empty one on the server otherwise. With no building status, no layers or
        /// Resources are restored here and OnActivate sets them up.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_Group groupData)
        {
            var ob = (MyObjectBuilder_SurvivalBlueprintBuildingGroup)groupData;
            base.Deserialize(ob);

            m_originalEntities = ob.OriginalEntities;
            m_originalGroups = ob.OriginalGroups;
            m_controlBlockId = ob.ControlBlockId;
            m_ownerIdentityId = ob.OwnerIdentityId;
            Descriptor = ob.Descriptor;
            if (ob.RemapperState != null) {
                RemapperGroups = new MyRemapperEditable(Scene.IdAllocator);
                RemapperGroups.Deserialize(ob.RemapperState);
            }

            var status = ob.BuildingStatus;
            if (status == null)
                return;

            // Must run before the static layer below is constructed with m_upVector.
            ComputeWorldUpVector();

            // Only the server rebuilds the active layer; Finalizing leaves both layers null.
            if (MySession.Static.IsServer)
                switch (status.Stage) {
                    case MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.Finalizing:
                        break;
                    case MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.StaticLayer:
                        m_currentLayer = new MySurvivalBlueprintBuildingLayer(this, m_upVector);
                        m_currentLayer.Deserialize(status);
                        break;
                    case MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.DynamicLayer:
                        m_currentDynamicLayer = new MySurvivalBlueprintBuildingDynamicLayer(this);
                        m_currentDynamicLayer.Deserialize(status);
                        break;
                    default:
                        // Any unrecognised stage value makes deserialization fail.
                        throw new ArgumentOutOfRangeException();
                }

            Resources = new MyBlueprintBuildingResources();
            Resources.Deserialize(status);

            // The server restores the finished set, while the client only records the staged ids
            // for OnActivate to display.
            if (MySession.Static.IsServer) {
                m_finishedBlocks.Clear();
                foreach (var absoluteBlockId in status.Finished) {
                    var blockAbsId = new MyAbsoluteBlockId(absoluteBlockId.GridId, absoluteBlockId.BlockId);
                    m_finishedBlocks.Add(blockAbsId);
                }
            }
            else {
                m_clientSideDeferredBlockStaging = new List<MyAbsoluteBlockId>(status.CurrentLayerStaged.Count);
                foreach (var stagedBlock in status.CurrentLayerStaged) {
                    m_clientSideDeferredBlockStaging.Add(new MyAbsoluteBlockId(stagedBlock.GridId, stagedBlock.BlockId));
                }
            }
        }

        /// <summary>
        /// The status stage comes from the first layer that is still not done, checking the dynamic
        /// layer before the static one; if neither qualifies, Finalizing is written. The finished
        /// set and resources are written in every case.
        /// </summary>
        public override MyObjectBuilder_Group Serialize()
        {
            var ob = (MyObjectBuilder_SurvivalBlueprintBuildingGroup)base.Serialize();
            ob.OriginalEntities = new MySerializableList<MyObjectBuilder_EntityBase>(m_originalEntities);
            ob.OriginalGroups = new MySerializableList<MyObjectBuilder_Group>(m_originalGroups);
            ob.Descriptor = Descriptor;
            ob.ControlBlockId = m_controlBlockId;
            ob.RemapperState = RemapperGroups?.Serialize();
            ob.OwnerIdentityId = m_ownerIdentityId;

            var status = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStatus();
            ob.BuildingStatus = status;

            if (m_currentDynamicLayer != null && !m_currentDynamicLayer.IsDone) {
                m_currentDynamicLayer.Serialize(status);
            }
            else if (m_currentLayer != null && !m_currentLayer.IsDone) {
                m_currentLayer.Serialize(status);
            }
            else {
                status.Stage = MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintBuildingStage.Finalizing;
            }

            status.Finished = new MySerializableList<MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId>(m_finishedBlocks.Count);
            foreach (var finishedBlock in m_finishedBlocks) {
                var entry = new MyObjectBuilder_SurvivalBlueprintBuildingGroup.AbsoluteBlockId(finishedBlock.GridId.Value, finishedBlock.BlockId.Value);
                status.Finished.Add(entry);
            }

            Resources.Serialize(status);

            return ob;
        }

        /// <summary>
        /// The server binds the control block to this group, then both sides make sure Resources
        /// exists and blueprint physics is off. The server then either starts layering or
        /// reactivates the restored layers, and the client displays the staged blocks it deferred.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            var control = BlueprintControlBlock;
            if (control != null && MySession.Static.IsServer) {
                control.Group = this;
            }

            if (Resources == null)
                Resources = new MyBlueprintBuildingResources(m_originalEntities, m_originalGroups);

            // Make sure this entity doesn't flood the fixed simulation every frame
            DisableAllBlueprintPhysics();
            if (MySession.Static.IsServer) {
                if (RemapperGroups == null)
                    RemapperGroups = new MyRemapperEditable(Scene.IdAllocator);

                // NextLayer runs only when neither layer is active and unfinished, and the early
                // return skips the layer OnActivate calls below.
                if (m_currentLayer == null || m_currentLayer.IsDone)
                    if (m_currentDynamicLayer == null || m_currentDynamicLayer.IsDone) {
                        NextLayer(false);
                        // Unlikely, but this can happen.
                        return;
                    }

                m_currentLayer?.OnActivate();
                m_currentDynamicLayer?.OnActivate();
            }
            else {
                // Shown once; clearing the list keeps a later activation from showing the same
                // blocks again.
                if (m_clientSideDeferredBlockStaging != null) {
                    MySurvivalBlueprintBuildingGroupSync.ShowBlocks(this, m_clientSideDeferredBlockStaging, true);
                    m_clientSideDeferredBlockStaging = null;
                }
            }
        }

        /// <summary>
        /// The first component whose position has non-zero gravity sets the up vector, and the loop
        /// stops there. For example, gravity (0,-9.81,0) gives up (0,1,0). If none has gravity, the
        /// previous value is kept.
        /// </summary>
        private void ComputeWorldUpVector()
        {
            foreach (var buildingComp in Components) {
                var gravity = MyGravityProviderSystem.CalculateTotalGravityInPoint(buildingComp.Entity.PositionComp.GetPosition());
                if (gravity.LengthSquared() > 0) {
                    m_upVector = Vector3.Normalize(-gravity);
                    break;
                }
            }
        }

        /// <summary>
        /// Disables the physics shape of every block in every component, skipping components that
        /// have no block list or no MyGridPhysicsShapeComponent.
        /// </summary>
        private void DisableAllBlueprintPhysics()
        {
            foreach (var comp in Components) {
                if (comp?.GridData?.Blocks == null)
                    continue;

                var phys = comp?.Entity?.Get<MyGridPhysicsShapeComponent>();
                if (phys == null)
                    continue;

                foreach (var block in comp.GridData.Blocks) {
                    if (block == null)
                        continue;
                    phys.SetBlockEnabled(block.Id, false);
                }
            }
        }

        /// <summary>
        /// Always replaces the static layer, even when it ends up empty. Partial voxel contact
        /// becomes a staged anchor, Inside is marked finished at once, generated blocks and other
        /// results are ignored. Returns true only when there is at least one anchor.
        /// </summary>
        private bool CreateVoxelSupportedLayer()
        {
            m_currentLayer = new MySurvivalBlueprintBuildingLayer(this, m_upVector);

            var staticAnchor = new List<MyAbsoluteBlockId>();

            // First, create a static layer from all blocks that are touchable by the voxels.
            foreach (var comp in Components) {
                foreach (var list in comp.VoxelSupport.SupportedBlockIds) {
                    if (comp.GridData.GetBlock(list.Key) is MyGeneratedBlock)
                        continue;

                    // Partial have to be supported by layers.
                    if (list.Value == MyGridBlueprintVoxelSupportComponent.VoxelTestResult.Partial) {
                        staticAnchor.Add(new MyAbsoluteBlockId(comp.GridData, comp.GridData.GetBlock(list.Key)));
                    }
                    //Inside is mark as done, they must not be supposted from below, they may be powered by an engine.
                    else if (list.Value == MyGridBlueprintVoxelSupportComponent.VoxelTestResult.Inside) {
                        m_finishedBlocks.Add(new MyAbsoluteBlockId(comp.Entity.EntityId, list.Key));
                    }
                }
            }

            // Spawned even when the list is empty; NextLayer then moves on to the dynamic layer.
            m_currentLayer.Spawn(staticAnchor);

            return staticAnchor.Count > 0;
        }

        /// <summary>
        /// Server only; throws if no static layer exists. It hides the layer's blocks on clients
        /// and folds its finished, construction and staged blocks into m_finishedBlocks, removing
        /// the staged ones from their grids. It then picks candidates under the old layer's
        /// altitude cap, or without a cap if none qualify, flood-fills them sideways and spawns
        /// them as the new layer.
        /// </summary>
        private bool AdvanceStaticBuildingLayer()
        {
            if (!MySession.Static.IsServer)
                return false; // We cannot advance layers in the client.

            if (m_currentLayer == null)
                throw new InvalidOperationException("Cannot advance the layer, there is no layer yet!");

            PoolManager.Get(out List<MyAbsoluteBlockId> spawnedBlocks);
            spawnedBlocks.AddRange(m_currentLayer.AllBlocks);
            MySurvivalBlueprintBuildingGroupSync.BroadcastShowBlocks(this, spawnedBlocks, false);
            PoolManager.Return(ref spawnedBlocks);

            foreach (var finished in m_currentLayer.FinishedBlocks) {
                m_finishedBlocks.Add(finished);
            }

            foreach (var constructionBlock in m_currentLayer.ConstructionBlocks) {
                m_finishedBlocks.Add(constructionBlock);
            }

            foreach (var spawnBlock in m_currentLayer.StagedBlocks) {
                foreach (var comp in Components) {
                    // The lookup uses only the BlockId, so the first component whose grid has a
                    // block with that id is the one it is removed from.
                    var block = comp.GridData.GetBlock(spawnBlock.BlockId);
                    if (block != null) {
                        comp.GridData.RemoveBlock(block, true);
                        break;
                    }
                }

                m_finishedBlocks.Add(spawnBlock);
            }

            PoolManager.Get(out HashSet<MyAbsoluteBlockId> blocksRefs);

            // We limit the altitude to the hight of the lower block in the current layer, this ensures no "shadow"
            // blocks exists.
            var maxAltitude = m_currentLayer.ComputeMaxAltitude();

            // Search for blocks that I can spawn first, then after exhausting them, relax the altitude constrain.
            if (!FindCandidatesForNextStaticLayer(blocksRefs, maxAltitude)) {
                // Try again without any bound.
                if (!FindCandidatesForNextStaticLayer(blocksRefs, null)) {
                    // Still nothing to be built, this is finished probably.
                    PoolManager.Return(ref blocksRefs);
                    // The old layer stays as m_currentLayer, so NextLayer then turns to the
                    // dynamic stage.
                    return false;
                }
            }

            // Implements a simpler version of A* to get all the blocks that can be connected to the current layer.
            FloodFillToSides(blocksRefs, maxAltitude);

            m_currentLayer = new MySurvivalBlueprintBuildingLayer(this, m_upVector);
            m_currentLayer.Spawn(blocksRefs);
            if (MyMultiplayer.Static?.ReplicationLayer?.IsReplicated(this) == true)
                MySurvivalBlueprintBuildingGroupSync.BroadcastShowBlocks(this, blocksRefs, true);

            PoolManager.Return(ref blocksRefs);
            return true;
        }

        /// <summary>
        /// Returns false if a dynamic layer already exists. Otherwise it hides any remaining static
        /// layer, drops it, and gathers every non-generated block not yet finished into a single
        /// dynamic layer; if there is none, it returns false.
        /// </summary>
        private bool AdvanceToDynamicLayer()
        {
            if (m_currentDynamicLayer != null)
                return false;

            // We reach the end of the static layers
            if (m_currentLayer != null) {
                PoolManager.Get(out List<MyAbsoluteBlockId> spawnedBlocks);
                spawnedBlocks.AddRange(m_currentLayer.AllBlocks);
                MySurvivalBlueprintBuildingGroupSync.BroadcastShowBlocks(this, spawnedBlocks, false);
                PoolManager.Return(ref spawnedBlocks);
            }

            m_currentLayer = null;

            PoolManager.Get(out List<MyAbsoluteBlockId> remainingStaticBlocks);
            foreach (var comp in Components) {
                foreach (var block in comp.GridData.Blocks) {
                    if (block is MyGeneratedBlock)
                        continue;

                    var blockId = new MyAbsoluteBlockId(comp.GridData, block);
                    if (m_finishedBlocks.Contains(blockId))
                        continue;

                    remainingStaticBlocks.Add(blockId);
                }
            }

            if (remainingStaticBlocks.Count == 0) {
                PoolManager.Return(ref remainingStaticBlocks);
                return false;
            }

            m_currentDynamicLayer = new MySurvivalBlueprintBuildingDynamicLayer(this);
            m_currentDynamicLayer.Spawn(remainingStaticBlocks);
            if (MyMultiplayer.Static?.ReplicationLayer?.IsReplicated(this) == true)
                MySurvivalBlueprintBuildingGroupSync.BroadcastShowBlocks(this, remainingStaticBlocks, true);

            PoolManager.Return(ref remainingStaticBlocks);
            return true;
        }

        /// <summary>
        /// For each finished block, collects unfinished neighbours in the same grid through
        /// connectivity and in other grids through GridSmallLarge connections, skipping generated
        /// blocks. With a cap, blocks above maxAltitude are left out. The return value also counts
        /// entries the set already held.
        /// </summary>
        private bool FindCandidatesForNextStaticLayer(HashSet<MyAbsoluteBlockId> blocksRefs, double? maxAltitude)
        {
            // We will just get all the blocks that I can spawn now, it includes internal grid sources and outer grid sources
            foreach (var mainBlockId in m_finishedBlocks) {
                var gridData = mainBlockId.GetGridDataComponent(Scene);
                if (gridData?.Entity == null)
                    continue;

                var building = gridData.Entity.Get<MySurvivalBlueprintBuildingComponent>();
                if (building == null)
                    continue;

                var block = mainBlockId.GetBlock(Scene);
                if (block == null)
                    continue;

                // Search for neighbour connections
                foreach (var connection in building.GridConnectivity.GetBlockAdjacency(block).Connections) {
                    var targetBlock = connection.Adjacency.Self;
                    if (targetBlock is MyGeneratedBlock)
                        continue;

                    var currentBlockId = new MyAbsoluteBlockId(gridData, targetBlock);
                    if (m_finishedBlocks.Contains(currentBlockId))
                        continue;

                    var canBeAdded = true;
                    if (maxAltitude != null) {
                        var blockAltitude = m_currentLayer.ComputeBlockAltitude(gridData, targetBlock);
                        if (blockAltitude > maxAltitude.Value)
                            canBeAdded = false;
                    }

                    if (canBeAdded)
                        blocksRefs.Add(currentBlockId);
                }

                // Search for external group connections
                var connections = building.GridSmallLarge.GetBlockConnections(block.Id);
                if (connections != null) {
                    foreach (var connection in connections) {
                        var currentBlockId = new MyAbsoluteBlockId(connection.GridId, connection.BlockId);
                        if (m_finishedBlocks.Contains(currentBlockId))
                            continue;

                        if (!Scene.TryGetEntity(connection.GridId, out var entity))
                            continue;

                        var simBuildingComp = entity.Get<MyGridDataComponent>();
                        if (simBuildingComp == null)
                            continue;

                        var otherBlock = simBuildingComp.GetBlock(connection.BlockId);
                        if (otherBlock == null || otherBlock is MyGeneratedBlock)
                            continue;

                        var canBeAdded = true;
                        if (maxAltitude != null) {
                            var blockAltitude = m_currentLayer.ComputeBlockAltitude(simBuildingComp, otherBlock);
                            if (blockAltitude > maxAltitude.Value)
                                canBeAdded = false;
                        }

                        if (canBeAdded)
                            blocksRefs.Add(currentBlockId);
                    }
                }
            }

            return blocksRefs.Count > 0;
        }

        /// <summary>
        /// Breadth-first search from the candidates that expands only within each block's own grid.
        /// Each block is queued at most once, because it is added to blocksRefs before being
        /// enqueued.
        /// </summary>
        private void FloodFillToSides(HashSet<MyAbsoluteBlockId> blocksRefs, double? altitude)
        {
            PoolManager.Get(out Queue<MyAbsoluteBlockId> runningQueue);
            foreach (var blocksRef in blocksRefs) {
                runningQueue.Enqueue(blocksRef);
            }

            while (runningQueue.Count > 0) {
                var absoluteBlock = runningQueue.Dequeue();
                var gridData = absoluteBlock.GetGridDataComponent(Scene);
                if (gridData?.Entity == null)
                    continue;

                var building = gridData.Entity.Get<MySurvivalBlueprintBuildingComponent>();
                if (building == null)
                    continue;

                var block = absoluteBlock.GetBlock(Scene);
                if (block == null)
                    continue;

                // Only blocks whose definition still has build progress models can be attached to.
                var buildableBlockDefinition = block.Definition as MyBuildableBlockDefinition;
                // Blocks without build progress models are not expanded from, though they remain
                // in blocksRefs.
                if (buildableBlockDefinition == null || buildableBlockDefinition.BuildProgressModels.Count == 0)
                    continue; // This block has already transcended to be actual metal, we cannot attach to it.

                // Search for neighbour connections
                foreach (var connection in building.GridConnectivity.GetBlockAdjacency(block).Connections) {
                    var target = connection.Adjacency.Self;
                    if (target is MyGeneratedBlock)
                        continue;

                    var blockId = new MyAbsoluteBlockId(gridData, target);
                    if (m_finishedBlocks.Contains(blockId) || blocksRefs.Contains(blockId))
                        continue;

                    var canBeAdded = true;
                    if (altitude != null) {
                        var blockAltitude = m_currentLayer.ComputeBlockAltitude(gridData, target);
                        // We have to have an extra buffer, because there are some loose precision computing the altitude.
                        if (blockAltitude < altitude.Value - (gridData.Size * 0.5)
                            || blockAltitude > altitude.Value + (gridData.Size * 0.5))
                            canBeAdded = false;
                    }

                    if (canBeAdded) {
                        blocksRefs.Add(blockId);
                        runningQueue.Enqueue(blockId);
                    }
                }
            }

            PoolManager.Return(ref runningQueue);
        }

        /// <summary>
        /// Ignores states below critical integrity: with MaxIntegrity 100 and ratio 0.5,
        /// ActualIntegrity must reach 50. After the static layer is notified, the watcher is
        /// unregistered so the block reports only once; during the dynamic stage the notification
        /// is skipped but the watcher is still removed.
        /// </summary>
        void IMyBlockStateWatcher.OnBlockStateChange(MyGridBuildingComponent buildingComp, BlockId blockId, MyBlockStructuralState structuralState)
        {
            if (structuralState.ActualIntegrity < structuralState.MaxIntegrity * structuralState.CriticalIntegrityRatio)
                return;

            var sources = buildingComp.Entity.Get<MyGridBlockSourcesComponent>();
            if (sources == null || !sources.TryGetBlockSource(blockId, out var absId))
                return;

            // The block is finally there.
            m_currentLayer?.NotifyBlockBuilt(sources, absId);
            sources.UnregisterGroupStateWatcher(blockId, Id);
        }
    }
}
