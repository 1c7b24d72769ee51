/*
 * Decides which chunks of an entity grid database should be in memory and drives their loading and
 * unloading. Callers register views: either a box per LOD around a position, or one explicit box.
 * New, changed and destroyed views are queued and only applied on the periodic update, where the
 * change in each view's chunk coverage adjusts per-chunk reference counts. Chunks gaining their
 * first reference are queued for load, and chunks losing their last are queued for unload. A
 * load-all mode instead loads every chunk that has data. Listeners can wait on a range until its
 * data chunks are fully loaded, and the update and tracking calls all lock on the database object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Session;
using Medieval.ObjectBuilders.Session;
using VRage.Collections;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Replication;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Voxels;

namespace Medieval.World.Persistence;

[MySessionComponent(typeof(MyObjectBuilder_InfiniteWorldPersistence))]
[MyDependency(typeof(MySceneComponent))]
[MyDependency(typeof(MyPersistenceViewers))]
[Replicable]
public class MyInfiniteWorldPersistence : MySessionComponent, IMyPersistenceComponent, IDraw
{
    /// <summary>
    /// A view covers chunks either through PerLodRanges, one half-extent around Position per LOD,
    /// or, when that array is null, through the explicit Range box used at every LOD.
    /// </summary>
    public struct View
    {
        /// <summary>
        /// The NaN position makes IsValid false. Destroyed views are replaced by this value, so
        /// UpdateViews diffs their old bounds against the bounds of Invalid.
        /// </summary>
        public static readonly View Invalid = new()
        {
            Position = new Vector3D(double.NaN),
            Range = BoundingBoxD.CreateInvalid(),
        };

        public EntityId Viewer;
        public Vector3D Position;
        public BoundingBoxD Range;
        public double[] PerLodRanges;

        /// <summary>
        /// Position must be finite, and either per-LOD ranges exist (already checked by
        /// CheckViewData) or the explicit box is valid.
        /// </summary>
        public bool IsValid => Position.IsValid() && (PerLodRanges is not null || Range.IsValid);

        /// <summary>
        /// CreateView and UpdateView set this to true. Deserialize leaves it false, so a restored
        /// view is written again by Serialize only after it has been updated.
        /// </summary>
        public bool Hit;
    }

    public static readonly Color EntityColor = Color.SkyBlue;
    public static readonly Color GroupColor = Color.Blue;
    public static readonly Color EmptyChunkColor = Color.White;
    public static readonly Color DataChunkColor = Color.Green;
    public static readonly Color UnloadedDataChunkColor = Color.Orange;
    public static readonly Color NonexistentChunkColor = Color.Red;

    /// <summary>
    /// Defaults used until LoadDefinition replaces them with the definition's settings, which
    /// happens before OnLoad builds the database from them.
    /// </summary>
    private MyEntityGridDatabase.Settings m_settings = new()
    {
        GridSize = 16.0,
        LodSizeThreshold = 6.0,
        MaxLod = 3,
    };

    private MyInfiniteWorldPersistenceDefinition m_definition;

    /// <summary>
    /// Fixed in OnLoad: the definition's ForceLoadAll wins when it is non-null; otherwise the
    /// static ForceLoadAll flag is used.
    /// </summary>
    private bool m_loadAll;

    // Debug render flags.
    public static bool ForceLoadAll = false;
    public static bool DebugDrawLoadedChunks = false;
    public static bool DebugDrawColorLods = false;
    public static bool DebugDrawDataChunks = false;
    public static bool DebugDrawViews = false;
    public static bool DebugDrawChunkObjects = false;
    /// <summary>
    /// Any negative value draws every LOD; a value of zero or more limits chunk and view drawing to
    /// that single LOD.
    /// </summary>
    public static int DebugDrawChunkLod = -1;
    public static int SimulateSlowLoading = -1;

    private MyEntityGridDatabase m_database;

    /// <summary>
    /// Views that have been applied, indexed by view id. Their chunk references are already counted
    /// in m_referenceCounts.
    /// </summary>
    private readonly MyFreeList<View> m_views = new(2, View.Invalid);
    /// <summary>
    /// Pending view changes keyed by id. UpdateViews applies them on the next tick, and the query
    /// methods read them before m_views.
    /// </summary>
    private readonly Dictionary<int, View> m_updatedViews = [];
    /// <summary>
    /// Ids whose slot in m_views is freed only after their pending Invalid entry has released its
    /// chunk references.
    /// </summary>
    private readonly HashSet<int> m_destroyedViews = [];
    /// <summary>
    /// Number of applied views whose bounds cover each chunk. A chunk has a key here only while at
    /// least one view needs it.
    /// </summary>
    private readonly Dictionary<ChunkId, int> m_referenceCounts = new(ChunkId.Comparer);
    /// <summary>
    /// UpdateViews keeps this set and m_chunksToUnload disjoint: adding a chunk to one removes it
    /// from the other.
    /// </summary>
    private readonly HashSet<ChunkId> m_chunksToLoad = new(ChunkId.Comparer);
    private readonly HashSet<ChunkId> m_chunksToUnload = new(ChunkId.Comparer);
    private readonly MyFreeList<Waiter> m_waiters = new(16);
    /// <summary>
    /// Maps each chunk that is not yet fully loaded to the ids of the waiters that still count it.
    /// </summary>
    private readonly MyHashSetDictionary<ChunkId, int> m_waiterDependencies = new(ChunkId.Comparer);

    /// <summary>
    /// Loaded versus unloaded is judged by the view reference counts, not by the database, giving
    /// four colours.
    /// </summary>
    public Color GetChunkColor(ChunkId chunk)
    {
        if (m_referenceCounts.ContainsKey(chunk))
        {
            if (m_database.ContainsData(chunk))
                return DataChunkColor;
            else
                return EmptyChunkColor;
        }
        else
        {
            if (m_database.ContainsData(chunk))
                return UnloadedDataChunkColor;
            else
                return NonexistentChunkColor;
        }
    }

    /// <summary>
    /// Reports the same four states as GetChunkColor. Entity and group counts are only queried when
    /// the chunk has data.
    /// </summary>
    public string GetChunkStatus(ChunkId chunk)
    {
        if (m_referenceCounts.ContainsKey(chunk))
        {
            if (m_database.ContainsData(chunk))
            {
                var entityCount = m_database.GetChunkObjectIds<EntityId>(SceneObjectType.Entity, chunk).Count();
                var groupCount = m_database.GetChunkObjectIds<GroupId>(SceneObjectType.Group, chunk).Count();

                return $"Loaded, {entityCount} Entities, {groupCount} Groups";
            }
            else
            {
                return "Loaded Empty";
            }
        }
        else
        {
            if (m_database.ContainsData(chunk))
            {
                var entityCount = m_database.GetChunkObjectIds<EntityId>(SceneObjectType.Entity, chunk).Count();
                var groupCount = m_database.GetChunkObjectIds<GroupId>(SceneObjectType.Group, chunk).Count();

                return $"Unloaded, {entityCount} Entities, {groupCount} Groups";
            }
            else
            {
                return "Nonexistent";
            }
        }
    }

    protected override void LoadDefinition(MySessionComponentDefinition definition)
    {
        base.LoadDefinition(definition);

        m_definition = (MyInfiniteWorldPersistenceDefinition)definition;

        m_settings = m_definition.Settings;
    }

    /// <summary>
    /// m_settings must already hold the definition's values here, because the database is built
    /// from them.
    /// </summary>
    protected override void OnLoad()
    {
        base.OnLoad();

        m_loadAll = m_definition.ForceLoadAll ?? ForceLoadAll;

        m_database = new MyEntityGridDatabase(Session, m_settings);
        m_database.LoadDatabase();
    }

    /// <summary>
    /// Views and reference counts are kept, and only the database object is replaced. From then on,
    /// only chunks whose counts change reach the new database through PerformOperations.
    /// </summary>
    public void Reload()
    {
        m_database.Close();

        m_database = new MyEntityGridDatabase(Session, m_settings);
        m_database.LoadDatabase();
    }

    protected override bool IsSerialized => true;

    /// <summary>
    /// Views are restored under their saved ids and queued as pending, so their chunk references
    /// are counted on the first Update in OnSessionReady.
    /// </summary>
    protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
    {
        base.Deserialize(objectBuilder);

        var myOb = (MyObjectBuilder_InfiniteWorldPersistence)objectBuilder;

        for (int i = 0; i < myOb.Views.Count; ++i)
        {
            var v = myOb.Views[i];
            var view = new View
            {
                Viewer = v.Viewer,
                Position = v.Position,
                PerLodRanges = v.PerLodRanges,
                Range = v.Range,
            };

            // Views that fail validation, or whose saved id cannot be allocated, are dropped.
            if (view.IsValid && m_views.AllocateIndex(v.Id))
            {
                m_updatedViews[v.Id] = view;
            }
        }
    }

    /// <summary>
    /// The slot index is saved as the id, so Deserialize can reclaim the same id. Slots up to
    /// UsedLength are scanned, and only valid views with a viewer and Hit set are written.
    /// </summary>
    protected override MyObjectBuilder_SessionComponent Serialize()
    {
        var myOb = base.Serialize();

        var myInfOb = (MyObjectBuilder_InfiniteWorldPersistence)myOb;

        myInfOb.Views = new(m_views.Count);

        for (int i = 0; i < m_views.UsedLength; ++i)
        {
            ref var v = ref m_views[i];
            if (v.IsValid && v.Viewer != EntityId.Null && v.Hit)
            {
                myInfOb.Views.Add(new()
                {
                    Id = i,
                    Viewer = v.Viewer,
                    Position = v.Position,
                    Range = v.Range,
                    PerLodRanges = v.PerLodRanges,
                });
            }
        }

        return myOb;
    }

    /// <summary>
    /// Applies the pending views, including restored ones, then runs the blocking variant of the
    /// database update so the resulting loads are handled now rather than on a later tick.
    /// </summary>
    protected override void OnSessionReady()
    {
        base.OnSessionReady();
        Update();
        m_database.UpdateBlocking();
    }

    protected override void OnUnload()
    {
        base.OnUnload();
        m_database.Close();
    }

    /// <summary>
    /// The slot is allocated at once, so the returned id works straight away with UpdateView,
    /// TryGetView and ContainsView, while chunk references wait for the next update.
    /// </summary>
    public int CreateView(View viewData)
    {
        CheckViewData(viewData);

        var id = m_views.Allocate();

        viewData.Hit = true;

        m_updatedViews[id] = viewData;

        return id;
    }

    /// <summary>
    /// The id goes into the destroyed set, and its pending value becomes Invalid so the next
    /// UpdateViews releases its chunks before freeing the slot. The caller's variable is reset to
    /// -1.
    /// </summary>
    public void DestroyView(ref int viewId)
    {
        m_destroyedViews.Add(viewId);

        m_updatedViews[viewId] = View.Invalid;

        viewId = -1;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that has never been allocated. An update to a view
    /// awaiting destruction is silently ignored.
    /// </summary>
    public void UpdateView(int viewId, View viewData)
    {
        CheckViewData(viewData);

        if (!m_views.IsValidKey(viewId))
            throw new KeyNotFoundException();

        if (m_destroyedViews.Contains(viewId))
            return;

        // The viewer is checked against the committed view unless a pending change already has the
        // same viewer. For example, a committed view owned by A, updated with viewer B and no
        // pending entry, throws.
        if (!m_updatedViews.TryGetValue(viewId, out var old) || viewData.Viewer != old.Viewer)
        {
            if (m_views[viewId].Viewer != viewData.Viewer)
                throw new ArgumentException("Cannot update view owned by a different viewer.");
        }

        viewData.Hit = true;
        m_updatedViews[viewId] = viewData;
    }

    /// <summary>
    /// Pending state wins over committed state, so the newest data is returned even before the next
    /// tick. Views awaiting destruction are reported as absent.
    /// </summary>
    public bool TryGetView(int viewId, out View view)
    {
        if (m_destroyedViews.Contains(viewId))
        {
            view = View.Invalid;
            return false;
        }

        if (m_updatedViews.TryGetValue(viewId, out view))
        {
            return true;
        }
        else
        {
            if (!m_views.IsValidKey(viewId))
                return false;

            view = m_views[viewId];

            return true;
        }
    }

    public bool ContainsView(int viewId)
    {
        if (m_destroyedViews.Contains(viewId))
            return false;

        if (m_updatedViews.ContainsKey(viewId))
            return true;

        return m_views.IsValidKey(viewId);
    }

    /// <summary>
    /// With per-LOD ranges there must be one entry per LOD, including LOD 0: a database with MaxLod
    /// 3 needs four entries.
    /// </summary>
    private void CheckViewData(in View viewData)
    {
        if (!MathHelper.IsValid(viewData.Position))
            throw new ArgumentException("View position is invalid.", nameof(viewData));

        if (viewData.PerLodRanges is not null)
        {
            if (viewData.PerLodRanges.Length != m_database.MaxLod + 1)
                throw new ArgumentException("Incorrect number of view ranges for the number of LoD levels on the database.", nameof(viewData));

            if (viewData.PerLodRanges.Any(x => !x.IsValid()))
                throw new ArgumentException("One or more lod ranges are not valid.", nameof(viewData));
        }
        else
        {
            var boundsD = viewData.Range;

            if (!boundsD.IsValid)
                throw new ArgumentException("The view uses an invalid explicit range.", nameof(viewData));
        }
    }

    /// <summary>
    /// For each pending view and each LOD, only the chunks that enter or leave its coverage are
    /// touched. For example, a LOD 0 box moving from chunks x 0..2 to 1..3 adds a reference to
    /// chunk 3 and removes one from chunk 0, while chunks 1 and 2 stay as they are.
    /// </summary>
    private void UpdateViews()
    {
        if (m_updatedViews.Count == 0)
            return;

        // Update Reference Counts
        foreach (var kv in m_updatedViews)
        {
            var o = m_views[kv.Key]; // Old View
            var v = kv.Value; // New View

            for (int lod = 0; lod <= m_database.MaxLod; ++lod)
            {
                var oldBounds = GetBounds(o, lod);
                var newBounds = GetBounds(v, lod);

                foreach (var add in BoundingBoxI.IterateDifference(newBounds, oldBounds))
                {
                    var chunk = new ChunkId(add, (byte)lod);

                    // A count going from zero to one queues a load and cancels any unload queued
                    // earlier in the same pass.
                    if (m_referenceCounts.TryGetValue(chunk, out int refCount))
                    {
                        m_referenceCounts[chunk] = refCount + 1;
                    }
                    else
                    {
                        m_referenceCounts[chunk] = 1;
                        m_chunksToLoad.Add(chunk);
                        m_chunksToUnload.Remove(chunk);
                    }
                }

                foreach (var remove in BoundingBoxI.IterateDifference(oldBounds, newBounds))
                {
                    var chunk = new ChunkId(remove, (byte)lod);

                    // A missing entry or a count of one means the last reference is gone. The key
                    // is removed, an unload is queued, and any load queued earlier in this pass is
                    // cancelled.
                    if (m_referenceCounts.TryGetValue(chunk, out int refCount) && refCount > 1)
                    {
                        m_referenceCounts[chunk] = refCount - 1;
                    }
                    else
                    {
                        m_referenceCounts.Remove(chunk);
                        m_chunksToUnload.Add(chunk);
                        m_chunksToLoad.Remove(chunk);
                    }
                }
            }

            // The new view is committed only after both diffs, because they need the old value.
            m_views[kv.Key] = v;
        }

        m_updatedViews.Clear();

        // Slots are freed after the loop, because the loop above reads their old values through
        // m_views.
        foreach (var viewId in m_destroyedViews)
        {
            m_views.Free(viewId);
        }

        m_destroyedViews.Clear();

        PerformOperations();
    }

    /// <summary>
    /// Sends the queued loads and then the queued unloads to the database, and empties both sets
    /// for the next pass.
    /// </summary>
    private void PerformOperations()
    {
        foreach (var chunk in m_chunksToLoad)
        {
            m_database.LoadChunk(chunk);
        }

        foreach (var chunk in m_chunksToUnload)
        {
            m_database.UnloadChunk(chunk);
        }

        m_chunksToLoad.Clear();
        m_chunksToUnload.Clear();
    }

    /// <summary>
    /// A per-LOD range is used as a half-extent. Position (100, 0, 0) with range 32 gives the box
    /// (68, -32, -32) to (132, 32, 32), which is then converted to chunk coordinates at that LOD.
    /// </summary>
    private BoundingBoxI GetBounds(in View viewData, int lod)
    {
        var pos = viewData.Position;

        if (viewData.PerLodRanges is null)
        {
            return m_database.BoundsToChunks(viewData.Range, lod);
        }
        else
        {
            var range = viewData.PerLodRanges[lod];
            var bounds = new BoundingBoxD(pos - range, pos + range);
            return m_database.BoundsToChunks(bounds, lod);
        }
    }

    [Update(200, true)]
    private void UpdateChunks(long ticks)
    {
        // This will almost ways be checking a very low memory set of data
        // because only the main thread will be relying on this.
        //
        // Though this lock is not entirely for that purpose.
        //
        // The database is nearly assynchronous, but there are a set of
        // methods that require additional syncronization.
        //
        // We manage that syncronization here to ensure serialization order
        // is correct and that recorded state changes on the main thread
        // will not run ahead of the serialized state.
        lock (m_database)
        {
            // View changes are queued to the database before its update runs. Waiters are checked
            // afterwards, so chunks that finish in this update release their listeners in the same
            // tick.
            Update();
            m_database.Update();

            CheckWaiters();
        }
    }

    /// <summary>
    /// The two modes exclude each other. While load-all is on, pending view changes stay queued and
    /// reference counts are not touched.
    /// </summary>
    private void Update()
    {
        if (m_loadAll)
        {
            UpdateAll();
        }
        else
        {
            UpdateViews();
        }
    }

    /// <summary>
    /// Ignores views. Every chunk with data that is not loaded is queued for loading, and every
    /// loaded chunk without data is queued for unloading.
    /// </summary>
    private void UpdateAll()
    {
        foreach (var chunk in m_database.DataChunks)
        {
            if (!m_database.LoadedChunks.Contains(chunk))
            {
                m_chunksToLoad.Add(chunk);
            }
        }

        foreach (var chunk in m_database.LoadedChunks)
        {
            if (!m_database.DataChunks.Contains(chunk))
            {
                m_chunksToUnload.Add(chunk);
            }
        }

        // It's probably fine to do this on the main thread.
        PerformOperations();
    }
    
    /// <summary>
    /// One waiter is shared by every chunk in the range, at every LOD, that has data but is not
    /// fully loaded, and its PendingCount counts those chunks. For example, two such chunks at LOD
    /// 0 and one at LOD 1 give a count of 3. When no chunk qualifies, no waiter is created and the
    /// listener gets neither OnBlock nor OnLoaded.
    /// </summary>
    public void WaitOnRange(BoundingBoxD bounds, IMyPersistenceViewListener listener)
    {
        int id = -1;

        // We want to consider every available lod, but be efficient about it
        // as much as possible.
        for (int l = 0; l <= m_database.MaxLod; l++)
        {
            var chunkBounds = m_database.BoundsToChunks(bounds, l);

            foreach (var v in chunkBounds.EnumeratePoints())
            {
                var chunk = new ChunkId(v, (byte)l);

                if (m_database.ContainsData(chunk) && !m_database.IsFullyLoaded(chunk))
                {
                    if (id == -1)
                    {
                        var waiter = new Waiter(listener);
                        id = m_waiters.Allocate(ref waiter);
                    }

                    m_waiterDependencies.Add(chunk, id);
                    m_waiters[id].PendingCount++;
                }
            }
        }

        if (id >= 0)
        {
            listener.OnBlock();
        }
    }

    /// <summary>
    /// Only the listener reference is cleared, so the waiter's count still drains and CheckWaiters
    /// frees its slot without a callback.
    /// </summary>
    public void RemoveListener(IMyPersistenceViewListener listener)
    {
        var waiters = m_waiters.GetInternalArray();
        for (int i = 0; i < m_waiters.UsedLength; ++i)
        {
            if (waiters[i].Listener == listener)
            {
                waiters[i].Listener = null;
            }
        }
    }

    /// <summary>
    /// Each dependency on a fully loaded chunk decrements its waiters. A waiter reaching zero is
    /// notified and freed, while chunks that are still loading stay for later ticks.
    /// </summary>
    private void CheckWaiters()
    {
        // For early exit.
        if (m_waiters.Count == 0)
            return;

        var waiters = m_waiters.GetInternalArray();
        HashSet<ChunkId> dispensedChunks = null; // Lazy allocation for performance.

        foreach (var kv in m_waiterDependencies)
        {
            if (m_database.IsFullyLoaded(kv.Key))
            {
                dispensedChunks ??= new(ChunkId.Comparer);
                // Handled chunks are collected and removed after the loop, because the dictionary
                // cannot be changed while it is being enumerated.
                dispensedChunks.Add(kv.Key);

                foreach (int listeners in kv.Value)
                {
                    if (--waiters[listeners].PendingCount == 0)
                    {
                        // If the listener has removed its self with RemoveListener, 
                        // the listener will just be null here.
                        if (waiters[listeners].Listener is not null)
                            waiters[listeners].Listener.OnLoaded();
                        
                        m_waiters.Free(listeners);
                    }
                }
            }
        }

        if (dispensedChunks is null)
            return;

        // Remove the now handled dependencies.
        foreach (var chunk in dispensedChunks)
        {
            m_waiterDependencies.Remove(chunk);
        }
    }

    /// <summary>
    /// All boxes go into one batch that is disposed at the end. Views, data chunks and chunk
    /// objects are each drawn only when their static debug flag is set.
    /// </summary>
    public void Draw()
    {
        var batch = MyRenderProxy.DebugDrawBatchAABB(MatrixD.Identity, EmptyChunkColor);
    
        // Draws, as faint boxes, the chunks covered by each view slot at this LOD that hold no
        // data.
        void DbgDrawLod(int lod)
        {
            for (int i = 0; i < m_views.UsedLength; ++i)
            {
                var view = m_views[i];

                Color lodColor;

                if (DebugDrawColorLods)
                    lodColor = MyClipmap.GetLodColor(lod);
                else
                    lodColor = EmptyChunkColor;

                foreach (var v in GetBounds(view, lod).EnumeratePoints())
                {
                    var chunk = new ChunkId(v, (byte)lod);

                    if (!m_database.ContainsData(chunk))
                    {
                        var bounds = m_database.GetChunkBounds(chunk);

                        // Boxes above LOD 0 grow by 0.5% of their size on each side, so a box 100
                        // wide becomes 101 wide and does not lie exactly on the faces of finer
                        // boxes.
                        if (chunk.Lod > 0)
                        {
                            var offset = bounds.Size * 0.005;
                            bounds.Min -= offset;
                            bounds.Max += offset;
                        }

                        batch.Add(ref bounds, new Color(lodColor, 0.1f));
                    }
                }
            }
        }

        if (DebugDrawLoadedChunks)
        {
            if (DebugDrawChunkLod < 0)
            {
                for (byte lod = 0; lod <= m_database.MaxLod; ++lod)
                {
                    DbgDrawLod(lod);
                }
            }
            else
            {
                DbgDrawLod(DebugDrawChunkLod);
            }
        }

        // Moves between 0 and 1 at 1.25 cycles per second (a period of 0.8 s), because the sine
        // argument is 2.5π times the elapsed seconds.
        var flashingLerp = (float)(Math.Sin(Session.ElapsedGameTime.TotalSeconds * Math.PI * 2.5) * 0.5 + 0.5);

        //Obj Chunks:
        if (DebugDrawDataChunks)
        {
            foreach (var chunk in m_database.DataChunks)
            {
                if (DebugDrawChunkLod < 0 || DebugDrawChunkLod == chunk.Lod)
                {
                    var bounds = m_database.GetChunkBounds(chunk);

                    if (DebugDrawChunkObjects)
                    {
                        var entities = m_database.GetChunkLoadedEntities(chunk);
                        var entityColor = new Color(EntityColor, 0.3f);

                        var groups = m_database.GetChunkLoadedGroups(chunk);
                        var groupColor = new Color(GroupColor, 0.3f);

                        foreach (var entity in entities)
                        {
                            if (entity is not null)
                            {
                                var entityBounds = entity.PositionComp.WorldAABB;
                                batch.Add(ref entityBounds, entityColor);
                                MyRenderProxy.DebugDrawArrow3D(bounds.Center, entityBounds.Center, DataChunkColor, entityColor);
                            }
                        }

                        foreach (var group in groups)
                        {
                            if (group is not null)
                            {
                                var groupBounds = group.GetWorldBounds();
                                batch.Add(ref groupBounds, groupColor);
                                MyRenderProxy.DebugDrawArrow3D(bounds.Center, groupBounds.Center, DataChunkColor, groupColor);
                            }
                        }
                    }

                    if (chunk.Lod > 0)
                    {
                        var offset = bounds.Size * 0.005;
                        bounds.Min -= offset;
                        bounds.Max += offset;
                    }

                    // Base Color
                    var color = GetChunkColor(chunk);
                    
                    // Chunks that are not loaded, or not fully loaded, flash between orange and
                    // their base colour.
                    if (!m_database.IsLoaded(chunk) || !m_database.IsFullyLoaded(chunk))
                        color = Color.Lerp(UnloadedDataChunkColor, color, flashingLerp);

                    batch.Add(ref bounds, color);
                }
            }
        }

        // Draws each valid view's box per LOD, or its single explicit box, labelled at the LOD 0
        // centre with the viewer entity's text, or with its id when the entity is not in the
        // scene.
        if (DebugDrawViews)
        {
            for (int i = 0; i < m_views.UsedLength; ++i)
            {
                var view = m_views[i];

                if (!view.IsValid)
                    continue;

                var textPos = Vector3D.Zero;

                if (view.PerLodRanges is not null)
                {
                    for (int lod = 0; lod < view.PerLodRanges.Length; ++lod)
                    {
                        Color lodColor;
                        if (DebugDrawColorLods)
                            lodColor = MyClipmap.GetLodColor(lod);
                        else
                            lodColor = EmptyChunkColor;

                        var bounds = GetBounds(view, lod);
                        var worldBounds = Database.GetRangeBounds(ref bounds, lod);

                        if (lod == 0)
                            textPos = worldBounds.Center;

                        batch.Add(ref worldBounds, lodColor);
                    }
                }
                else
                {
                    var bounds = GetBounds(view, 0);
                    var worldBounds = Database.GetRangeBounds(ref bounds, 0);
                    textPos = worldBounds.Center;
                    batch.Add(ref worldBounds, EmptyChunkColor);
                }

                if (view.Viewer != EntityId.Null)
                {
                    if (!Scene.TryGetEntity(view.Viewer, out var entity))
                        MyRenderProxy.DebugDrawText3D(textPos, view.Viewer.ToString(), EmptyChunkColor, 1.0f, true);
                    else
                        MyRenderProxy.DebugDrawText3D(textPos, entity.ToString(), EmptyChunkColor, 1.0f, true);
                }
            }
        }

        batch.Dispose();
    }

    public HashSetReader<MyEntity> UnloadingEntities => Database.UnloadingEntities;
    internal MyEntityGridDatabase Database => m_database;

    public MyEntityGridDatabase.Settings Settings { get => m_settings; private set => m_settings = value; }
    /// <summary>
    /// Yields an empty sequence.
    /// </summary>
    public IEnumerable<MyStringHash> PersistedTags { get { yield break;} }
    public IEnumerable<string> DataFolders => MyEntityGridDatabase.DataFolders;
    public bool Default => true;

    public void Save()
    {
        m_database.Save();
    }

    /// <summary>
    /// Locks on the same object as UpdateChunks, so tracking changes never interleave with an
    /// update pass.
    /// </summary>
    public void AddEntity(MyEntity entity)
    {
        lock (m_database)
        {
            m_database.TrackEntity(entity);
        }
    }

    public void RemoveEntity(MyEntity entity)
    {
        lock (m_database)
        {
            m_database.UnTrackEntity(entity);
        }
    }

    public void AddGroup(MyGroup group)
    {
        lock (m_database)
        {
            m_database.TrackGroup(group);
        }
    }

    public void RemoveGroup(MyGroup group)
    {
        lock (m_database)
        {
            m_database.UnTrackGroup(group);
        }
    }

    /// <summary>
    /// PendingCount is the number of dependent chunks not yet fully loaded. Listener becomes null
    /// after RemoveListener.
    /// </summary>
    private struct Waiter
    {
        public IMyPersistenceViewListener Listener;
        public int PendingCount;

        public Waiter(IMyPersistenceViewListener listener)
        {
            Listener = listener;
            PendingCount = 0;
        }
    }
}
