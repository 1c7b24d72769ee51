/*
 * Marks terrain under certain blocks as damaged by swapping voxel materials for mapped "damaged"
 * materials, and later restores those materials chunk by chunk. AddDamage converts a world-space
 * box into voxel space, remaps materials through ApplyDamageInternal, writes the materials back,
 * and on the server broadcasts the box so clients repeat the same step. RegenerateRange queues
 * chunk coordinates with a due time in a binary heap and a matching hash set. A scheduled
 * RegeneratePending then drains due chunks through RegenerateChunk. That method restores original
 * materials, damages them again under blocks of grids that still overlap the chunk, and sends the
 * result to clients in one message. Pending chunks are saved by Serialize, reloaded on the server
 * by Deserialize and rescheduled in OnAddedToScene.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Block;
using Medieval.Definitions.Components.Planet;
using ObjectBuilders;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Session;
using VRage.Definitions;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Voxels;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Voxels;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_TerrainDamageComponent))]
    [MyDependency(typeof(MyVoxelDataComponent))]
    [MyDefinitionRequired(typeof(MyTerrainDamageComponentDefinition))]
    [ReplicatedComponent]
    public class MyTerrainDamageComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent
    {
        #region Regeneration

        /// <summary>
        /// Payload sent from RegenerateChunk to clients: the chunk coordinate, plus, for each grid
        /// that damaged it, the grid's world transform and the grid-local block boxes that changed
        /// material.
        /// </summary>
        [RpcSerializable]
        struct Message
        {
            public Vector3I Chunk;
            public Grid[] Grids;

            /// <summary>
            /// The list comes from a pool and is returned when RegenerateChunk's using block ends,
            /// so it is copied to an array here.
            /// </summary>
            public Message(Vector3I chunk, List<Grid> syncGrids)
            {
                Chunk = chunk;
                Grids = syncGrids.ToArray();
            }

            public struct Grid
            {
                public MyTransformD Transform;
                public BoundingBox[] Boxes;

                /// <summary>
                /// The boxes list is cleared and refilled for every grid in RegenerateChunk, so
                /// copying it to an array keeps each grid's own boxes.
                /// </summary>
                public Grid(MatrixD gridMatrix, List<BoundingBox> boxes)
                {
                    Transform = new MyTransformD(ref gridMatrix);
                    Boxes = boxes.ToArray();
                }
            }
        }

        /// <summary>
        /// Clients run AddDamage with the same world-space box; because Sync.IsServer is false
        /// there, they do not raise the event again.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void DoDamageClient(OrientedBoundingBoxD bounds) => AddDamage(bounds);

        /// <summary>
        /// Client side of RegenerateChunk: restores damaged materials in the chunk the same way,
        /// but takes the damaging boxes from the server's message instead of querying grids.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void RegenerateClient(Message message)
        {
            // Chunk coordinates become voxel ranges by shifting with ChunkBits; with ChunkBits 4,
            // chunk (1,0,2) covers voxels (16,0,32) up to (32,16,48).
            BoundingBoxI chunkI = new BoundingBoxI(message.Chunk << ChunkBits, (message.Chunk + 1) << ChunkBits);
            BoundingBox chunk = (BoundingBox)chunkI;
            // Voxel space to entity-local space: remove the center offset, then scale by the voxel
            // size; the world matrix then gives a world AABB, used here only for debug drawing.
            chunk.Translate(-Data.CenterOffset);
            chunk.Scale(new Vector3(Data.Scale));
            var voxelToWorld = Entity.PositionComp.WorldMatrix;
            var worldSpaceAabb = chunk.Transform(ref voxelToWorld);

            // Inverse of the mapping above: world to entity-local, scaled by 1/Scale, then shifted
            // by the center offset, so grid boxes can be placed in voxel coordinates.
            var gridToVoxelTransform = Entity.PositionComp.WorldMatrixInvScaled;
            MatrixD.Rescale(ref gridToVoxelTransform, 1f / Data.Scale);
            gridToVoxelTransform.Translation += Data.CenterOffset;

            if (this.IsDebugDrawEnabled())
                MyRenderProxy.DebugDrawAABB(worldSpaceAabb, Color.Red, 1f, 1f, depthRead: true, shaded: false);

            // Two pooled buffers of chunk size hold the current and the original voxel data; both
            // are returned when the using block ends.
            using (MyStorageDataPool.PoolHandle currentHandle = MyStorageDataPool.Borrow(chunkI.Size, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, out MyStorageData currentRead))
            using (MyStorageDataPool.PoolHandle originalHandle = MyStorageDataPool.Borrow(chunkI.Size, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, out MyStorageData originalRead))
            {
                Data.ReadRange(currentRead, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref chunkI);
                Data.ReadOriginalRange(originalRead, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref chunkI);

                var originalContent = originalRead[MyStorageDataTypeEnum.Content];
                var currentContent = currentRead[MyStorageDataTypeEnum.Content];
                var originalMaterial = originalRead[MyStorageDataTypeEnum.Material];
                var currentMaterial = currentRead[MyStorageDataTypeEnum.Material];

                var damagedMap = MyVoxelMaterialDefinition.DamagedMaterialMap;

                // Restore all voxel parts damaged by destruction
                bool changed = false;
                // A voxel is restored only if its content still equals the original and its
                // material is exactly the damaged form of the original. Voxels that were dug or
                // filled, or that hold some other material, are left as they are.
                for (int i = 0, ic = chunkI.Size.Size; i < ic; i++)
                {
                    if (originalContent[i] == currentContent[i])
                    {
                        var shouldBe = damagedMap[originalMaterial[i]];
                        if (currentMaterial[i] == shouldBe)
                        {
                            currentMaterial[i] = originalMaterial[i];
                            changed = true;
                        }
                    }
                }

                // Apply the grid parts sent by the server
                if (message.Grids.Length != 0)
                    changed = true;

                // Any grid in the message forces a write, because the server only includes grids
                // whose boxes changed some material.
                for (int i = 0; i < message.Grids.Length; i++)
                {
                    var grid = message.Grids[i];
                    MatrixD gridToWorld = grid.Transform.TransformMatrix;
                    MatrixD gridToVoxel = gridToWorld * gridToVoxelTransform;
                    for (int j = 0; j < grid.Boxes.Length; j++)
                    {
                        if (this.IsDebugDrawEnabled())
                            MyRenderProxy.DebugDrawOBB(new OrientedBoundingBoxD(grid.Boxes[j], gridToWorld), Color.Orange, 1f, true, false);
                        // Grid-local block box mapped into voxel space; the next lines shift it so
                        // its coordinates are relative to this chunk's buffer.
                        var box = new OrientedBoundingBox(grid.Boxes[j], (Matrix)gridToVoxel);

                        // grid to voxel
                        box.Center -= (Vector3)chunkI.Min;
                        // Widening the half extent by half of Data.Scale lets voxels whose centers
                        // lie just outside the block box still count as covered.
                        box.HalfExtent += Data.Scale / 2f;

                        var boxAabb = box.GetAABB();
                        // Integer range covering the box, clipped to the chunk so
                        // ApplyDamageInternal never indexes outside the buffer.
                        var localBox = new BoundingBoxI(Vector3I.Floor(boxAabb.Min), Vector3I.Ceiling(boxAabb.Max));
                        var localBounds = new BoundingBoxI(Vector3I.Zero, chunkI.Size);
                        localBox.IntersectWith(ref localBounds);

                        ApplyDamageInternal(currentRead, localBox, box);
                    }
                }

                if (changed)
                {
                    // Only the material channel is written back; content is read for comparison
                    // but never changed.
                    Data.WriteRange(currentRead, MyStorageDataTypeFlags.Material, ref chunkI);
                }
            }
        }
        /// <summary>
        /// Damages the terrain under a world-space oriented box. The storage range read is just the
        /// integer AABB of the box in voxel space, not a whole chunk.
        /// </summary>
        public void AddDamage(in OrientedBoundingBoxD block)
        {
            OrientedBoundingBoxD localBlock = block;
            MatrixD uvw = Entity.PositionComp.WorldMatrixInvScaled;
            localBlock.Transform(ref uvw);

            // Scales the box into voxel units and moves it by the center offset, so its
            // coordinates match storage voxel indices.
            localBlock.HalfExtent *= 1f / Data.Scale;
            localBlock.Center *= 1f / Data.Scale;
            localBlock.Center += Data.CenterOffset;
            localBlock.HalfExtent += Data.Scale / 2;


            BoundingBoxD localBox = localBlock.GetAABB();
            // Floor and ceiling make the range cover every voxel the box touches; its size is also
            // the size of the borrowed buffer.
            BoundingBoxI chunk = new BoundingBoxI(Vector3I.Floor(localBox.Min), Vector3I.Ceiling(localBox.Max));
            using (MyStorageDataPool.PoolHandle currentHandle = MyStorageDataPool.Borrow(chunk.Size, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, out MyStorageData currentRead))
            {
                Data.ReadRange(currentRead, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref chunk, MyVoxelRequestFlags.ConsiderContent);

                // Makes the box center relative to the buffer, so ApplyDamageInternal can start
                // its target range at zero.
                localBlock.Center -= (Vector3)chunk.Min;
                if (ApplyDamageInternal(currentRead, new BoundingBoxI(Vector3I.Zero, chunk.Size), (OrientedBoundingBox)localBlock))
                {
                    Data.WriteRange(currentRead, MyStorageDataTypeFlags.Material, ref chunk);

                    // Only the server broadcasts, and only when some material actually changed;
                    // clients then replay the same world box.
                    if (Sync.IsServer)
                        MyMultiplayer.RaiseEvent(this, x => x.DoDamageClient, block);
                }
            }
        }

        /// <summary>
        /// Queues every chunk touched by a world-space box for regeneration, either now or after
        /// the definition's RegenerateDelay.
        /// </summary>
        public void RegenerateRange(OrientedBoundingBoxD range, bool delayed = true)
        {
            var uvw = Entity.PositionComp.WorldMatrixInvScaled;
            range.Transform(ref uvw);

            var regenerateAabb = range.GetAABB();
            regenerateAabb.Scale(new Vector3D(1f / Data.Scale));
            regenerateAabb.Translate(Data.CenterOffset);
            range.HalfExtent += Data.Scale / 2f;

            //Find chunks that contain a bit of our range
            var boundingBoxI = new BoundingBoxI(Vector3I.Floor(regenerateAabb.Min), Vector3I.Ceiling(regenerateAabb.Max));
            // Min is divided by the chunk size rounding down and Max rounding up; with ChunkBits
            // 4, voxel Max 40 becomes (40+15)>>4 = 3.
            boundingBoxI.Min >>= ChunkBits;
            boundingBoxI.Max = (boundingBoxI.Max + (1 << ChunkBits) - 1) >> ChunkBits;
            // The due time is the current scheduler time, plus RegenerateDelay when delayed is
            // true.
            var updateTime = Scene.Scheduler.CurrentUpdateTime + (delayed ? m_definition.RegenerateDelay : new TimeSpan());

            // A non-empty heap means RegeneratePending is already scheduled, so it is only added
            // further down when the queue goes from empty to non-empty.
            bool needsUpdate = m_regenerationTime.Count > 0;
            foreach (var chunk in boundingBoxI.EnumeratePoints())
            {
                var chunkBox = new BoundingBoxI(chunk << ChunkBits, (chunk + 1) << ChunkBits);
                // Chunks that do not intersect the voxel storage at all are never queued.
                if (Data.Storage.Intersect(ref chunkBox, 0) == ContainmentType.Disjoint)
                    continue;

                // The hash set guards against duplicate heap entries; a chunk that is already
                // queued instead has its due time replaced, so repeated delayed calls push
                // regeneration later.
                if (m_pendingRegeneration.Add(chunk))
                {
                    m_regenerationTime.Insert(chunk, updateTime);
                }
                else
                {
                    //Possibly refresh the time of regeneration
                    m_regenerationTime.UpdateKey(chunk, updateTime, Vector3I.Comparer);
                }
            }

            if (!needsUpdate && m_regenerationTime.Count > 0)
            {
                // Registers the periodic drain of the queue; RegeneratePending removes it again
                // once nothing is pending.
                AddScheduledUpdate(new MyTimedUpdate(RegeneratePending), 200);
            }
        }

        /// <summary>
        /// Pending chunks keyed by due time, so the earliest is at the top; it must stay in step
        /// with m_pendingRegeneration.
        /// </summary>
        readonly MyBinaryHeap<TimeSpan, Vector3I> m_regenerationTime = new MyBinaryHeap<TimeSpan, Vector3I>(128);
        /// <summary>
        /// Same chunks as the heap, for fast membership checks in RegenerateRange.
        /// </summary>
        readonly HashSet<Vector3I> m_pendingRegeneration = new HashSet<Vector3I>(Vector3I.Comparer);

        /// <summary>
        /// Regenerates every chunk whose due time is strictly before the current scheduler time,
        /// earliest first.
        /// </summary>
        [Update(false)] // We will schedule this manually to happen as soon as possible
        void RegeneratePending(long ticks)
        {
            var time = Scene.Scheduler.CurrentUpdateTime;
            while (m_regenerationTime.Count > 0 && m_regenerationTime.MinKey() < time)
            {
                var chunk = m_regenerationTime.RemoveMin();
                RegenerateChunk(chunk);
                m_pendingRegeneration.Remove(chunk);
            }

            // Once the set is empty the scheduled update is removed; RegenerateRange or
            // OnAddedToScene schedule it again.
            if (m_pendingRegeneration.Count == 0)
            {
                RemoveScheduledUpdate(new MyTimedUpdate(RegeneratePending));
            }
        }

        /// <summary>
        /// Server-side regeneration of one chunk: it restores materials, applies damage again from
        /// blocks that still sit on the chunk, broadcasts the outcome, then writes the materials.
        /// </summary>
        void RegenerateChunk(Vector3I chunk)
        {
            BoundingBoxI chunkI = new BoundingBoxI(chunk << ChunkBits, (chunk + 1) << ChunkBits);
            BoundingBox chunk2 = (BoundingBox)chunkI;
            chunk2.Translate(-Data.CenterOffset);
            chunk2.Scale(new Vector3(Data.Scale));
            var voxelToWorld = Entity.PositionComp.WorldMatrix;
            var worldSpaceAabb = chunk2.Transform(ref voxelToWorld);


            var gridToVoxelTransform = Entity.PositionComp.WorldMatrixInvScaled;
            MatrixD.Rescale(ref gridToVoxelTransform, 1f / Data.Scale);
            gridToVoxelTransform.Translation += Data.CenterOffset;

            if (this.IsDebugDrawEnabled())
                MyRenderProxy.DebugDrawAABB(worldSpaceAabb, Color.Red, 1f, 1f, depthRead: true, shaded: false);

            using (MyStorageDataPool.PoolHandle currentHandle = MyStorageDataPool.Borrow(chunkI.Size, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, out MyStorageData currentRead))
            using (MyStorageDataPool.PoolHandle originalHandle = MyStorageDataPool.Borrow(chunkI.Size, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, out MyStorageData originalRead))
            using (PoolManager.Get(out List<MyBlock> blocksInBox))
            using (PoolManager.Get(out List<MyEntity> entitiesInBox))
            using (PoolManager.Get(out List<Message.Grid> syncGrids))
            using (PoolManager.Get(out List<BoundingBox> boxes))
            {
                Data.ReadRange(currentRead, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref chunkI, MyVoxelRequestFlags.ConsiderContent);
                Data.ReadOriginalRange(originalRead, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref chunkI);

                var originalContent = originalRead[MyStorageDataTypeEnum.Content];
                var currentContent = currentRead[MyStorageDataTypeEnum.Content];
                var originalMaterial = originalRead[MyStorageDataTypeEnum.Material];
                var currentMaterial = currentRead[MyStorageDataTypeEnum.Material];

                var damagedMap = MyVoxelMaterialDefinition.DamagedMaterialMap;

                // Restore all voxel parts damaged by destruction
                bool changed = false;
                // Same restore rule as RegenerateClient, so server and clients reach the same
                // materials.
                for (int i = 0, ic = chunkI.Size.Size; i < ic; i++)
                {
                    if (originalContent[i] == currentContent[i])
                    {
                        var shouldBe = damagedMap[originalMaterial[i]];
                        if (currentMaterial[i] == shouldBe)
                        {
                            currentMaterial[i] = originalMaterial[i];
                            changed = true;
                        }
                    }
                }

                // Finds top-level entities in the chunk's world AABB; only those with a
                // MyGridTerrainDamageComponent that are not closing take part.
                MyGamePruningStructure.GetTopmostEntitiesInBox(ref worldSpaceAabb, entitiesInBox, MyEntityQueryType.Both);
                foreach (var entity in entitiesInBox)
                {
                    if (entity.MarkedForClose || !entity.Components.TryGet(out MyGridTerrainDamageComponent gridDamageComponent))
                        continue;

                    boxes.Clear();
                    var grid = gridDamageComponent.GridData;
                    // Voxel-entity local space to grid-local space, so the chunk box can be used
                    // to query blocks in grid coordinates.
                    var gridLocalMatrix = voxelToWorld * grid.Entity.PositionComp.WorldMatrixInvScaled;
                    var newObb = new OrientedBoundingBoxD(chunk2, gridLocalMatrix);

                    // Apply part of grid to this voxel chunk
                    blocksInBox.Clear();
                    grid.GetBlocksInBoundingBox(ref newObb, blocksInBox);
                    MatrixD gridToWorld = grid.Entity.PositionComp.WorldMatrix;
                    MatrixD gridToVoxel = gridToWorld * gridToVoxelTransform;
                    foreach (var block in blocksInBox)
                    {
                        // Only buildable blocks whose definition sets DamagesVoxels press damage
                        // into the terrain.
                        if (block.Definition is MyBuildableBlockDefinition blockDef && blockDef.DamagesVoxels)
                        {
                            var blockLocalMatrix = grid.GetBlockLocalMatrix(block);
                            // The block's model box in grid-local space; this box, not the
                            // voxel-space one, is sent to clients, who rebuild it with the grid
                            // transform.
                            var blockBox = block.Model.BoundingBox.Transform(ref blockLocalMatrix);
                            if (this.IsDebugDrawEnabled())
                                MyRenderProxy.DebugDrawOBB(new OrientedBoundingBoxD(blockBox, gridToWorld), Color.Orange, 1f, true, false);
                            var box = new OrientedBoundingBox(blockBox, (Matrix)gridToVoxel);

                            // grid to voxel
                            box.Center -= (Vector3)chunkI.Min;
                            box.HalfExtent += Data.Scale / 2f;

                            var boxAabb = box.GetAABB();
                            var localBox = new BoundingBoxI(Vector3I.Floor(boxAabb.Min), Vector3I.Ceiling(boxAabb.Max));
                            var localBounds = new BoundingBoxI(Vector3I.Zero, chunkI.Size);
                            localBox.IntersectWith(ref localBounds);

                            // A box is recorded for clients only if it changed some material, so
                            // the message carries only the boxes that matter.
                            if (ApplyDamageInternal(currentRead, localBox, box))
                            {
                                changed = true;

                                // Make this happen on the clients
                                boxes.Add(blockBox);
                            }
                        }
                    }

                    if (boxes.Count > 0)
                    {
                        syncGrids.Add(new Message.Grid(grid.Entity.PositionComp.WorldMatrix, boxes));
                    }
                }

                if (changed)
                {
                    // Clients get the chunk and the damaging grid boxes. If the only change was
                    // restoring, the message still goes out, with no grids, so clients restore
                    // too.
                    MyMultiplayer.RaiseEvent(this, x => x.RegenerateClient, new Message(chunk, syncGrids));
                    Data.WriteRange(currentRead, MyStorageDataTypeFlags.Material, ref chunkI);
                }
            }
        }

        #endregion
        #region Voxel ApplyDamage

        /// <summary>
        /// Sets every voxel in targetRange (buffer coordinates, exclusive Max) whose center lies
        /// inside area to its damaged material. Materials equal to byte.MaxValue, or mapping to it,
        /// are skipped. Returns whether anything changed.
        /// </summary>
        static bool ApplyDamageInternal(MyStorageData target, in BoundingBoxI targetRange, in OrientedBoundingBox area)
        {
            bool changed = false;
            byte[] damaged = MyVoxelMaterialDefinition.DamagedMaterialMap;
            var storageMin = targetRange.Min;
            var storageMax = targetRange.Max;
            for (int z = storageMin.Z; z < storageMax.Z; z++)
            for (int y = storageMin.Y; y < storageMax.Y; y++)
            {
                // Linear index of the first voxel in this row; it then goes up by one per x step.
                int index = z * target.StepZ + y * target.StepY + storageMin.X;
                for (int x = storageMin.X; x < storageMax.X; x++)
                {
                    var pos = new Vector3(x, y, z) + 0.5f;
                    // The in parameter is read-only and Contains takes a ref, so a local copy is
                    // passed.
                    var areaCopy = area;
                    if (areaCopy.Contains(ref pos))
                    {
                        var material = target.Material(index);
                        if (material != byte.MaxValue)
                        {
                            var mapped = damaged[material];
                            if (mapped != byte.MaxValue)
                            {
                                target.Material(index, mapped);
                                changed = true;
                            }
                        }
                    }
                    index++;
                }
            }
            return changed;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Stores each queued chunk with its due time in ticks.
        /// </summary>
        public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_TerrainDamageComponent)base.Serialize(copy);
            builder.PendingChunks.Capacity = m_pendingRegeneration.Count;
            foreach (var item in m_regenerationTime)
            {
                builder.PendingChunks.Add(new MyObjectBuilder_TerrainDamageComponent.PendingChunk(item.Key.Ticks, item.Value));
            }
            return builder;
        }
        /// <summary>
        /// Only the server restores the queue; clients receive regeneration results through
        /// RegenerateClient.
        /// </summary>
        public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            var derived = (MyObjectBuilder_TerrainDamageComponent)builder;
            if (Sync.IsServer)
            {
                foreach (var item in derived.PendingChunks)
                {
                    m_regenerationTime.Insert(item.Chunk, new TimeSpan(item.RegenerateTime));
                    m_pendingRegeneration.Add(item.Chunk);
                }
            }
        }

        /// <summary>
        /// Pending chunks loaded by Deserialize need the drain update scheduled again once the
        /// entity is in the scene.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (m_regenerationTime.Count > 0)
            {
                AddScheduledUpdate(new MyTimedUpdate(RegeneratePending), 200);
            }
        }

        public override bool IsSerialized => true;

        #endregion

        #region Init

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyTerrainDamageComponentDefinition)definition;
        }

        /// <summary>
        /// Draws each queued chunk in green with the seconds left until it is due. Sin ranges over
        /// [-1,1], so the alpha pulses between 0.7 and 1.0.
        /// </summary>
        public void DebugDraw()
        {
            var time = Scene.Scheduler.CurrentUpdateTime;
            var fade = Math.Sin(time.TotalSeconds);
            fade = 0.7 + (fade+1) * 0.5 * 0.3;

            foreach (var item in m_regenerationTime)
            {
                var bounds = GetChunkBounds(item.Value);
                MyRenderProxy.DebugDrawOBB(bounds, Color.Green, (float)fade, true, false, false);
                MyRenderProxy.DebugDrawText3D(bounds.Center, (item.Key - time).TotalSeconds.ToString("G"), Color.Green, 0.7f, true);
            }
        }

        /// <summary>
        /// World-space box of a chunk, built with the same voxel-to-world steps as RegenerateChunk.
        /// </summary>
        OrientedBoundingBoxD GetChunkBounds(Vector3I chunk)
        {
            var box = (BoundingBox)new BoundingBoxI(chunk << ChunkBits, (chunk + 1) << ChunkBits);
            box.Translate(-Data.CenterOffset);
            box.Scale(new Vector3(Data.Scale));
            var gridToWorld = Entity.PositionComp.WorldMatrix;
            return new OrientedBoundingBoxD(box, gridToWorld);
        }
        #endregion

        /// <summary>
        /// Voxel storage that is read and written; the class attributes declare
        /// MyVoxelDataComponent as a dependency.
        /// </summary>
        [Automatic]
        readonly MyVoxelDataComponent Data;

        /// <summary>
        /// Chunk edge length in voxels is 1 &lt;&lt; ChunkBits, taken from the definition, so
        /// m_definition must be set by Init before any chunk math runs.
        /// </summary>
        int ChunkBits => m_definition.ChunkBits;
        MyTerrainDamageComponentDefinition m_definition;
    }
}
