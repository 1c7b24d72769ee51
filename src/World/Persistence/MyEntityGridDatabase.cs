/*
 * Keeps a disk-backed index of the scene. The world is split into a cubic grid of chunks at
 * several LODs, and the index records which saved entities and groups overlap each chunk. Three
 * trackers share one base class: chunks hold sets of object ids, while the entity and group
 * trackers hold each object's chunk range and LOD, and each Update turns scene moves and resizes
 * into chunk membership changes. Loading a chunk queues its objects, and an ObjectLoader worker
 * reads their files into staging scenes, gathering groups that share entities so they load
 * together. The next Update on the main thread merges staged objects into the live scene, while
 * unloads persist data through the session persistence and destroy entities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using VRage;
using VRage.Collections;
using VRage.Collections.Graph;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.ParallelWorkers;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRage.Voxels;
using VRageMath;

namespace Medieval.World.Persistence
{
	/// <summary>
	/// Owns one tracker per object kind plus the loader. The trackers reach each other, the scene
	/// and the persistence through this instance, so the order in which the constructor creates
	/// them matters.
	/// </summary>
	public sealed class MyEntityGridDatabase
	{

		/// <summary>
		/// This is an inner class that tracks an object type (a specific type of <see cref="IMyObjectIdentifier"/>)
		/// Known types of trackers are chunk, entity and group.
		/// </summary>
		private abstract class DataTracker<TKey, TObject, TSerialized> where TSerialized : class, IPersistentObject
		{
			protected readonly MyEntityGridDatabase Database;
			/// <summary>
			/// Objects whose data is in memory. This dictionary is also the lock object
			/// (SyncObject), so Loaded and PendingLoad are guarded together.
			/// </summary>
			protected readonly Dictionary<TKey, TObject> Loaded;
			/// <summary>
			/// Keys queued or being read. Add and EnqueueLoad refuse a key that is in either this
			/// set or Loaded, and FinishLoading moves a key from here into Loaded.
			/// </summary>
			protected readonly HashSet<TKey> PendingLoad;

			/// <summary>
			/// Contains what to load next (entities are a special case) must be thread safe because <see cref="ObjectLoader"/>
			/// reads from the concurrent queue while the main thread may enqueue more work.
			/// </summary>
			internal readonly MyConcurrentQueue<TKey> ToLoadNext;

			/// <summary>
			/// Cache for deserialized objects.
			/// </summary>
			protected readonly MyConcurrentDictionary<TKey, TSerialized> SerializedCache;

			/// <summary>
			/// Pending work for this tracker's <see cref="ObjectLoader"/>.
			/// </summary>
			protected readonly HashSet<WorkHandle> PendingWork;

			/// <summary>
			/// All four keyed collections share the comparer; when none is given, the key type's
			/// default equality is used.
			/// </summary>
			protected DataTracker(MyEntityGridDatabase database, IEqualityComparer<TKey> comparer = null)
			{
				Database = database;
				comparer = comparer ?? EqualityComparer<TKey>.Default;
				Loaded = new Dictionary<TKey, TObject>(comparer);
				PendingLoad = new HashSet<TKey>(comparer);
				ToLoadNext = new MyConcurrentQueue<TKey>();
				SerializedCache = new MyConcurrentDictionary<TKey, TSerialized>(comparer);
				PendingWork = new HashSet<WorkHandle>(WorkHandle.Comparer);
			}

			/// <summary>
			/// Relative path of the key's file inside the session persistence; existence checks,
			/// reads, writes and deletes all go through it.
			/// </summary>
			protected abstract string GetPath(TKey key);
			/// <summary>
			/// Recovers the key from a file path in the form GetPath writes; used when scanning
			/// data folders.
			/// </summary>
			public abstract TKey ParsePath(string filePath);

			protected MySessionPersistence Persistence => Database.Persistence;
			/// <summary>
			/// Returns Loaded itself, so code that writes lock (Loaded) directly takes this same
			/// lock.
			/// </summary>
			protected object SyncObject => Loaded;
			protected abstract string DataName { get; }
			protected abstract string DataPath { get; }

			/// <summary>
			/// Reads serialized data from a stream.
			/// </summary>
			public abstract TSerialized LoadSerialized(Stream sourceStream);

			/// <summary>
			/// Converts serialized data to tracked data.
			/// </summary>
			public abstract void Deserialize(TSerialized serialized, out TObject obj);

			/// <summary>
			/// Converts tracked data to serialized data.
			/// </summary>
			protected abstract TSerialized Serialize(TKey key, in TObject obj);

			/// <summary>
			/// Adds a new entry.
			/// </summary>
			/// <param name="key">unique identifier of the new entry.</param>
			/// <param name="obj">object to track.</param>
			/// <returns>true if this entry was added.</returns>
			public virtual bool Add(TKey key, TObject obj)
			{
				lock (SyncObject)
				{
					// A key that is already loaded or being loaded is rejected, so a load in
					// flight cannot be overwritten; the caller sees false.
					if (Loaded.ContainsKey(key) == false && PendingLoad.Contains(key) == false)
					{
						Loaded.Add(key, obj);
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Removes an object and deletes it from persistence.
			/// </summary>
			public virtual void Remove(TKey key)
			{
				lock (SyncObject)
				{
					Loaded.Remove(key);
					// The file is deleted even when the key was not loaded, so removing an
					// unloaded key still erases its stored data.
					Persistence.Delete(GetPath(key));
				}
			}


			/// <summary>
			/// Enqueues a load of an object identified by <paramref name="key"/>.
			/// </summary>
			/// <param name="key">Unique identifier of the object to load.</param>
			/// <returns>true if this object is being loaded.</returns>
			public virtual bool EnqueueLoad(TKey key)
			{
				lock (SyncObject)
				{
					if (Loaded.ContainsKey(key) == false && PendingLoad.Contains(key) == false)
					{
						// The queue feeds the loader worker. PendingLoad records the key so that
						// repeated requests and Unload can see it before the worker is done.
						ToLoadNext.Enqueue(key);
						PendingLoad.Add(key);
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Requests an unload of an object identified by <paramref name="key"/>.
			/// </summary>
			/// <param name="key">Unique identifier of the object to load.</param>
			public virtual void Unload(TKey key)
			{
				// Persisting and the unload hook run after the lock is released. The object has
				// already left Loaded by then, so lookups made during them miss it.
				TObject loaded;
				lock (SyncObject)
				{
					// If it's only enqueued, force it to not load again
					if (PendingLoad.Remove(key))
					{
						// Make sure the key is no longer in the queue.
						ToLoadNext.Remove(key);
						return;
					}

					// A key that is neither pending nor loaded needs no work.
					if (Loaded.TryGetValue(key, out loaded) == false)
						return;

					Loaded.Remove(key);
				}

				Persist(key, loaded);
				OnUnload(key, loaded);
			}

			/// <summary>
			/// Persists current loaded data for all known items.
			/// </summary>
			public virtual void PersistAllLoaded()
			{
				// Walks Loaded without taking the lock. Entries stay loaded; only their files are
				// rewritten.
				foreach (var pair in Loaded)
				{
					Persist(pair.Key, pair.Value);
				}
			}

			/// <summary>
			/// Returns a reader of loaded keys of this type.
			/// </summary>
			public CollectionReader<TKey> GetLoaded()
			{
				return new CollectionReader<TKey>(Loaded.Keys);
			}

			/// <summary>
			/// Persists an object <paramref name="obj"/> identified by <paramref name="key"/>.
			/// </summary>
			/// <param name="key">Unique identifier of the object to persist.</param>
			/// <param name="obj">Actual data to persist</param>
			protected virtual void Persist(TKey key, TObject obj)
			{
				// Serialize may return null, and the overload taking serialized data turns null
				// into deleting the file.
				TSerialized serialized = Serialize(key, obj);
				Persist(key, serialized);
			}

			/// <summary>
			/// Check if an object with id <paramref name="key"/> exists.
			/// </summary>
			public bool Exists(TKey key)
			{
				// True for a loaded object even before any file was written, or for an unloaded
				// one whose file exists on disk.
				return Loaded.ContainsKey(key) || Persistence.FileExists(GetPath(key));
			}

			/// <summary>
			/// Loads an object from disk or cache.
			/// </summary>
			/// <param name="key">Unique identifier of the object to load.</param>
			/// <returns>Deserialized data or null if it failed to load.</returns>
			public virtual TSerialized LoadSerialized(TKey key)
			{
				// The cache is checked first, so data persisted or read earlier in this session
				// comes back without touching disk. The same cached object is returned to every
				// caller.
				if (SerializedCache.TryGetValue(key, out var serialized))
				{
					return serialized;
				}

				string filePath;
				try
				{
					filePath = GetPath(key);
					// A missing file is logged and yields null, the same result as a read failure,
					// so callers only check for null.
					if (Persistence.FileExists(filePath) == false)
					{
						Database.Log.Error($"Could not load {DataName.ToLowerInvariant()} '{key}': File {filePath} does not exist.");
						return null;
					}

					using (Stream sourceStream = Persistence.OpenRead(filePath))
					{
						TSerialized deserialized = LoadSerialized(sourceStream);
						// The parsed object is cached, so a later load of the same key from any
						// thread skips the disk read.
						SerializedCache[key] = deserialized;
						return deserialized;
					}
				}
				catch (Exception ex)
				{
					// Any exception from building the path, opening or parsing is logged by its
					// message and becomes a null result.
					Database.Log.Error($"Could not load {DataName.ToLowerInvariant()} '{key}': {ex.Message}");
				}

				return null;
			}

			/// <summary>
			/// Serializes and persists the loaded object identified by <paramref name="key"/>.
			/// </summary>
			/// <param name="key">Unique identifier of the object to persist.</param>
			protected virtual void Persist(TKey key)
			{
				// A key that is not loaded is skipped without writing anything.
				if (Loaded.TryGetValue(key, out var obj) == false)
					return;

				TSerialized serialized = Serialize(key, obj);
				Persist(key, serialized);
			}

			protected virtual void Persist(TKey key, TSerialized serializedData)
			{
				// The cache is updated before the write, so a load right after returns the new
				// data even while the write is outstanding. A null stored here makes later cache
				// hits return null too.
				SerializedCache[key] = serializedData;

				string filePath = GetPath(key);
				if (serializedData == null)
				{
					// Null serialized data means nothing should be kept, so the file is removed
					// instead of written.
					Persistence.Delete(filePath);
				}
				else
				{
					Persistence.WriteAsync(filePath, serializedData);
				}
			}

			/// <summary>
			/// An update method called before database update logic is run
			/// </summary>
			public abstract void Update();

			/// <summary>
			/// Blocks until all pending jobs related to this tracker have finished.
			/// </summary>
			public void WaitForPendingWork()
			{
				// Iterates a copy of the set, so handles added or removed while waiting cannot
				// break the enumeration.
				foreach (WorkHandle worker in PendingWork.ToList())
				{
					worker.ExecuteOrWait();
				}
			}

			/// <summary>
			/// Tries to get the loaded <typeparamref name="TObject"/> with key <paramref name="key"/>.
			/// </summary>
			public bool TryGet(TKey key, out TObject value)
			{
				// Reads Loaded without locking.
				return Loaded.TryGetValue(key, out value);
			}

			/// <summary>
			/// Checks if this entry is currently loaded.
			/// </summary>
			public bool IsLoaded(TKey key)
			{
				return Loaded.ContainsKey(key);
			}

			/// <summary>
			/// Checks if this entry is currently queued for load.
			/// </summary>
			public bool IsQueued(TKey key)
			{
				// Loaded is the same object as SyncObject, so this excludes Add, EnqueueLoad,
				// Unload and FinishLoading.
				lock (Loaded)
				{
					return PendingLoad.Contains(key);
				}
			}

			/// <summary>
			/// Triggered before an object is unloaded.
			/// </summary>
			/// <param name="key">Unique key of the object being unloaded.</param>
			/// <param name="obj">Object being unloaded.</param>
			protected virtual void OnUnload(TKey key, TObject obj)
			{
			}

			/// <summary>
			/// Triggered after an object is loaded.
			/// </summary>
			/// <param name="key">Unique key of the object loaded.</param>
			/// <param name="obj">Object that was loaded.</param>
			protected virtual void OnLoad(TKey key, TObject obj)
			{
			}

			/// <summary>
			/// Finishes the loading of entry <paramref name="key"/>
			/// </summary>
			public virtual void FinishLoading(TKey key, TObject data)
			{
				// Someone might have requested this data's unload while we were loading it.
				lock (SyncObject)
				{
					// Only keys still pending are added. Unload takes a key out of PendingLoad, so
					// data for a key unloaded while it was being read is dropped here.
					if (PendingLoad.Remove(key))
					{
						Loaded.Add(key, data);
					}
				}
			}

			/// <summary>
			/// Clears only the pending state, so a later EnqueueLoad can request the key again.
			/// </summary>
			public virtual void FailLoading(TKey key)
			{
				lock (SyncObject)
				{
					PendingLoad.Remove(key);
					// A failed load only clears the object's pending state; its file is kept.
				}
			}
			
			private void CheckThread()
			{
				Database.CheckThread();
			}
		}
		/// <summary>
		/// Tracks chunk contents: for each chunk in memory, the ids of entities and groups
		/// overlapping it. m_chunks is the index of chunks with stored content and is written to
		/// the index file. A chunk not in the index is treated as empty without any disk read.
		/// </summary>
		private class ChunkTracker : DataTracker<ChunkId, ChunkTracker.ChunkData, MySerializedWorldChunk>
		{
			/// <summary>
			/// Value type holding two set references. Copies share the sets, so adding to a set
			/// through any copy is seen everywhere, but replacing a set must be written back to the
			/// dictionary that holds the struct.
			/// </summary>
			public struct ChunkData
			{
				/// <summary>
				/// Gets whether this chunk yielded no content
				/// </summary>
				public bool Empty => CollectionExtensions.IsNullOrEmpty(Entities) && CollectionExtensions.IsNullOrEmpty(Groups);
				public HashSet<EntityId> Entities;
				public HashSet<GroupId> Groups;
				public static ChunkData Create()
				{
					return new ChunkData
					{
						Entities = new HashSet<EntityId>(EntityId.Comparer),
						Groups = new HashSet<GroupId>(GroupId.Comparer)
					};
				}
			}
			/// <summary>
			/// Chunks that have content on disk or were given content this session. It is
			/// concurrent because LoadSerialized reads it on the loader thread.
			/// </summary>
			private readonly MyConcurrentHashSet<ChunkId> m_chunks;
			/// <summary>
			/// Chunks already removed from Loaded whose objects are still loaded because they also
			/// overlap a loaded chunk. Their member sets must stay current until those objects
			/// leave.
			/// </summary>
			private readonly Dictionary<ChunkId, ChunkData> m_auxiliaryChunks;
			/// <summary>
			/// Unload requests gathered for UpdateRemoval. The swap set collects keys that were not
			/// loaded yet, so they are retried on the next call.
			/// </summary>
			private HashSet<ChunkId> m_toUnload;
			private HashSet<ChunkId> m_toUnloadSwap;
			private double m_gridSize;
			private double m_lodSizeThreshold;
			/// <summary>
			/// GridSize, LodSizeThreshold and MaxLod start from the constructor's settings and are
			/// replaced by the saved ones when LoadData finds an index file.
			/// </summary>
			private byte m_maxLod;

			public CollectionReader<ChunkId> Chunks => new CollectionReader<ChunkId>(m_chunks);
			public double GridSize => m_gridSize;

			public double LodSizeThreshold
			{
				get { return m_lodSizeThreshold; }
				set { m_lodSizeThreshold = value; }
			}

			public int MaxLod => m_maxLod;

			public ChunkTracker(MyEntityGridDatabase database, Settings defaultSettings) : base(database, ChunkId.Comparer)
			{
				m_chunks = new MyConcurrentHashSet<ChunkId>();
				m_auxiliaryChunks = new Dictionary<ChunkId, ChunkData>(ChunkId.Comparer);
				m_toUnload = new HashSet<ChunkId>(ChunkId.Comparer);
				m_toUnloadSwap = new HashSet<ChunkId>(ChunkId.Comparer);
				m_gridSize = defaultSettings.GridSize;
				m_lodSizeThreshold = defaultSettings.LodSizeThreshold;
				m_maxLod = defaultSettings.MaxLod;
			}

			public void LoadData()
			{
				// Without an index file the tracker keeps the constructor settings and an empty
				// chunk index.
				if (Persistence.FileExists(ChunkIndexFile) == false)
					return;
				using (var stream = Persistence.OpenRead(ChunkIndexFile))
				{
					// Fills m_chunks from the index and takes the settings the world was saved
					// with, which override those given to the constructor.
					MySerializedWorldChunkIndex.Deserialize(stream, out var settings, m_chunks);
					m_gridSize = settings.GridSize;
					m_lodSizeThreshold = settings.LodSizeThreshold;
					m_maxLod = settings.MaxLod;
				}
			}

			/// <summary>
			/// Removes content from memory that is no longer needed (<see cref="m_toUnload"/>)
			/// </summary>
			public void UpdateRemoval()
			{
				// Queued unloads run before the aux check, so a chunk that has just become
				// auxiliary is examined in the same call.
				if (m_toUnload.Count > 0)
					UnloadQueued();

				CheckAuxChunks();
			}

			private void UnloadQueued()
			{
				var entityTracker = Database.Entities;
				var groupTracker = Database.Groups;

				// Each queued chunk is persisted and removed from Loaded. Its objects are unloaded
				// unless they still overlap some chunk that stays loaded; in that case the chunk
				// becomes auxiliary so their membership keeps being tracked.
				foreach (var chunk in m_toUnload)
				{
					// A chunk still being read is not in Loaded yet, so it is carried to the next
					// call through the swap set.
					if (!Loaded.TryGetValue(chunk, out var data))
					{
						m_toUnloadSwap.Add(chunk);
						continue;
					}
					
					Persist(chunk, data);
					Loaded.Remove(chunk);

					bool isAuxChunk = false;
					if (!data.Entities.IsNullOrEmpty())
					{
						foreach (var objectEntry in data.Entities)
						{
							if (entityTracker.TryGet(objectEntry, out var objectData))
							{
								// AnyChunkLoaded ignores chunks queued for unload, so objects that
								// only span chunks being unloaded in this pass are unloaded. An
								// entity spanning chunks A and B where only A is unloaded keeps A
								// as an auxiliary chunk.
								if (AnyChunkLoaded(ref objectData.Range, objectData.Lod))
									isAuxChunk = true;
								else
									entityTracker.Unload(objectEntry);
							}
						}
					}

					if (!data.Groups.IsNullOrEmpty())
					{
						
						foreach (var objectEntry in data.Groups)
						{
							if (groupTracker.TryGet(objectEntry, out var objectData))
							{
								if (AnyChunkLoaded(ref objectData.Range, objectData.Lod))
									isAuxChunk = true;
								else
									groupTracker.Unload(objectEntry);
							}
						}
					}

					if (isAuxChunk)
					{
						lock (m_auxiliaryChunks)
						{
							m_auxiliaryChunks[chunk] = data;
						}
					}
				}
				// After the clear, swapping leaves only the deferred keys in m_toUnload. When
				// nothing was deferred, both sets stay empty.
				m_toUnload.Clear();

				if (m_toUnloadSwap.Count > 0)
					MyUtils.Swap(ref m_toUnloadSwap, ref m_toUnload);
			}

			/// <summary>
			/// Frees an auxiliary chunk once none of its entities or groups is loaded: the chunk is
			/// persisted and forgotten. Chunks pending a reload are skipped because FinishLoading
			/// will fold their aux contents back in.
			/// </summary>
			private void CheckAuxChunks()
			{
				List<ChunkId> remove = null;
				var entityTracker = Database.Entities;
				var groupTracker = Database.Groups;
				foreach (var pair in m_auxiliaryChunks)
				{
					lock (PendingLoad)
					{
						if (PendingLoad.Contains(pair.Key))
							continue; // It might be reloaded, can't check this one now.
					}
					bool shouldCollect = true;
					if (pair.Value.Entities != null)
					{
						foreach (EntityId entity in pair.Value.Entities)
						{
							if (!entityTracker.IsLoaded(entity))
								continue;
							shouldCollect = false;
							break;
						}
					}

					if (pair.Value.Groups != null && shouldCollect)
					{
						foreach (GroupId group in pair.Value.Groups)
						{
							if (!groupTracker.IsLoaded(group))
								continue;
							shouldCollect = false;
							break;
						}
					}

					if (shouldCollect)
					{
						// Persisting records the chunk's final membership before its in-memory
						// entry is dropped.
						Persist(pair.Key, pair.Value);
						remove = remove ?? new List<ChunkId>();
						remove.Add(pair.Key);
					}
				}

				if (remove == null)
					return;
				// Entries are removed after the loop because a dictionary cannot change while it
				// is being enumerated.
				for (int i = 0; i < remove.Count; i++)
				{
					m_auxiliaryChunks.Remove(remove[i]);
				}
			}
			
			/// <summary>
			/// Enqueues this chunk for load. This chunk's objects will also be loaded.
			/// If this chunk is fully loaded it will be automatically unloaded later.
			/// </summary>
			public override bool EnqueueLoad(ChunkId key)
			{
				lock (Loaded)
				{
					// Requesting a chunk that is loaded or already loading cancels any queued
					// unload, so an unload followed by a load within one update keeps the chunk.
					if (Loaded.ContainsKey(key) || PendingLoad.Contains(key))
					{
						m_toUnload.Remove(key);
						return true;
					}

					// A chunk missing from the index has nothing on disk. It becomes loaded at
					// once with empty data and is never queued for the loader.
					if (m_chunks.Contains(key) == false)
					{
						// This is an empty chunk.
						Loaded.Add(key, default(ChunkData));
						return true;
					}

					// The base call takes the same lock again, which is allowed because Monitor
					// locks are re-entrant.
					return base.EnqueueLoad(key);
				}
			}

			/// <summary>
			/// Requests the unload of a chunk and its contents.
			/// </summary>
			public override void Unload(ChunkId key)
			{
				lock (Loaded)
				{
					// A key still waiting in the queue is removed and unmarked. Nothing was read
					// yet, so there is nothing to persist.
					if (ToLoadNext.Remove(key))
					{
						// If the ID was still scheduled for load remove it from the pending list too.
						PendingLoad.Remove(key);
						return;
					}

					// Keys that are neither loaded nor loading are ignored.
					if (Loaded.ContainsKey(key) == false && PendingLoad.Contains(key) == false)
						return;

					// The chunk is only marked here. UnloadQueued does the work, and a chunk still
					// being read waits there until it reaches Loaded.
					m_toUnload.Add(key);
				}
			}

			/// <summary>
			/// Writes auxiliary chunks, then loaded chunks, then the index. The index goes last
			/// because persisting an empty chunk removes it from m_chunks, and the index must
			/// reflect that.
			/// </summary>
			public override void PersistAllLoaded()
			{
				lock (m_auxiliaryChunks)
				{
					foreach (var chunk in m_auxiliaryChunks)
					{
						Persist(chunk.Key, chunk.Value);
					}
				}

				base.PersistAllLoaded();

				try
				{
					Settings settings = new Settings
					{
						GridSize = m_gridSize,
						LodSizeThreshold = m_lodSizeThreshold,
						MaxLod = m_maxLod
					};
					using (var stream = Persistence.OpenCreate(ChunkIndexFile))
					{
						MySerializedWorldChunkIndex.Serialize(stream, settings, m_chunks);
					}
				}
				catch (Exception ex)
				{
					// The failure is logged as critical and rethrown, so the save as a whole
					// fails.
					Database.Log.Critical("Possible loss of data: While persisting chunk index: {0}", ex.Message);
					throw;
				}
			}

			/// <summary>
			/// Terminates the loading of a chunk.
			/// </summary>
			public override void FinishLoading(ChunkId key, ChunkData data)
			{
				// Contents collected while the chunk was auxiliary, such as objects that entered
				// it during the load, are merged into the data read from disk. The aux entry is
				// then dropped before the chunk moves into Loaded.
				lock (m_auxiliaryChunks)
				{
					if (m_auxiliaryChunks.TryGetValue(key, out var auxiliary))
					{
						MergeToHashSet(ref data.Entities, auxiliary.Entities);
						MergeToHashSet(ref data.Groups, auxiliary.Groups);
						m_auxiliaryChunks.Remove(key);
					}

					base.FinishLoading(key, data);
				}
			}

			/// <summary>
			/// If the target is empty, it takes the source itself when that is a HashSet (the two
			/// then share one set) or else a copy. Otherwise the source is unioned into the target.
			/// An empty source changes nothing.
			/// </summary>
			private void MergeToHashSet<T>(ref HashSet<T> to, ICollection<T> from)
			{
				if (from.IsNullOrEmpty())
					return;
				if (to.IsNullOrEmpty())
					to = (from as HashSet<T>) ?? new HashSet<T>(from);
				else
					to.UnionWith(from);
			}

			/// <summary>
			/// A chunk missing from the index yields the shared Empty instance without touching
			/// disk or the cache.
			/// </summary>
			public override MySerializedWorldChunk LoadSerialized(ChunkId key)
			{
				lock (Loaded)
				{
					if (m_chunks.Contains(key) == false)
						return MySerializedWorldChunk.Empty;
				}

				return base.LoadSerialized(key);
			}

			/// <summary>
			/// Only indexed chunks are written, so a chunk that never had content creates no file.
			/// </summary>
			protected override void Persist(ChunkId key, ChunkData obj)
			{
				if (m_chunks.Contains(key))
					base.Persist(key, obj);
			}

			/// <summary>
			/// An auxiliary chunk is serialized from its aux entry, because Loaded no longer holds
			/// it.
			/// </summary>
			protected override void Persist(ChunkId key)
			{
				if (m_auxiliaryChunks.TryGetValue(key, out var chunkData))
				{
					var serialized = Serialize(key, chunkData);
					Persist(key, serialized);
					return;
				}

				base.Persist(key);
			}

			/// <summary>
			/// The folder is chosen from the hash of the chunk id, which spreads chunk files across
			/// subfolders.
			/// </summary>
			protected override string GetPath(ChunkId key)
			{
				return MyEntityGridDatabase.ChunkPathFromId(Database.HashChunkId(ref key), key);
			}

			public override ChunkId ParsePath(string filePath)
			{
				// Expects the X_Y_Z_Lod file name that ChunkPathFromId writes. For 3_-1_0_2.chunk
				// this gives position (3,-1,0) at LOD 2; a malformed name throws from int.Parse or
				// the indexing.
				var segments = Path.GetFileNameWithoutExtension(filePath).Split('_');

				Vector3I position;
				position.X = int.Parse(segments[0]);
				position.Y = int.Parse(segments[1]);
				position.Z = int.Parse(segments[2]);
				int lod = int.Parse(segments[3]);

				return new ChunkId(position, lod);
			}

			protected override string DataName => "Chunk";
			protected override string DataPath => ChunksPath;

			public override void Update()
			{
			}

			public override MySerializedWorldChunk LoadSerialized(Stream sourceStream)
			{
				return MySerializedWorldChunk.Deserialize(sourceStream);
			}

			public override void Deserialize(MySerializedWorldChunk serialized, out ChunkData data)
			{
				// Null input gives default data, with both sets null.
				if (serialized == null)
				{
					data = default(ChunkData);
					return;
				}

				if (serialized.Entities.IsNullOrEmpty())
				{
					data.Entities = null;
				}
				else
				{
					data.Entities = new HashSet<EntityId>(serialized.Entities, EntityId.Comparer);
				}

				if (serialized.Groups.IsNullOrEmpty())
				{
					data.Groups = null;
				}
				else
				{
					// Groups are stored as closures, which are arrays of ids, and are flattened
					// into one set here. Closure boundaries are rebuilt by CollectGroupClosure
					// when the chunk is saved.
					data.Groups = new HashSet<GroupId>(GroupId.Comparer);
					foreach (var closure in serialized.Groups)
					{
						data.Groups.UnionWith(closure);
					}
				}
			}

			protected override MySerializedWorldChunk Serialize(ChunkId key, in ChunkData data)
			{
				// Empty data serializes to null, which Persist turns into deleting the file and
				// removing the chunk from the index.
				if (data.Empty)
					return null;
				var groupClosure = CollectGroupClosure(data.Groups);

				return new MySerializedWorldChunk
				{
					Id = key,
					Entities = data.Entities?.ToArray(),
					Groups = groupClosure
				};
			}

			/// <summary>
			/// For each group in the chunk, writes the whole closure it belongs to as one array, so
			/// loading the chunk enqueues connected groups together. included keeps any closure
			/// from being written twice. For chunk groups 1 and 2 in one closure and group 3 in
			/// none, the result holds one array for the closure and one array containing only 3.
			/// </summary>
			private GroupId[][] CollectGroupClosure(HashSet<GroupId> chunkGroups)
			{
				if (chunkGroups.IsNullOrEmpty())
					return null;
				var tracker = Database.Groups;
				// Both pooled collections are released when the method ends; only the new array
				// escapes.
				using var _1 = PoolManager.Get(out List<GroupId[]> arrays);
				using var _2 = PoolManager.Get(out HashSet<GroupId> included);
				foreach (var group in chunkGroups)
				{
					if (included.Add(group))
					{
						if (!tracker.Closures.TryGetValue(group, out var closure))
						{
							arrays.Add(new[] { group });
							continue;
						}
						GroupId[] closureGroupIds = new GroupId[closure.Groups.Count];

						included.UnionWith(closure.Groups);
						int i = 0;
						foreach (var closureGroup in closure.Groups)
							closureGroupIds[i++] = closureGroup;
						arrays.Add(closureGroupIds);
					}
				}

				return arrays.ToArray();
			}

			/// <summary>
			/// Queues every entity and group listed in the chunk; EnqueueLoad rejects those already
			/// loaded or pending.
			/// </summary>
			protected override void OnLoad(ChunkId key, ChunkData obj)
			{
				if (!obj.Entities.IsNullOrEmpty())
				{
					EntityTracker entityTracker = Database.Entities;
					foreach (EntityId entity in obj.Entities)
						entityTracker.EnqueueLoad(entity);
				}

				if (!obj.Groups.IsNullOrEmpty())
				{
					GroupTracker groupTracker = Database.Groups;
					foreach (GroupId group in obj.Groups)
						groupTracker.EnqueueLoad(group);
				}
			}

			/// <summary>
			/// Override to not store empty chunks. Therefore we also remove it from the index.
			/// </summary>
			protected override void Persist(ChunkId key, MySerializedWorldChunk serializedData)
			{
				// Null data means the chunk has become empty, so it leaves the index before the
				// base deletes its file.
				if (serializedData == null)
				{
					m_chunks.Remove(key);
				}

				base.Persist(key, serializedData);
			}

			public void ProcessObjectLodChange(GroupId groupId, ref ChunkObjectData currentData, ref ChunkObjectData newData)
			{
				ProcessObjectLodChange<GroupId>(SceneObjectType.Group, groupId, ref currentData, ref newData);
			}

			public void ProcessObjectLodChange(EntityId entityId, ref ChunkObjectData currentData, ref ChunkObjectData newData)
			{
				ProcessObjectLodChange<EntityId>(SceneObjectType.Entity, entityId, ref currentData, ref newData);
			}

			/// <summary>
			/// Updates this entity's chunk tracking to match the LOD <paramref name="newData"/>.
			/// </summary>
			private void ProcessObjectLodChange<TKey>(SceneObjectType type, TKey objectId, ref ChunkObjectData currentData, ref ChunkObjectData newData) where TKey : IMyObjectIdentifier
			{
				if (currentData.Range.IsValid)
				{
					// Unload it from the old chunks.
					foreach (Vector3I current in BoundingBoxI.EnumeratePoints(currentData.Range))
					{
						var key = new ChunkId(current, currentData.Lod);
						var chunkContents = GetChunkContents<TKey>(type, key);
						// Only chunks in Loaded or the aux map are edited; others have no member
						// set in memory.
						chunkContents?.Remove(objectId);
					}
				}

				// Load the entity to its new chunks.
				foreach (Vector3I current in BoundingBoxI.EnumeratePoints(newData.Range))
				{
					var newKey = new ChunkId(current, newData.Lod);
					// Can create an auxiliary chunk, or read the chunk file synchronously on this
					// thread, when the chunk is not in memory.
					var newChunkContent = GetOrLoadChunkContents<TKey>(type, newKey);
					// A count of 1 after a successful add means the set was empty, so the chunk
					// now has content and enters the index.
					if (newChunkContent.Add(objectId) && newChunkContent.Count == 1)
						m_chunks.Add(newKey);
				}
			}

			/// <summary>
			/// Updates this entity's chunk tracking to match the LOD <paramref name="newData"/>.
			/// </summary>
			public void ProcessObjectMove(GroupId groupId, ref ChunkObjectData current, ref ChunkObjectData newData)
			{
				this.ProcessObjectMove<GroupId>(SceneObjectType.Group, groupId, ref current, ref newData);
			}

			/// <summary>
			/// Updates this entity's chunk tracking to match the LOD <paramref name="newData"/>.
			/// </summary>
			public void ProcessObjectMove(EntityId entityId, ref ChunkObjectData current, ref ChunkObjectData newData)
			{
				this.ProcessObjectMove<EntityId>(SceneObjectType.Entity, entityId, ref current, ref newData);
			}

			/// <summary>
			/// Removes the object from the cells IterateDifference gives for (old, new) and adds it
			/// to those for (new, old). Both passes use the current LOD, and the callers only come
			/// here when the LOD is unchanged.
			/// </summary>
			private void ProcessObjectMove<TKey>(SceneObjectType type, TKey objectId, ref ChunkObjectData current, ref ChunkObjectData newData) where TKey : IMyObjectIdentifier
			{
				// Chunks that changed for this entity.
				foreach (Vector3I remove in BoundingBoxI.IterateDifference(current.Range, newData.Range))
				{
					var key = new ChunkId(remove, current.Lod);
					var chunkContents = this.GetChunkContents<TKey>(type, key);
					chunkContents?.Remove(objectId);
				}

				foreach (Vector3I add in BoundingBoxI.IterateDifference(newData.Range, current.Range))
				{
					var key = new ChunkId(add, current.Lod);
					var chunkContents = this.GetOrLoadChunkContents<TKey>(type, key);

					if (chunkContents.Add(objectId) && chunkContents.Count == 1)
						m_chunks.Add(key);
				}
			}

			[Conditional("DEBUG")]
			public void CheckObjectTracking<TKey>(SceneObjectType type, TKey objectId, ref ChunkObjectData currentData) where TKey : IMyObjectIdentifier
			{
				foreach (var chunk in currentData.Range.EnumeratePoints())
				{
					var chunkContents = GetChunkContents<TKey>(type, new ChunkId(chunk, currentData.Lod));
				}
			}

			public void OnObjectRemove(GroupId groupId, ref ChunkObjectData data)
			{
				this.OnObjectRemove<GroupId>(SceneObjectType.Group, groupId, ref data);
			}

			public void OnObjectRemove(EntityId entityId, ref ChunkObjectData data)
			{
				this.OnObjectRemove<EntityId>(SceneObjectType.Entity, entityId, ref data);
			}

			/// <summary>
			/// Removes the object from each in-memory chunk of its range. Chunks stay in the index
			/// even if their sets become empty, until persisting empty data takes them out.
			/// </summary>
			private void OnObjectRemove<TKey>(SceneObjectType type, TKey objectId, ref ChunkObjectData data) where TKey : IMyObjectIdentifier
			{
				foreach (var chunk in BoundingBoxI.EnumeratePoints(data.Range))
				{
					ChunkId chunkId = new ChunkId(chunk, data.Lod);
					HashSet<TKey> chunkContents = this.GetChunkContents<TKey>(type, chunkId);
					chunkContents?.Remove(objectId);
				}
			}

			public bool TryGetChunkContents<TKey>(SceneObjectType type, ChunkId chunk, out CollectionReader<TKey> contents) where TKey : IMyObjectIdentifier
			{
				// Looks in Loaded first, then in the auxiliary chunks.
				if (!Loaded.TryGetValue(chunk, out var chunkData) && !m_auxiliaryChunks.TryGetValue(chunk, out chunkData))
				{
					contents = default(CollectionReader<TKey>);
					return false;
				}

				// The as-cast yields null when TKey is not the id type that matches type.
				if (type == SceneObjectType.Entity)
					contents = chunkData.Entities as HashSet<TKey>;
				else
					contents = chunkData.Groups as HashSet<TKey>;

				return true;
			}

			private HashSet<TKey> GetChunkContents<TKey>(SceneObjectType type, ChunkId chunk) where TKey : IMyObjectIdentifier
			{
				if (!Loaded.TryGetValue(chunk, out var chunkData) && !m_auxiliaryChunks.TryGetValue(chunk, out chunkData))
					return null;

				if (type == SceneObjectType.Entity)
				{
					return (chunkData.Entities as HashSet<TKey>);
				}
				return (chunkData.Groups as HashSet<TKey>);
			}

			/// <summary>
			/// Finds a chunk's member set, creating it if needed. Lookup order is Loaded, then aux.
			/// Otherwise the chunk becomes auxiliary: either brand new, or read from disk right
			/// here.
			/// </summary>
			private HashSet<TKey> GetOrLoadChunkContents<TKey>(SceneObjectType type, ChunkId chunk) where TKey : IMyObjectIdentifier
			{
				var dictionary = Loaded;
				if (!Loaded.TryGetValue(chunk, out var chunkData))
				{
					dictionary = m_auxiliaryChunks;
					if (!m_auxiliaryChunks.TryGetValue(chunk, out chunkData))
					{
						// A successful Add means the chunk had no stored content. Caching Empty
						// lets later reads of it skip the file lookup.
						if (m_chunks.Add(chunk))
						{
							SerializedCache[chunk] = MySerializedWorldChunk.Empty;
						}
						else
						{
							MySerializedWorldChunk serialized = LoadSerialized(chunk);
							Deserialize(serialized, out chunkData);
						}
						m_auxiliaryChunks[chunk] = chunkData;
					}
				}

				// A missing set is created and the struct written back to whichever dictionary
				// held it, since ChunkData is copied by value.
				if (type == SceneObjectType.Entity)
				{
					if (chunkData.Entities == null)
					{
						chunkData.Entities = new HashSet<EntityId>(EntityId.Comparer);
						dictionary[chunk] = chunkData;
					}
					return (chunkData.Entities as HashSet<TKey>);
				}
				if (chunkData.Groups == null)
				{
					chunkData.Groups = new HashSet<GroupId>(GroupId.Comparer);
					dictionary[chunk] = chunkData;
				}
				return (chunkData.Groups as HashSet<TKey>);
			}

			/// <summary>
			/// Used after an object finishes loading. It adds the object to every chunk of the
			/// range stored in its file, creating auxiliary entries for chunks not in memory, so
			/// chunk membership matches that range.
			/// </summary>
			public void IndexMissingChunks<TKey>(SceneObjectType objectType, TKey key, ref ChunkObjectData data) where TKey : IMyObjectIdentifier
			{
				foreach (var position in data.Range.EnumeratePoints())
				{
					var chunk = new ChunkId(position, data.Lod);
					var chunkData = GetOrLoadChunkContents<TKey>(objectType, chunk);
					chunkData.Add(key);
				}
			}

			public BoundingBoxD GetChunkBounds(ChunkId chunkId)
			{
				// A chunk at LOD n spans GridSize times 2^n per axis. With GridSize 32, chunk
				// (1,0,0) at LOD 1 covers x from 64 to 128.
				int multiplier = 1 << chunkId.Lod;
				var min = ((Vector3D)chunkId.Position) * GridSize * multiplier;
				var max = min + (GridSize * multiplier);
				return new BoundingBoxD(min, max);
			}

			public BoundingBoxD GetRangeBounds(ref BoundingBoxI range, int lod)
			{
				// Max is scaled the same way as Min, with no cell added. With GridSize 32 at LOD
				// 0, range 0..2 maps to 0..64, matching the ceiled Max that BoundsToChunks
				// produces.
				int multiplier = 1 << lod;
				var min = ((Vector3D)range.Min) * GridSize * multiplier;
				var max = ((Vector3D)range.Max) * GridSize * multiplier;
				return new BoundingBoxD(min, max);
			}

			public Vector3I FindChunkPosition(Vector3D worldPosition, int lod = 0)
			{
				// Floors the position divided by the chunk size, so x = -1 with GridSize 32 at LOD
				// 0 lies in chunk -1, not 0.
				int cellCount = 1 << lod;
				return (Vector3I)Vector3D.Floor(worldPosition / (GridSize * cellCount));
			}

			public BoundingBoxI BoundsToChunks(ref BoundingBoxD box, int lod)
			{
				// Min is floored and Max ceiled. A box from 10 to 40 on one axis with GridSize 32
				// at LOD 0 gives chunk range 0 to 2.
				double chunkGridSize = 1.0 / ((double)GridSize * (1 << lod));
				return new BoundingBoxI((Vector3I)Vector3D.Floor(box.Min * chunkGridSize), (Vector3I)Vector3D.Ceiling(box.Max * chunkGridSize));
			}

			public bool AreBoundsInsideLoadedChunk(ref BoundingBoxD box, byte lod)
			{
				var range = BoundsToChunks(ref box, lod);

				// If the range spans more chunks than are loaded it's cheaper to iterate the loaded chunks instead.
				if (range.Size.Size > Loaded.Count)
				{
					foreach (var loadedChunk in Loaded.Keys)
					{
						if (loadedChunk.Lod == lod && range.Contains(loadedChunk.Position))
							return true;
					}
				}
				else
				{
					foreach (var point in BoundingBoxI.EnumeratePoints(range))
					{
						if (Loaded.ContainsKey(new ChunkId(point, lod)))
							return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Chunks that are loaded or still loading count, but those queued for unload do not,
			/// so an object is kept only by chunks that will remain.
			/// </summary>
			public bool AnyChunkLoaded(ref BoundingBoxI range, byte lod)
			{
				lock (Loaded)
				{
					foreach (var point in BoundingBoxI.EnumeratePoints(range))
					{
						var chunk = new ChunkId(point, lod);
						if (!Loaded.ContainsKey(chunk) && !PendingLoad.Contains(chunk))
							continue;

						if (!m_toUnload.Contains(chunk))
							return true;
					}
				}

				return false;
			}

			public bool HasContent(ChunkId chunk)
			{
				return m_chunks.Contains(chunk);
			}

			/// <summary>
			/// True for a loaded chunk when none of its unloaded objects is still queued. Objects
			/// that are neither loaded nor queued, such as failed loads, do not hold it back; a
			/// chunk not in Loaded gives false.
			/// </summary>
			public bool IsContentFullyLoaded(ChunkId chunk)
			{
				if (TryGet(chunk, out var data))
				{
					GroupTracker groupsTracker = Database.Groups;
					EntityTracker entityTracker = Database.Entities;

					if (data.Entities != null)
					{
						// If there is any pending load to any object, this chunk is not fully loaded.
						foreach (var entityId in data.Entities)
						{
							if (entityTracker.IsLoaded(entityId))
								continue;

							// There is a chance that the entity exists in database but not as file (ex: inside a group).
							// Not loading it shouldn't prevent the chunk from unloading.
							// But if we enqueued load check again after it's done to ensure it is not loaded.
							if (entityTracker.IsQueued(entityId))
								return false;
						}
					}

					if (data.Groups != null)
					{
						foreach (var groupId in data.Groups)
						{
							if (groupsTracker.IsLoaded(groupId))
								continue;

							// There is a chance that the group exists in database but not as file.
							// Not loading it shouldn't prevent the chunk from unloading.
							// But if we enqueued load check again after it's done to ensure it is not loaded.
							if (groupsTracker.IsQueued(groupId))
								return false;
						}
					}
					return true;
				}
				return false;
			}

			public byte GetEntityLod(MyEntity entity)
			{
				BoundingBoxD entityBounds = entity.PositionComp.WorldAABB;
				return GetLodForBounds(ref entityBounds);
			}

			public byte GetLodForBounds(ref BoundingBoxD bounds)
			{
				// The LOD is the floored log2 of the Extents length divided by the threshold,
				// capped at MaxLod. With threshold 16, a length of 40 gives (int)2.5 = 2 and LOD
				// 1, while 200 gives 12, so LOD 3, capped to 2 by the default settings.
				return (byte)Math.Min(MathHelper.Log2Floor((int)(bounds.Extents.Length() / m_lodSizeThreshold)), m_maxLod);
			}
		}
		/// <summary>
		/// Tracks each saved top-level entity's chunk range and LOD. Scene move and resize events
		/// queue entities, and Update turns them into chunk membership changes. Entities in a
		/// tracked group are handed to the group tracker instead, which moves their closure.
		/// </summary>
		private sealed class EntityTracker : DataTracker<EntityId, ChunkObjectData, MySerializedEntity>
		{

			/// <summary>
			/// A collection containing only the entities with groups.
			/// </summary>
			private CollectionReader<EntityId> m_entityGroups;
			/// <summary>
			/// Set of entities to be reevaluated for chunk move/split/merge.
			/// </summary>
			private readonly HashSet<MyEntity> m_movedEntities;

			/// <summary>
			/// Set of entities to be reevaluated for chunk resize.
			/// </summary>
			private readonly HashSet<MyEntity> m_resizedEntities;

			/// <summary>
			/// Decides whether an entity that left all loaded chunks may be unloaded. It is called
			/// without a null check, so it must be set before Update processes such an entity.
			/// </summary>
			public Func<MyEntity, bool> UnloadCallback;

			/// <summary>
			/// Reads Database.Groups, so the group tracker must already exist; the database
			/// constructor creates Groups before Entities.
			/// </summary>
			public EntityTracker(MyEntityGridDatabase database) : base(database, EntityId.Comparer)
			{
				m_movedEntities = new HashSet<MyEntity>();
				m_resizedEntities = new HashSet<MyEntity>();
				m_entityGroups = database.Groups.EntitiesWithGroups;

				// The handlers stay subscribed until the parameterless Unload, which Close calls.
				Database.Scene.TopLevelEntityMoved += OnTrackedEntityMove;
				Database.Scene.TopLevelEntityResized += OnTrackedEntityResize;
			}

			public void Unload()
			{
				Database.Scene.TopLevelEntityMoved -= OnTrackedEntityMove;
				Database.Scene.TopLevelEntityResized -= OnTrackedEntityResize;
			}

			public void Add(MyEntity entity)
			{
				// A newly tracked entity starts with an invalid range. Unless a group handles it,
				// it is queued for resize so the next Update computes its LOD and chunks.
				if (Add(entity.Id, ChunkObjectData.Invalid) && !m_entityGroups.Contains(entity.Id))
				{
					// Schedule this entity for LOD analysis on next update.
					m_resizedEntities.Add(entity);
				}
			}

			/// <summary>
			/// Takes the entity out of its chunks, deletes its file, and drops any queued move or
			/// resize.
			/// </summary>
			public void Remove(MyEntity entity)
			{
				if (Loaded.TryGetValue(entity.Id, out var data))
				{
					Database.Chunks.OnObjectRemove(entity.Id, ref data);
					Remove(entity.Id);
					m_movedEntities.Remove(entity);
					m_resizedEntities.Remove(entity);
				}
			}

			/// <summary>
			/// Called when the entity joins its first tracked group. It leaves its chunks and its
			/// range becomes invalid, but it stays in Loaded, so IsLoaded still reports it.
			/// </summary>
			internal void PauseEntityTracking(MyEntity entity)
			{
				if (Loaded.TryGetValue(entity.Id, out var data))
				{
					Database.Chunks.OnObjectRemove(entity.Id, ref data);
					m_resizedEntities.Remove(entity);
					m_movedEntities.Remove(entity);

					Loaded[entity.Id] = ChunkObjectData.Invalid;
				}
			}


			/// <summary>
			/// The stored LOD of 255 from Invalid differs from any computed LOD below 255.
			/// ProcessResized therefore takes the LOD-change path, which skips removal for the
			/// invalid range.
			/// </summary>
			internal void UnPauseEntityTracking(MyEntity entity)
			{
				// Resize will unpause tracking.
				m_resizedEntities.Add(entity);
			}

			private void OnTrackedEntityResize(MyPositionComponentBase obj)
			{
				var entity = obj.Entity;
				// Untracked entities are ignored. An entity in a tracked group marks its closure
				// dirty instead of being queued here.
				if (!IsLoaded(entity.Id))
					return;
				if (m_entityGroups.Contains(entity.Id))
				{
					Database.Groups.NotifyEntityMoveResize(entity);
				}
				else
				{
					m_resizedEntities.Add(entity);
				}
			}

			private void OnTrackedEntityMove(MyPositionComponentBase obj)
			{
				var entity = obj.Entity;
				if (!IsLoaded(entity.Id))
					return;
				if (m_entityGroups.Contains(entity.Id))
				{
					Database.Groups.NotifyEntityMoveResize(entity);
				}
				else
				{
					m_movedEntities.Add(entity);
				}
			}

			/// <summary>
			/// Child entities are skipped. With an unchanged LOD, only a changed range is handed to
			/// the move pass, which Update runs next. Otherwise the entity moves between LOD layers
			/// and may be unloaded when no chunk of its new range is loaded.
			/// </summary>
			private void ProcessResized()
			{
				foreach (var entity in m_resizedEntities)
				{
					if (entity.Parent != null)
						continue;

					if (!Loaded.TryGetValue(entity.Id, out var entityData))
						continue;

					MyEntityGridDatabase.ChunkTracker tracker = Database.Chunks;
					byte currentLod = tracker.GetEntityLod(entity);
					BoundingBoxI chunkRange = Database.BoundsToChunks(entity.PositionComp.WorldAABB, currentLod);
					if (entityData.Lod == currentLod)
					{
						if (entityData.Range != chunkRange)
							m_movedEntities.Add(entity);
						continue;
					}

					ChunkObjectData newData = new ChunkObjectData(chunkRange, currentLod);
					tracker.ProcessObjectLodChange(entity.Id, ref entityData, ref newData);
					Loaded[entity.Id] = newData;

					// Unload here is immediate: the entity is persisted, removed from Loaded and
					// destroyed in the scene.
					if (!Database.AnyChunkLoaded(ref chunkRange, currentLod))
					{
						// Entity Lod is out of bounds, maybe unload it.
						if (UnloadCallback(entity))
							Unload(entity.Id);
					}
				}

				m_resizedEntities.Clear();
			}

			private void ProcessMoved()
			{
				foreach (MyEntity entity in m_movedEntities)
				{
					if (!Loaded.TryGetValue(entity.Id, out var entityData))
						continue;

					// Recomputes the range at the stored LOD; only the resize pass changes an
					// entity's LOD.
					BoundingBoxI chunkRange = Database.BoundsToChunks(entity.PositionComp.WorldAABB, entityData.Lod);
					MyEntityGridDatabase.ChunkTracker tracker = Database.Chunks;

					// Entity LOD didn't change, but entity moved in chunk bounds.
					ChunkObjectData newData = new ChunkObjectData(chunkRange, entityData.Lod);
					tracker.ProcessObjectMove(entity.Id, ref entityData, ref newData);
					Loaded[entity.Id] = newData;

					if (!Database.AnyChunkLoaded(ref chunkRange, entityData.Lod))
					{
						// Entity Lod is out of bounds, maybe unload it.
						if (UnloadCallback(entity))
							Unload(entity.Id);
					}
				}

				m_movedEntities.Clear();
			}

			public override void Update()
			{
				// check LOD resized
				if (m_resizedEntities.Count > 0)
				{
					ProcessResized();
				}

				// check LOD moved
				if (m_movedEntities.Count > 0)
				{
					ProcessMoved();
				}
			}

			public override void FinishLoading(EntityId key, ChunkObjectData data)
			{
				base.FinishLoading(key, data);
				// After the base call, the entity is added to every chunk of the range read from
				// its file, so chunk membership matches that range.
				Database.Chunks.IndexMissingChunks(SceneObjectType.Entity, key, ref data);
			}

			protected override string GetPath(EntityId key)
			{
				return MyEntityGridDatabase.EntityPathFromId(key);
			}

			public override EntityId ParsePath(string filePath)
			{
				// File names hold the id in hexadecimal, so a file named ff.entity gives id 255.
				return ulong.Parse(Path.GetFileNameWithoutExtension(filePath), NumberStyles.HexNumber);
			}

			protected override string DataName => "Entity";
			protected override string DataPath => EntitiesPath;

			public override MySerializedEntity LoadSerialized(Stream sourceStream)
			{
				return MySerializedEntity.Deserialize(sourceStream);
			}

			public override void Deserialize(MySerializedEntity serialized, out ChunkObjectData data)
			{
				data = new ChunkObjectData(serialized.Bounds, serialized.Lod);
			}

			protected override MySerializedEntity Serialize(EntityId key, in ChunkObjectData data)
			{
				// Returns null when the entity is no longer in the scene, so persisting it deletes
				// its file.
				if (Database.Scene.TryGetEntity(key, out MyEntity entity) == false)
					return null;

				return new MySerializedEntity
				{
					Bounds = data.Range,
					Lod = data.Lod,
					Entity = entity.GetObjectBuilder()
				};
			}

			protected override void OnUnload(EntityId key, ChunkObjectData obj)
			{
				base.OnUnload(key, obj);

				// The entity is recorded in UnloadingEntities before it is destroyed; Update
				// clears that set at its start.
				if (Database.Scene.TryGetEntity(key, out var entity))
				{
					Database.UnloadingEntities.Add(entity);
					Database.Scene.Destroy(entity);
				}
			}

			/// <summary>
			/// Replays a resize for each tracked entity still in the scene, so the next Update
			/// recomputes its LOD and range, or notifies its group.
			/// </summary>
			public void RefreshAll()
			{
				foreach (var key in Loaded.Keys)
				{
					if (Database.Scene.TryGetEntity(key, out var entity))
					{
						OnTrackedEntityResize(entity.PositionComp);
					}
				}
			}
		}
		/// <summary>
		/// Tracks saved groups. Groups that share an entity are joined in a Closure, a graph whose
		/// edges count shared entities; a closure gets one LOD and one set of bounds and is stored
		/// per chunk as a unit. Membership events keep the graph current, and Update re-evaluates
		/// closures that moved. Groups still needed by a loaded neighbour stay auxiliary after
		/// unload.
		/// </summary>
		private sealed class GroupTracker : DataTracker<GroupId, ChunkObjectData, MySerializedGroup>
		{

			/// <summary>
			/// Maps an <see cref="EntityId"/> to all this entity's tracked groups.
			/// </summary>
			private readonly MyHashSetDictionary<EntityId, GroupId> m_entityGroups;

			/// <summary>
			/// Groups removed from Loaded whose entities still belong to another loaded group. It
			/// is concurrent because EnqueueLoad, which checks it, also runs on the loader thread.
			/// </summary>
			private MyConcurrentDictionary<GroupId, ChunkObjectData> m_auxGroups;

			/// <summary>
			/// Set of groups queued for unload.
			/// </summary>
			private readonly HashSet<GroupId> m_toUnload;

			/// <summary>
			/// Set of closures with any entities moved or group registrations changed this update
			/// </summary>
			private HashSet<Closure> m_movedGroups;

			/// <summary>
			/// Set of closures currently in the process of being updated.
			/// </summary>
			private HashSet<Closure> m_movedGroupsSwap;

			/// <summary>
			/// Groups are tracked individually but also as a closure with it's neighbors to allow saving as chunks.
			/// </summary>
			internal readonly Dictionary<GroupId, Closure> Closures;

			public GroupTracker(MyEntityGridDatabase database) : base(database, GroupId.Comparer)
			{
				m_entityGroups = new MyHashSetDictionary<EntityId, GroupId>(EntityId.Comparer, GroupId.Comparer);
				m_auxGroups = new MyConcurrentDictionary<GroupId, ChunkObjectData>(GroupId.Comparer);
				m_toUnload = new HashSet<GroupId>(GroupId.Comparer);
				m_movedGroups = new HashSet<Closure>();
				m_movedGroupsSwap = new HashSet<Closure>();
				// Maps each tracked group to its closure; all groups of a closure point to the
				// same instance.
				Closures = new Dictionary<GroupId, Closure>(GroupId.Comparer);

				database.Scene.EntityGroupChanged += SceneOnEntityGroupChanged;
			}

			public void Unload()
			{
				Database.Scene.EntityGroupChanged -= SceneOnEntityGroupChanged;
			}

			internal CollectionReader<EntityId> EntitiesWithGroups => new CollectionReader<EntityId>(m_entityGroups.Keys);

			/// <summary>
			/// Keeps m_entityGroups and closure edges in step with scene membership. Leaving a
			/// tracked group removes the entity's edges; joining one adds edges and may merge
			/// closures. An entity that loses its last tracked group resumes its own entity
			/// tracking, and one that gains its first has it paused.
			/// </summary>
			private void SceneOnEntityGroupChanged(MyEntity entity, Type groupType, MyGroup previous, MyGroup current)
			{
				HashSet<GroupId> entityGroups = null;

				if (previous != null)
				{
					if (m_entityGroups.TryGet(entity.EntityId, out entityGroups))
					{
						m_entityGroups.Remove(entity.Id, previous.Id);
					}

					if (Closures.TryGetValue(previous.Id, out var closure))
					{
						m_movedGroups.Add(closure);
						closure.ChildRemoved(previous, entity);
					}
				}

				if (current != null)
				{
					if (Closures.TryGetValue(current.Id, out var closure))
					{
						if (entityGroups == null)
							entityGroups = m_entityGroups.GetOrAdd(entity.EntityId);

						entityGroups.Add(current.Id);

						m_movedGroups.Add(closure);
						closure.ChildAdded(current, entity);
					}
				}

				if (entityGroups != null)
				{
					// An empty set means no tracked group owns the entity any more.
					if (entityGroups.Count == 0)
					{
						m_entityGroups.Remove(entity.EntityId);
						Database.Entities.UnPauseEntityTracking(entity);
					}
					else if (entityGroups.Count == 1 && previous == null)
					{
						// The entity now belongs to a group, which handles its tracking.
						Database.Entities.PauseEntityTracking(entity);
					}
				}
			}

			internal void NotifyEntityMoveResize(MyEntity entity)
			{
				// Only loaded groups are marked; their closure recomputes LOD and bounds in the
				// next ProcessMoved.
				if (m_entityGroups.TryGet(entity.EntityId, out var entityGroups))
				{
					foreach (GroupId group in entityGroups)
					{
						if (Loaded.ContainsKey(group))
						{
							Closures[group].SetDirty();
							m_movedGroups.Add(Closures[group]);
						}
					}
				}
			}

			/// <summary>
			/// First splits dirty closures into connected components; splitting adds new closures
			/// to m_movedGroups. After the second swap and the union, the loop below covers both
			/// the original closures and the split-off ones. Each group then takes its closure's
			/// bounds and highest LOD, and a group whose range has no loaded chunk is queued for
			/// unload.
			/// </summary>
			private void ProcessMoved()
			{
				ChunkTracker tracker = Database.Chunks;
				MyUtils.Swap(ref m_movedGroups, ref m_movedGroupsSwap);
				foreach (var group in m_movedGroupsSwap)
				{
					group.CheckDirty(); // recalculates connectivity.
				}

				MyUtils.Swap(ref m_movedGroups, ref m_movedGroupsSwap);
				// Do this so re-inserts are queued on the next frame.
				m_movedGroups.UnionWith(m_movedGroupsSwap);
				m_movedGroupsSwap.Clear();

				foreach (var closure in m_movedGroups)
				{
					if (closure.Groups.Count == 0)
						continue;

					// Determine the highest LOD for the closure
					byte lod = closure.MaxLod;

					// update chunk tracking for this group closure
					var closureBounds = closure.Bounds;
					foreach (var groupId in closure.Groups)
					{
						if (!Database.Scene.TryGetGroup(groupId, out var group) || group.EntityCount == 0)
							continue;

						if (!TryGet(groupId, out var data))
							continue;

						ChunkObjectData newData = new ChunkObjectData(closureBounds, lod);
						// With the same LOD only the difference in cells is applied; a LOD change
						// moves the group between layers entirely.
						if (data.Lod == lod)
						{
							tracker.ProcessObjectMove(groupId, ref data, ref newData);
						}
						else
						{
							tracker.ProcessObjectLodChange(groupId, ref data, ref newData);
						}
						Loaded[groupId] = newData;

						// check if we need to unload
						if (!tracker.AnyChunkLoaded(ref closureBounds, lod))
							Unload(groupId);
					}
				}

				m_movedGroups.Clear();
			}

			/// <summary>
			/// A group whose entities also belong to another loaded group that is not queued
			/// becomes auxiliary. Otherwise it is persisted and leaves its closure, and its
			/// entities are unloaded after every queued group is handled. Either way it leaves
			/// Loaded.
			/// </summary>
			private void UnloadQueued()
			{
				EntityTracker entityTracker = Database.Entities;
				MyScene scene = Database.Scene;

				HashSet<MyEntity> removeEntities = null;
				foreach (var groupId in m_toUnload)
				{
					if (TryGet(groupId, out var groupData) && scene.TryGetGroup(groupId, out var group))
					{
						bool isAux = false;
						foreach (MyEntity entity in group.Entities)
						{
							// The group being unloaded is itself in m_toUnload, so it does not
							// count as keeping its own entities.
							if (!AnyEntityGroupLoaded(entity))
								continue;
							isAux = true;
							break;
						}

						if (isAux)
						{
							m_auxGroups[groupId] = groupData;
						}
						else
						{
							Persist(groupId, groupData);
							removeEntities = removeEntities ?? new HashSet<MyEntity>();
							removeEntities.UnionWith(group.Entities);
							if (Closures.TryGetValue(group.Id, out var closure))
							{
								closure.RemoveGroup(group.Id);
								Closures.Remove(group.Id);
							}
							else
							{
								Database.Log.Error($"While unloading group {group}: Group is not contained in any closure.");
							}
						}

						Loaded.Remove(groupId);
					}
				}

				m_toUnload.Clear();
				if (removeEntities != null)
				{
					foreach (MyEntity entity in removeEntities)
					{
						// Child entities are skipped; only top-level entities have their own
						// tracking entry.
						if (entity.Parent == null)
							entityTracker.Unload(entity.EntityId);
					}
				}
			}

			/// <summary>
			/// Runs every update. It drops aux groups that vanished from the scene and frees those
			/// whose entities no longer belong to any loaded group: they are persisted, their
			/// top-level entities unloaded, and they leave their closures.
			/// </summary>
			private void CheckAuxGroups()
			{
				HashSet<MyEntity> removeEntities = null;
				List<GroupId> removeGroups = null;
				EntityTracker entityTracker = Database.Entities;
				MyScene scene = Database.Scene;

				foreach (GroupId aux in m_auxGroups.Keys)
				{
					bool isAux = true;

					// Drop groups that no longer exist in the scene.
					if (!scene.TryGetGroup(aux, out var group))
					{
						removeGroups = removeGroups ?? new List<GroupId>();
						removeGroups.Add(aux);
						continue;
					}

					foreach (MyEntity entity in group.Entities)
					{
						if (!AnyEntityGroupLoaded(entity))
							continue;

						isAux = false;
						break;
					}

					if (isAux)
					{
						// Uses the aux override of Persist, since the group is no longer in
						// Loaded.
						Persist(aux);
						removeGroups = removeGroups ?? new List<GroupId>();
						removeGroups.Add(aux);
						removeEntities = removeEntities ?? new HashSet<MyEntity>();
						removeEntities.UnionWith(group.Entities);
					}
				}

				if (removeEntities != null)
				{
					foreach (var entity in removeEntities)
						if (entity.Parent == null)
							entityTracker.Unload(entity.EntityId);
				}

				if (removeGroups != null)
				{
					for (int i = 0; i < removeGroups.Count; i++)
					{
						GroupId groupId = removeGroups[i];
						m_auxGroups.Remove(groupId);
						Closures[groupId].RemoveGroup(groupId);
						Closures.Remove(groupId);
					}
				}
			}

			/// <summary>
			/// True when some group of the entity, other than those queued for unload, is loaded.
			/// </summary>
			private bool AnyEntityGroupLoaded(MyEntity entity)
			{
				if (!m_entityGroups.TryGet(entity.EntityId, out var groups))
					return false;

				foreach (var groupId in groups)
				{
					if (m_toUnload.Contains(groupId))
						continue;
					if (IsLoaded(groupId))
						return true;
				}

				return false;
			}

			/// <summary>
			/// An auxiliary group is still in memory, so it returns to Loaded without reading its
			/// file.
			/// </summary>
			public bool TryLoadAuxGroup(GroupId key)
			{
				if (m_auxGroups.TryGetValue(key, out var data))
				{
					Loaded.Add(key, data);
					m_auxGroups.Remove(key);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Aux groups are written as well, because the base only walks Loaded.
			/// </summary>
			public override void PersistAllLoaded()
			{
				foreach (var kvp in m_auxGroups)
				{
					Persist(kvp.Key, kvp.Value);
				}
				base.PersistAllLoaded();
			}

			protected override void Persist(GroupId key)
			{
				if (m_auxGroups.TryGetValue(key, out var group))
				{
					var serialized = Serialize(key, group);
					Persist(key, serialized);
					return;
				}

				base.Persist(key);
			}

			public override bool EnqueueLoad(GroupId key)
			{
				lock (Loaded)
				{
					// Restoring from aux returns false, the same value as an already loaded or
					// pending group, so EnqueueGroupClosure leaves it out of the closure it is
					// loading.
					if (TryLoadAuxGroup(key))
						return false;

					return base.EnqueueLoad(key);
				}
			}

			/// <summary>
			/// A key still queued is cancelled outright, and a loaded key is only marked for
			/// UnloadQueued. A key that the worker has already dequeued but not finished is
			/// neither, so it is left alone.
			/// </summary>
			public override void Unload(GroupId key)
			{
				lock (SyncObject)
				{
					if (ToLoadNext.Contains(key))
					{
						ToLoadNext.Remove(key);
						PendingLoad.Remove(key);
						return;
					}

					if (!Loaded.ContainsKey(key))
						return;

					m_toUnload.Add(key);
				}
			}

			public override void Update()
			{
				// Move closures
				if (m_movedGroups.Count > 0)
				{
					ProcessMoved();
				}

				// Handle Unloading.
				if (m_toUnload.Count > 0)
					UnloadQueued();

				CheckAuxGroups();
			}

			public override void FinishLoading(GroupId key, ChunkObjectData data)
			{
				base.FinishLoading(key, data);
				Database.Chunks.IndexMissingChunks(SceneObjectType.Group, key, ref data);
			}

			protected override string GetPath(GroupId key)
			{
				return MyEntityGridDatabase.GroupPathFromId(key);
			}

			public override GroupId ParsePath(string filePath)
			{
				return ulong.Parse(Path.GetFileNameWithoutExtension(filePath), NumberStyles.HexNumber);
			}

			protected override string DataName => "Group";
			protected override string DataPath => GroupsPath;

			public override MySerializedGroup LoadSerialized(Stream sourceStream)
			{
				return MySerializedGroup.Deserialize(sourceStream);
			}

			public override void Deserialize(MySerializedGroup serialized, out ChunkObjectData data)
			{
				data = new ChunkObjectData(serialized.Bounds, serialized.Lod);
			}

			protected override MySerializedGroup Serialize(GroupId key, in ChunkObjectData data)
			{
				// Returns null when the group is gone from the scene, so persisting deletes its
				// file.
				if (Database.Scene.TryGetGroup(key, out var group) == false)
					return null;

				// Top-level entities are listed so that loading the group can request them.
				GetGroupTopLevel(group, out var topLevels);

				return new MySerializedGroup
				{
					Bounds = data.Range,
					Lod = data.Lod,
					Group = group.Serialize(),
					TopLevelEntities = topLevels
				};
			}

			private void GetGroupTopLevel(MyGroup group, out EntityId[] topLevelEntities)
			{
				using var handle = PoolManager.Get(out List<EntityId> entities);

				foreach (var entity in group.Entities)
				{
					if (entity.Parent == null)
						entities.Add(entity.Id);
				}
				topLevelEntities = entities.ToArray();

			}

			/// <summary>
			/// Registers the group and joins it to the closure of any tracked group that already
			/// shares one of its entities, or to a new closure. It then replays a join event for
			/// each entity to set up edges and the entity map, and to pause entity tracking.
			/// </summary>
			public void Add(MyGroup group)
			{
				Add(group.Id, ChunkObjectData.Invalid);

				// If the group belongs to another closure we need to merge it, we just search in entities for now.
				Closure closure = null;
				foreach (var entity in group.Entities)
				{
					foreach (var entityGroup in entity.GetGroups())
					{
						// This break leaves only the inner loop; the check below ends the outer
						// one.
						if (Closures.TryGetValue(entityGroup.Id, out closure))
							break;
					}

					if (closure != null)
						break;
				}

				if (closure == null)
					closure = new Closure(this);

				closure.AddGroup(group.Id);
				Closures[group.Id] = closure;

				// Until merged, this group is uniquely tracked/loaded/unloaded.
				foreach (var entity in group.Entities)
				{
					SceneOnEntityGroupChanged(entity, null, null, group);
				}
			}

			public void Remove(MyGroup group)
			{
				if (Loaded.TryGetValue(group.Id, out var data))
				{
					// The replayed leave events run while the group is still in its closure, so
					// edge counts drop correctly before it is removed.
					Database.Chunks.OnObjectRemove(group.Id, ref data);
					Remove(group.Id);
					foreach (var entity in group.Entities)
					{
						SceneOnEntityGroupChanged(entity, null, group, null);
					}

					Closures[group.Id].RemoveGroup(group.Id);
					Closures.Remove(group.Id);
				}
			}

			/// <summary>
			/// Undirected graph of group ids. An edge exists while at least one entity belongs to
			/// both groups, and m_edgeCounts holds how many do. MaxLod and Bounds are cached and
			/// recomputed lazily after SetDirty; connectivity is rechecked only when a removal may
			/// have split the graph.
			/// </summary>
			internal class Closure : IGraphSplitHandler<GroupId>
			{
				private readonly GroupTracker Tracker;
				private readonly AlGraph<GroupId> m_groups;
				private readonly Dictionary<GraphEdge<GroupId>, int> m_edgeCounts = new Dictionary<GraphEdge<GroupId>, int>(new GraphEdge<GroupId>.GraphComparer(GroupId.Comparer));
				private bool m_dirtyGraph;
				private int m_maxLod;
				private BoundingBoxI m_bounds;
				/// <summary>
				/// Starts dirty so the first read of MaxLod or Bounds computes them.
				/// </summary>
				private bool m_dirtyLod = true;

				public Closure(GroupTracker tracker)
				{
					Tracker = tracker;
					m_groups = new AlGraph<GroupId>(GroupId.Comparer);
				}

				private Closure(GroupTracker tracker, AlGraph<GroupId> graph)
				{
					Tracker = tracker;
					m_groups = graph;
				}

				public byte MaxLod
				{
					get
					{
						if (m_dirtyLod)
							CalculateLodsAndBounds();
						return (byte)m_maxLod;
					}
				}

				/// <summary>
				/// Takes the highest LOD of any member group and the union of their world bounds,
				/// then converts that box to a chunk range at that LOD. Groups missing from the
				/// scene are ignored; if none is found maxLod stays -1, which MaxLod casts to 255.
				/// </summary>
				private void CalculateLodsAndBounds()
				{
					// iterate all groups to calc highest detail level.
					int maxLod = -1;
					BoundingBoxD boundsD = BoundingBoxD.CreateInvalid();
					foreach (var groupId in m_groups.Vertices)
					{
						if (!Tracker.Database.Scene.TryGetGroup(groupId, out var group))
							continue;
						var groupBounds = group.GetWorldBounds();
						byte lod = Tracker.Database.Chunks.GetLodForBounds(ref groupBounds);
						maxLod = Math.Max(maxLod, lod);
						boundsD.Include(groupBounds);
					}

					m_bounds = Tracker.Database.Chunks.BoundsToChunks(ref boundsD, maxLod);
					m_maxLod = maxLod;
					m_dirtyLod = false;
				}

				public BoundingBoxI Bounds
				{
					get
					{
						if (m_dirtyLod)
							CalculateLodsAndBounds();
						return m_bounds;
					}
				}

				public Dictionary<GroupId, HashSet<GroupId>>.KeyCollection Groups => m_groups.Vertices;

				/// <summary>
				/// Adding a vertex cannot disconnect the graph, so only the LOD and bounds go
				/// stale.
				/// </summary>
				public void AddGroup(GroupId groupId)
				{
					m_groups.AddVertex(groupId);
					SetDirty();
				}

				/// <summary>
				/// Removing a vertex may split the graph, so connectivity is rechecked too.
				/// </summary>
				public void RemoveGroup(GroupId groupId)
				{
					m_groups.RemoveVertex(groupId);
					SetDirty(true);
				}


				/// <summary>
				/// For each other group of the entity, lowers the shared-entity count of their
				/// edge. At zero the edge is removed and the closure may have split. A count
				/// missing from the dictionary reads as 0, drops to -1 and also removes the edge.
				/// </summary>
				public void ChildRemoved(MyGroup group, MyEntity entity)
				{
					foreach (var other in entity.GetGroups())
					{
						// skip the group itself.
						if (other == group)
							continue;

						var edge = new GraphEdge<GroupId>(group.Id, other.Id);
						m_edgeCounts.TryGetValue(edge, out int count);
						if (--count <= 0)
						{
							m_groups.RemoveEdge(edge);
							m_edgeCounts.Remove(edge);
							SetDirty(true);
						}
						else
						{
							m_edgeCounts[edge] = count;
						}
					}
				}

				/// <summary>
				/// Links the group to each other tracked group of the entity, first merging in that
				/// group's closure if it is separate. The graph gets the edge once, and the count
				/// rises on every call. With two entities shared by A and B, the count is 2, and B
				/// losing one of them keeps the edge.
				/// </summary>
				public void ChildAdded(MyGroup group, MyEntity entity)
				{
					foreach (var other in entity.GetGroups())
					{
						// skip the group itself or if the group is not tracked currently.
						if (other == group || !Tracker.Closures.ContainsKey(other.Id))
							continue;

						if (!m_groups.ContainsVertex(other.Id))
						{
							// merge groups
							MergeClosures(other);
						}

						var edge = new GraphEdge<GroupId>(group.Id, other.Id);

						if (!m_edgeCounts.TryGetValue(edge, out int count))
							m_groups.AddEdge(edge);

						count += 1;
						m_edgeCounts[edge] = count;

						SetDirty();
					}
				}

				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				public void CheckDirty()
				{
					// Split-off parts come back through the handler methods below, which give them
					// closures of their own.
					if (m_dirtyGraph)
					{
						m_groups.SplitToConnectedComponents(this);
						m_dirtyGraph = false;
					}
				}

				/// <summary>
				/// Copies the neighbour's graph and edge counts into this closure and repoints all
				/// its groups here, so Closures no longer refers to the neighbour.
				/// </summary>
				private void MergeClosures(MyGroup neighbor)
				{
					Closure other = Tracker.Closures[neighbor.Id];

					// union graphs
					m_groups.UnionWith(other.m_groups);

					foreach (var edge in other.m_edgeCounts)
					{
						m_edgeCounts[edge.Key] = edge.Value;
					}

					// relocate other's groups to the new closure.
					foreach (var group in other.m_groups.Vertices)
					{
						Tracker.Closures[group] = this;
					}

					SetDirty();
				}

				/// <summary>
				/// LOD and bounds always go stale. checkConnected is OR-ed in, so an earlier
				/// request for a connectivity check survives a later SetDirty().
				/// </summary>
				public void SetDirty(bool checkConnected = false)
				{
					m_dirtyLod = true;
					m_dirtyGraph |= checkConnected;
				}

				public IGraph<GroupId> CreateSplit()
				{
					return new AlGraph<GroupId>(GroupId.Comparer);
				}

				public bool AllowSingleVertex(GroupId vertex)
				{
					// might need disconnected nodes in the future, would indicate a broken closure.
					return true;
				}

				/// <summary>
				/// Builds a closure for the split-off component, copies its edge counts and
				/// repoints its groups. The new closure is added to m_movedGroups so its LOD and
				/// bounds are worked out.
				/// </summary>
				public void HandleSplitGraph(IGraph<GroupId> split)
				{
					var splitGraph = (AlGraph<GroupId>)split;
					var splitClosure = new Closure(Tracker, splitGraph);

					foreach (var edge in splitGraph.Edges)
					{
						splitClosure.m_edgeCounts[edge] = m_edgeCounts[edge];
					}

					foreach (var group in splitGraph.Vertices)
					{
						Tracker.Closures[group] = splitClosure;
					}

					// Mark for LOD and connection analysis on next frame.
					Tracker.m_movedGroups.Add(splitClosure);
				}

				public void HandleSplitVertex(GroupId vertex)
				{
					throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Loads entities/groups and chunks that are ready to finish loading.
		/// </summary>
		public class ObjectLoader : IWork, ICompletion, IDisposable
		{
			/// <summary>
			/// Collects one group closure while it loads on worker threads: the groups and
			/// top-level entities expected, what has been read so far, and the staging scene they
			/// load into. When every expected entity and group is present, LoadGroups moves it all
			/// into the ready scene. Instances are pooled.
			/// </summary>
			private sealed class GroupData
			{
				public MyStagingScene LoadScene;
				public readonly HashSet<GroupId> GroupsInClosure = new HashSet<GroupId>(GroupId.Comparer);

				public readonly HashSet<EntityId> EntitiesInClosure = new HashSet<EntityId>(EntityId.Comparer);

				public readonly List<ObjectData> Entities = new List<ObjectData>();
				public readonly List<MySerializedGroup> Groups = new List<MySerializedGroup>();

				/// <summary>
				/// Guards the scene state. Until merged into the loaded scene, this scene is threaded,
				/// but the loading is single threaded. While a part of the closure is being loaded we lock reading.
				/// Once it is fully loaded we allow for all threads to read the scene for loading other chunks, thus
				/// this lock is also used to know when a scene is done being modified.
				/// </summary>
				internal readonly ReaderWriterLockSlim SceneLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
				public int GroupCount => GroupsInClosure.Count;
				internal object DataLock => Groups;
				public IEnumerable<EntityId> MissingEntities => EntitiesInClosure.Except(Entities.Select(x => (EntityId)x.Id));

				public MyStagingScene GetOrCreateLoadScene(ObjectLoader loader)
				{
					// The check is repeated under DataLock, so two threads cannot each borrow a
					// scene for the same closure.
					if (LoadScene == null)
					{
						lock (DataLock)
						{
							LoadScene = LoadScene ?? loader.BorrowScene();
						}
					}

					return LoadScene;
				}

				/// <summary>
				/// Compares counts only, so it relies on Entities holding one entry per id in
				/// EntitiesInClosure.
				/// </summary>
				public bool IsReady => Entities.Count == EntitiesInClosure.Count && Groups.Count == GroupCount;

				/// <summary>
				/// Moves another closure's expected and loaded objects into this one, holding that
				/// closure's write lock so no entity load into its scene is in progress. Returns
				/// false without merging when this closure is already ready.
				/// </summary>
				public bool Merge(ObjectLoader loader, GroupData groupData)
				{
					try
					{
						groupData.SceneLock.EnterWriteLock();

						if (IsReady)
						{
							// The other group is ready, since we hold the lock this group will also be ready soon.
							return false;
						}

						EntitiesInClosure.UnionWith(groupData.EntitiesInClosure);
						Entities.AddRange(groupData.Entities);
						GroupsInClosure.UnionWith(groupData.GroupsInClosure);
						Groups.AddRange(groupData.Groups);

						if (groupData.LoadScene != null)
						{
							var scene = GetOrCreateLoadScene(loader);
							scene.Merge(groupData.LoadScene, false);
						}
					}
					finally
					{
						groupData.SceneLock.ExitWriteLock();
					}

					return true;
				}
			}

			private struct ObjectData
			{
				public readonly ulong Id;
				public readonly ChunkObjectData Data;

				public ObjectData(ulong id, ref ChunkObjectData data)
				{
					Id = id;
					Data = data;
				}
			}

			private struct ChunkData
			{
				public readonly ChunkId Id;
				public readonly ChunkTracker.ChunkData Data;

				public ChunkData(ChunkId id, ref ChunkTracker.ChunkData data)
				{
					Id = id;
					Data = data;
				}
			}

			/// <summary>
			/// Results waiting for the main thread; guarded by locking m_readyScene.
			/// </summary>
			private readonly List<ChunkData> m_loadedChunks = new List<ChunkData>();
			private readonly List<ObjectData> m_loadedEntities = new List<ObjectData>();
			private readonly List<ObjectData> m_loadedGroups = new List<ObjectData>();

			/// <summary>
			/// Maps each group being loaded to its GroupData; guarded by locking the dictionary
			/// itself.
			/// </summary>
			private readonly Dictionary<GroupId, GroupData> GroupClosure = new Dictionary<GroupId, GroupData>(GroupId.Comparer);

			// ReSharper disable once InconsistentlySynchronizedField
			private readonly Dictionary<EntityId, GroupData> EntityClosure = new Dictionary<EntityId, GroupData>(EntityId.Comparer);
			private readonly MyEntityGridDatabase Database;
			private readonly MyConcurrentQueue<ChunkId> ChunksToLoad;
			private readonly MyConcurrentQueue<EntityId> EntitiesToLoad;
			private readonly MyConcurrentQueue<GroupId> GroupsToLoad;
			/// <summary>
			/// Receives finished objects from the workers. It is parented to the live scene, and
			/// ProcessWork merges it in.
			/// </summary>
			private readonly MyStagingScene m_readyScene;

			/// <summary>
			/// The last result of the scheduling routine, so we wait on that in main thread to pass to Loader update.
			/// </summary>
			private WorkHandle m_lastScheduleWork;

			/// <summary>
			/// The last pending job indirectly or directly spawned by this database. We must wait on it when closing the database.
			/// </summary>
			private WorkHandle m_lastUnfinishedWork;

			private int m_sceneId;

			/// <summary>
			/// Set when a DoWork pass ends. ScheduleWork starts new work only once a pass has
			/// returned.
			/// </summary>
			private bool m_someWorkersReturned = true;
			private readonly Stack<GroupData> m_groupPool = new Stack<GroupData>();
			private readonly Stack<MyStagingScene> m_scenePool = new Stack<MyStagingScene>();

			/// <summary>
			/// Shares the trackers' queues, so it must be created after all three trackers.
			/// </summary>
			public ObjectLoader(MyEntityGridDatabase database)
			{
				Database = database;
				ChunksToLoad = database.Chunks.ToLoadNext;
				EntitiesToLoad = database.Entities.ToLoadNext;
				GroupsToLoad = database.Groups.ToLoadNext;
				m_readyScene = new MyStagingScene("Entity Grid Database Staging Scene");
				m_readyScene.SetParent(Database.Scene);
			}

			/// <summary>
			/// Main-thread step. It finishes chunk loads; then, if the ready scene has objects, it
			/// marks staged entities and groups as loaded, merges the ready scene into the live
			/// scene and reparents it for the next batch. Holding m_readyScene's lock keeps workers
			/// from adding results mid-merge.
			/// </summary>
			public void ProcessWork()
			{
				lock (m_readyScene)
				{
					if (m_loadedChunks.Count > 0)
					{
						ChunkTracker tracker = Database.Chunks;
						foreach (var data in m_loadedChunks)
						{
							tracker.FinishLoading(data.Id, data.Data);
						}
						m_loadedChunks.Clear();
					}

					if (!m_readyScene.IsEmpty)
					{
						EntityTracker entityTracker = Database.Entities;
						foreach (var data in m_loadedEntities)
						{
							entityTracker.FinishLoading(data.Id, data.Data);
						}

						GroupTracker groupTracker = Database.Groups;
						foreach (var data in m_loadedGroups)
						{
							groupTracker.FinishLoading(data.Id, data.Data);
						}

						// Merge staged objects to scene.
						Database.Scene.Merge(m_readyScene, true);
						m_readyScene.SetParent(Database.Scene);
						m_loadedEntities.Clear();
						m_loadedGroups.Clear();
					}
				}
			}

			/// <summary>
			/// Starts a worker pass when the last one has returned and some queue has work. A new
			/// handle is created only when the previous one is also the stored unfinished work, or
			/// when there is none; m_lastUnfinishedWork keeps the first handle still running, for
			/// Wait.
			/// </summary>
			public void ScheduleWork()
			{
				// ReSharper disable once InconsistentlySynchronizedField
				lock (this)
				{
					if (m_someWorkersReturned && (ChunksToLoad.Count > 0 || EntitiesToLoad.Count > 0 || GroupsToLoad.Count > 0))
					{
						if (m_lastScheduleWork == m_lastUnfinishedWork || m_lastScheduleWork.IsNull)
						{
							// Completed clears the stored handles when this work finishes.
							m_lastScheduleWork = Workers.Do(this).OnCompleteAsync(this);
						}

						if (m_lastUnfinishedWork.IsNull)
							m_lastUnfinishedWork = m_lastScheduleWork;

						m_someWorkersReturned = false;
					}
				}
			}

			public void Wait()
			{
				// The handles are copied first because Completed may clear the fields from a
				// worker thread while this waits.
				WorkHandle handle = m_lastScheduleWork;
				WorkHandle pending = m_lastUnfinishedWork;
				if (!handle.IsNull)
					handle.ExecuteOrWait();

				if (!pending.IsNull)
					pending.ExecuteOrWait();
			}

			public void Dispose()
			{
				m_readyScene?.Dispose();
				foreach (var loadingScene in m_scenePool)
				{
					loadingScene.Dispose();
				}
			}

			/// <summary>
			/// Loops while chunks remain. Each chunk read may queue groups and entities, which are
			/// then drained, groups first, so entities they request are routed into the closure's
			/// scene. A pass with no chunk in the queue ends at once.
			/// </summary>
			void IWork.DoWork()
			{
				while (true)
				{
					if (!TryLoadChunk())
						break;

					// Entities are loaded separately since constrained scenes cannot be merged.
					if (EntitiesToLoad.Count == 0 && GroupsToLoad.Count == 0)
						continue;

					while (TryLoadGroup())
					{
					}

					while (TryLoadEntity())
					{
					}
				}

				// Same lock as ScheduleWork, which reads this flag.
				lock (this)
				{
					m_someWorkersReturned = true;
				}
			}

			/// <summary>
			/// Loads a chunk and enqueues its groups and entities for load.
			/// </summary>
			private bool TryLoadChunk()
			{
				if (!ChunksToLoad.TryDequeue(out var chunkId))
					return false;

				ChunkTracker chunkTracker = Database.Chunks;
				MySerializedWorldChunk serialized = chunkTracker.LoadSerialized(chunkId);
				chunkTracker.Deserialize(serialized, out var chunkData);

				if (serialized != null)
				{
					EntityTracker entityTracker = Database.Entities;
					// Dispatch load for entities.
					if (!serialized.Entities.IsNullOrEmpty())
					{
						foreach (EntityId entity in serialized.Entities)
						{
							if (entityTracker.Exists(entity))
							{
								entityTracker.EnqueueLoad(entity);
							}
							else
							{
								// Make sure to NOT invalidate the chunk if we couldn't find this entity.
								chunkData.Entities.Remove(entity);

								Database.Log.Error($"Cannot load entity {entity} referenced by chunk {chunkId}: The entity file does not exist.");
							}
						}
					}

					// Dispatch load for groups.
					GroupTracker groupTracker = Database.Groups;
					if (!serialized.Groups.IsNullOrEmpty())
					{
						using var _ = PoolManager.Get(out List<GroupId> ids);
						// Each stored closure goes to EnqueueGroupClosure as one batch, so its
						// groups share one GroupData.
						for(var i = 0; i < serialized.Groups.Length; i++)
						{
							var closure = serialized.Groups[i];
							for (var j = 0; j < closure.Length; j++)
							{
								var groupId = closure[j];
								if (groupTracker.Exists(groupId))
								{
									ids.Add(groupId);
								}
								else
								{
									// Make sure to NOT invalidate the chunk if we couldn't find this group.
									chunkData.Groups.Remove(groupId);

									Database.Log.Error($"Cannot load group {groupId} referenced by chunk {chunkId}: The group file does not exist.");
								}
							}

							if (ids.Count > 0)
								EnqueueGroupClosure(ids);

							ids.Clear();
						}

					}
				}

				lock (m_readyScene)
				{
					// Handed to the main thread; FinishLoading runs in the next ProcessWork.
					m_loadedChunks.Add(new ChunkData(chunkId, ref chunkData));
				}

				return true;
			}

			/// <summary>
			/// Loads a group.
			/// </summary>
			private bool TryLoadGroup()
			{
				if (!GroupsToLoad.TryDequeue(out GroupId groupId))
					return false;

				var groupTracker = Database.Groups;
				var groupData = groupTracker.LoadSerialized(groupId);
				// A read failure clears the group's pending state, so it can be requested again.
				if (groupData == null)
				{
					// A group that cannot be read is dropped from the pending loads.
					groupTracker.FailLoading(groupId);
					return true;
				}

				GroupData chunkGroupData;
				bool isReady;

				lock (GroupClosure)
				{
					GroupClosure.TryGetValue(groupData.Group.Id, out chunkGroupData);
					isReady = AddGroup(groupData, ref chunkGroupData);
				}

				if (isReady)
					LoadGroups(chunkGroupData);
				return true;
			}

			/// <summary>
			/// Loads an entity.
			/// </summary>
			private bool TryLoadEntity()
			{
				// Make sure we don't index any entities on this thread.
				MyEntityIdentifier.LazyInitPerThreadStorage(0);
				// Reset in the finally block, so every exit path restores indexing.
				MyEntityIdentifier.IndexingSuspended = true;
				try
				{
					if (!EntitiesToLoad.TryDequeue(out var id))
						return false;

					GroupData chunkGroupData;
					// ReSharper disable once InconsistentlySynchronizedField
					lock (EntityClosure)
					{
						EntityClosure.TryGetValue(id, out chunkGroupData);
					}

					if (chunkGroupData != null)
					{
						bool result;
						try
						{
							// The read lock is shared with the other entity loads of this closure
							// and excludes Merge, which takes the write lock.
							chunkGroupData.SceneLock.EnterReadLock();

							var closureScene = chunkGroupData.GetOrCreateLoadScene(this);
							result = TryLoadEntityInternal(closureScene, id, out var data);
							bool isReady;

							lock (chunkGroupData.DataLock)
							{
								if (result)
								{
									chunkGroupData.Entities.Add(new ObjectData(id, ref data));
								}
								else
								{
									// A failed entity is taken out of the expected set, so the
									// closure can still become ready.
									chunkGroupData.EntitiesInClosure.Remove(id);
								}

								isReady = chunkGroupData.IsReady;
							}

							if (isReady)
							{
								// This is the last entity with a group being loaded.
								LoadGroups(chunkGroupData);
							}
						}
						finally
						{
							chunkGroupData.SceneLock.ExitReadLock();
						}

						// ReSharper disable once InconsistentlySynchronizedField
						lock (EntityClosure)
						{
							// The routing entry goes once the entity is handled, whatever the
							// result.
							EntityClosure.Remove(id);
						}

						if (!result)
							Database.Entities.FailLoading(id);

						return true;
					}

					var scene = BorrowScene();
					bool loaded = TryLoadEntityInternal(scene, id, out var chunkObjectData);
					if (loaded)
					{
						lock (m_readyScene)
						{
							// Moves the loaded entity out of the borrowed scene before that scene
							// goes back to the pool.
							m_readyScene.Merge(scene, true);
							m_loadedEntities.Add(new ObjectData(id, ref chunkObjectData));
						}
					}
					else
					{
						// Anything created by a failed load is closed before the scene is reused.
						scene.CloseAllEntities();
					}

					ReturnScene(scene);

					if (!loaded)
						Database.Entities.FailLoading(id);
				}
				finally
				{
					MyEntityIdentifier.IndexingSuspended = false;
				}
				return true;
			}

			/// <summary>
			/// Reads the entity file or its cached data, refuses an id already present in the
			/// target scene, and loads it there. On success the range and LOD come from the file;
			/// any failure is logged, clears the pending state and returns Invalid.
			/// </summary>
			private bool TryLoadEntityInternal(MyScene scene, EntityId id, out ChunkObjectData data)
			{
				EntityTracker entityTracker = Database.Entities;
				MySerializedEntity serialized = entityTracker.LoadSerialized(id);
				if (serialized == null)
				{
					entityTracker.FailLoading(id);
					data = ChunkObjectData.Invalid;
					return false;
				}

				try
				{
					// Check if scene already contains this entity
					if (scene.TryGetEntity(serialized.Entity.EntityId, out var existing))
						throw new Exception($"Scene already contains another entity {existing} with the same id.");
					scene.LoadEntity(serialized.Entity, null, true);
				}
				catch (Exception ex)
				{
					Database.Log.Error($"Could not load entity {id}: {ex}");
					entityTracker.FailLoading(id);
					data = ChunkObjectData.Invalid;
					return false;
				}

				entityTracker.Deserialize(serialized, out data);
				return true;
			}


			/// <summary>
			/// Runs when a work item finishes. It clears whichever stored handle matches the
			/// finishing work, so ScheduleWork and Wait treat it as done.
			/// </summary>
			void ICompletion.Completed()
			{
				lock (this)
				{
					if (m_lastUnfinishedWork.Id == Workers.CurrentExecutingWork)
					{
						m_lastUnfinishedWork = default;
					}

					if (m_lastScheduleWork.Id == Workers.CurrentExecutingWork)
					{
						m_lastScheduleWork = default;
					}
				}
			}

			/// <summary>
			/// Adds a group to the closure.
			/// </summary>
			/// <returns>
			/// true if all entities are already loaded and we need to <see cref="LoadGroups"/>.
			/// </returns>
			private bool AddGroup(MySerializedGroup group, ref GroupData groupData)
			{
				// TryLoadGroup already holds GroupClosure, so locks are always taken in the order
				// GroupClosure, EntityClosure, DataLock.
				lock (EntityClosure)
				{
					lock (groupData.DataLock)
					{
						// In the case groups has no loaded entities, we might need to wait until all entities are loaded.
						// There is a requirement that this method only return true once.
						foreach (var entity in group.TopLevelEntities)
						{
							if (!groupData.EntitiesInClosure.Add(entity))
								continue;

							if (!Database.Entities.EnqueueLoad(entity))
							{
								if (EntityClosure.TryGetValue(entity, out var other))
								{
									if (other.Merge(this, groupData))
									{
										// Every routing entry of the absorbed closure is repointed
										// to the surviving one.
										foreach (var loaded in groupData.EntitiesInClosure)
										{
											if (EntityClosure.ContainsKey(loaded))
												EntityClosure[loaded] = other;
										}

										foreach (var loaded in groupData.GroupsInClosure)
										{
											if (GroupClosure.ContainsKey(loaded))
												GroupClosure[loaded] = other;
										}

										// Choose the other groups as main so we keep using.
										groupData = other;
									}
									else
									{
										// If merge wasn't necessary remove from entity closure to Not load endlessly loop.
										groupData.EntitiesInClosure.Remove(entity);
									}
								}
								else
								{
									// If merge wasn't necessary remove from entity closure to Not load endlessly loop.
									groupData.EntitiesInClosure.Remove(entity);
								}
							}
							else
							{
								EntityClosure.Add(entity, groupData);
							}
						}

						groupData.Groups.Add(group);
						return groupData.IsReady;
					}
				}
			}

			/// <summary>
			/// Loads every read group of a ready closure into its staging scene, then moves that
			/// scene and the closure's entity and group results into the ready scene for the main
			/// thread. A group the scene rejects, or that throws, is marked failed. Each group
			/// leaves GroupClosure, and the scene and GroupData go back to their pools.
			/// </summary>
			private void LoadGroups(GroupData groupData)
			{
				try
				{
					groupData.SceneLock.EnterReadLock();
					var scene = groupData.GetOrCreateLoadScene(this);

					using var _ = PoolManager.Get(out List<ObjectData> data);
					var groupTracker = Database.Groups;

					foreach (var groupSerialized in groupData.Groups)
					{
						try
						{
							groupTracker.Deserialize(groupSerialized, out var deserialized);
							if (scene.LoadGroup(groupSerialized.Group, false) == null)
							{
								groupTracker.FailLoading(groupSerialized.Group.Id);
							}
							else
							{
								data.Add(new ObjectData(groupSerialized.Group.Id, ref deserialized));
							}

						}
						catch (Exception ex)
						{
							Database.Log.Error($"Could not load group {(GroupId)groupSerialized.Group.Id}: {ex}");
							groupTracker.FailLoading(groupSerialized.Group.Id);
						}
						lock (GroupClosure)
						{
							GroupClosure.Remove(groupSerialized.Group.Id);
						}
					}

					// Merge
					lock (m_readyScene)
					{
						m_readyScene.Merge(scene, true);
						m_loadedEntities.AddRange(groupData.Entities);
					}

					lock (m_readyScene)
					{
						m_loadedGroups.AddRange(data);
					}

					ReturnScene(scene);
				}
				finally
				{
					ReturnGroupData(groupData);
					groupData.SceneLock.ExitReadLock();
				}
			}

			/// <summary>
			/// Shares one GroupData among the given groups that are not already loading. Groups
			/// that EnqueueLoad refuses, because they are loaded, pending or restored from aux, are
			/// skipped.
			/// </summary>
			public void EnqueueGroupClosure(List<GroupId> groups)
			{
				lock (GroupClosure)
				{
					GroupData closureData = null;
					foreach (var group in groups)
					{
						if (GroupClosure.ContainsKey(group))
							continue;
						if (closureData == null)
						{
							closureData = BorrowGroupData();
						}
						if (Database.Groups.EnqueueLoad(group))
						{
							GroupClosure[group] = closureData;
							closureData.GroupsInClosure.Add(group);
						}
					}
				}
			}

			private GroupData BorrowGroupData()
			{
				lock (m_groupPool)
				{
					if (m_groupPool.Count > 0)
						return m_groupPool.Pop();
				}
				return new GroupData();
			}

			/// <summary>
			/// Clears every collection and the scene reference, so a reused instance starts empty;
			/// the lock object is kept.
			/// </summary>
			private void ReturnGroupData(GroupData data)
			{
				data.Entities.Clear();
				data.Groups.Clear();
				data.EntitiesInClosure.Clear();
				data.GroupsInClosure.Clear();
				data.LoadScene = null;

				lock (m_groupPool)
				{
					m_groupPool.Push(data);
				}
			}
			/// <summary>
			/// Reuses a pooled staging scene or creates one with a numbered name. It is parented to
			/// the ready scene before use.
			/// </summary>
			private MyStagingScene BorrowScene()
			{
				MyStagingScene borrowed;
				lock (m_scenePool)
				{
					if (m_scenePool.Count > 0)
					{
						borrowed = m_scenePool.Pop();
					}
					else
					{
						borrowed = new MyStagingScene($"{m_readyScene.Name} #{m_sceneId++}");
					}
				}

				borrowed.SetParent(m_readyScene);
				return borrowed;
			}

			private void ReturnScene(MyStagingScene scene)
			{
				lock (m_scenePool)
				{
					m_scenePool.Push(scene);
				}
			}
		}

		/// <summary>
		/// Folder and file names relative to the session persistence root; DataFolders lists the
		/// three folders.
		/// </summary>
		public const string EntitiesPath = "Entities";
		public const string GroupsPath = "Groups";
		public const string ChunksPath = "WorldChunks";
		public const string EntityExtension = "entity";
		public const string GroupExtension = "group";
		public const string WorldChunkExtension = "chunk";
		public const string ChunkIndexFile = "world.index";

		private readonly MyScene m_scene;
		private readonly MySessionPersistence Persistence;
		private readonly ChunkTracker Chunks;
		private readonly EntityTracker Entities;
		private readonly GroupTracker Groups;
		private readonly ObjectLoader m_loader;
		private NamedLogger Log;
		/// <summary>
		/// The thread that created the database; CheckThread compares the caller against it.
		/// </summary>
		private readonly Thread m_ownerThread;

		public CollectionReader<ChunkId> DataChunks => Chunks.Chunks;
		public CollectionReader<ChunkId> LoadedChunks => Chunks.GetLoaded();

		/// <summary>
		/// Entities destroyed by unloading during the current update; cleared at the start of
		/// Update.
		/// </summary>
		public HashSet<MyEntity> UnloadingEntities { get; } = new HashSet<MyEntity>();

		public Settings CurrentSettings => new Settings
		{
			GridSize = Chunks.GridSize,
			LodSizeThreshold = Chunks.LodSizeThreshold,
			MaxLod = (byte)Chunks.MaxLod
		};

		public double GridSize => Chunks.GridSize;
		public int MaxLod => Chunks.MaxLod;
		public MyScene Scene => m_scene;

		/// <summary>
		/// Order matters here: EntityTracker reads Groups in its constructor, and ObjectLoader
		/// reads all three trackers' queues.
		/// </summary>
		public MyEntityGridDatabase(MySession session, Settings settings)
		{
			m_scene = session.Scene;
			Persistence = session.Persistence;
			Log = session.Log;

			Chunks = new ChunkTracker(this, settings);
			Groups = new GroupTracker(this);
			Entities = new EntityTracker(this);
			m_ownerThread = Thread.CurrentThread;
			m_loader = new ObjectLoader(this);
		}

		/// <summary>
		/// Drains updates and loader work, then unsubscribes from scene events and disposes the
		/// staging scenes. Nothing is persisted here.
		/// </summary>
		public void Close()
		{
			UpdateBlocking();

			Entities.Unload();
			Groups.Unload();
			m_loader.Dispose();
		}

		/// <summary>
		/// Reads the chunk index; a failure is logged as critical and rethrown.
		/// </summary>
		public void LoadDatabase()
		{
			try
			{
				Chunks.LoadData();
			}
			catch (Exception e)
			{
				Log.Critical($"Could not load chunk database: {e.Message} ");
				throw;
			}
		}

		#region Updates

		public void Save()
		{
			// Moves and loads still queued are taken in first, as on closing, so that each saved
			// object is in the chunks saved with it.
			UpdateBlocking();
			Entities.PersistAllLoaded();
			Groups.PersistAllLoaded();
			Chunks.PersistAllLoaded();
		}

		/// <summary>
		/// Per-frame order: loader results are applied first, so the trackers see newly loaded
		/// objects. Groups update before entities, and chunk unloads follow both so objects that
		/// just moved are judged on current membership. New loader work is scheduled last.
		/// </summary>
		public void Update()
		{
			UnloadingEntities.Clear();
			m_loader.ProcessWork();
			Chunks.Update();
			Groups.Update();
			Entities.Update();
			Chunks.UpdateRemoval();
			m_loader.ScheduleWork();
		}

		/// <summary>
		/// Runs the same steps as Update, then waits for all tracker and loader work and applies
		/// the loader's results before returning. UnloadingEntities is not cleared here.
		/// </summary>
		public void UpdateBlocking()
		{
			Chunks.Update();
			Groups.Update();
			Entities.Update();
			Chunks.UpdateRemoval();
			m_loader.ScheduleWork();
			Chunks.WaitForPendingWork();
			Groups.WaitForPendingWork();
			Entities.WaitForPendingWork();
			m_loader.Wait();
			m_loader.ProcessWork();
		}

		#endregion

		#region Chunks

		public void LoadChunk(ChunkId chunk)
		{
			Chunks.EnqueueLoad(chunk);
		}

		public void UnloadChunk(ChunkId chunk)
		{
			Chunks.Unload(chunk);
		}

		#endregion

		#region Entities

		public void TrackEntity(MyEntity entity)
		{
			// Entities without a position component or not marked for saving are ignored.
			if (entity.PositionComp == null || entity.Save == false)
				return;

			Entities.Add(entity);
		}

		public void UnTrackEntity(MyEntity entity)
		{
			Entities.Remove(entity);
		}

		public bool IsTracked(MyEntity entity)
		{
			return Entities.IsLoaded(entity.EntityId);
		}

		#endregion

		#region Groups

		public void TrackGroup(MyGroup group)
		{
			// Groups not marked for saving are ignored.
			if (group.Save == false)
				return;

			Groups.Add(group);
		}

		public void UnTrackGroup(MyGroup group)
		{
			Groups.Remove(group);
		}

		#endregion

		/// <summary>
		/// Registers a callback for when the database loads entities that are no longer inside a Chunk or Group bounds.
		/// </summary>
		public Func<MyEntity, bool> EntityUnloadCallback
		{
			get => Entities.UnloadCallback;
			set => Entities.UnloadCallback = value;
		}

		public static IEnumerable<string> DataFolders
		{
			get
			{
				yield return ChunksPath;
				yield return GroupsPath;
				yield return EntitiesPath;
			}
		}

		#region Path builder

		/// <summary>
		/// The folder is the hash's top byte as two hex digits, and the file is X_Y_Z_Lod.chunk. A
		/// hash with top byte 0x3A and chunk (1,-2,0) at LOD 0 give WorldChunks/3A/1_-2_0_0.chunk.
		/// </summary>
		public static string ChunkPathFromId(uint hashChunkId, ChunkId chunkId)
		{
			string firstByte = (hashChunkId >> 24).ToString("X2");
			return Path.Combine(ChunksPath, $"{firstByte}/{chunkId.Position.X}_{chunkId.Position.Y}_{chunkId.Position.Z}_{chunkId.Lod}.{WorldChunkExtension}");
		}

		public static string EntityPathFromId(EntityId entityId)
		{
			// The folder is the id's lowest byte as two hex digits, so id 0x1234 goes to folder
			// 34.
			string filename = $"{entityId.Value & 0xFF:X2}";
			return Path.Combine(EntitiesPath, $"{filename}/{entityId}.{EntityExtension}");
		}

		public static string GroupPathFromId(GroupId groupId)
		{
			string filename = $"{groupId.Value & 0xFF:X2}";
			return Path.Combine(GroupsPath, $"{filename}/{groupId}.{GroupExtension}");
		}

		#endregion


		#region Chunk Functions

		public BoundingBoxD GetChunkBounds(ChunkId chunkId)
		{
			return Chunks.GetChunkBounds(chunkId);
		}

		public BoundingBoxD GetRangeBounds(ref BoundingBoxI range, int lod)
		{
			return Chunks.GetRangeBounds(ref range, lod);
		}

		public Vector3I FindChunkPosition(Vector3D worldPosition, int lod = 0)
		{
			return Chunks.FindChunkPosition(worldPosition, lod);
		}

		public BoundingBoxI BoundsToChunks(BoundingBoxD box, int lod)
		{
			return Chunks.BoundsToChunks(ref box, lod);
		}

		/// <summary>
		/// Picks the LOD from the box size, then converts the box to a chunk range at that LOD.
		/// </summary>
		public void BoundsToChunkRange(ref BoundingBoxD box, out int lod, out BoundingBoxI bounds)
		{
			lod = Chunks.GetLodForBounds(ref box);
			bounds = Chunks.BoundsToChunks(ref box, lod);
		}

		public bool AreBoundsInsideLoadedChunk(ref BoundingBoxD box, byte lod)
		{
			return Chunks.AreBoundsInsideLoadedChunk(ref box, lod);
		}

		public bool AnyChunkLoaded(ref BoundingBoxI range, byte lod)
		{
			return Chunks.AnyChunkLoaded(ref range, lod);
		}

		public bool ContainsData(ChunkId chunk)
		{
			return Chunks.HasContent(chunk);
		}

		public bool IsLoaded(ChunkId chunk)
		{
			return Chunks.IsLoaded(chunk);
		}

		public bool IsFullyLoaded(ChunkId chunk)
		{
			return Chunks.IsContentFullyLoaded(chunk);
		}

		public IEnumerable<MyEntity> GetChunkLoadedEntities(ChunkId chunk)
		{
			// The result is lazy: filtering and scene lookups run when it is enumerated, against
			// the chunk's live set, so that set must not change meanwhile.
			if (Chunks.TryGetChunkContents<EntityId>(SceneObjectType.Entity, chunk, out var entities))
			{
				return entities
					.Where(entityId => Entities.IsLoaded(entityId))
					.Select(entityId =>
					{
						Scene.TryGetEntity(entityId, out var entity);
						return entity;
					});
			}
			return Enumerable.Empty<MyEntity>();
		}

		public IEnumerable<MyGroup> GetChunkLoadedGroups(ChunkId chunk)
		{
			if (Chunks.TryGetChunkContents<GroupId>(SceneObjectType.Group, chunk, out var groups))
			{
				return groups
					.Where(groupId => Groups.IsLoaded(groupId))
					.Select(groupId =>
					{
						Scene.TryGetGroup(groupId, out var group);
						return group;
					});
			}
			return Enumerable.Empty<MyGroup>();
		}

		public IEnumerable<TKey> GetChunkObjectIds<TKey>(SceneObjectType type, ChunkId chunk) where TKey : IMyObjectIdentifier
		{
			if (Chunks.TryGetChunkContents<TKey>(type, chunk, out var entities))
			{
				return entities;
			}
			return Enumerable.Empty<TKey>();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Copies each relative path, creating the target folders and overwriting existing files. A
		/// failure is logged and the remaining paths still run.
		/// </summary>
		private static void CopyAll(string from, string to, IEnumerable<string> paths)
		{
			foreach (var path in paths)
			{
				try
				{
					string copyToPath = Path.Combine(to, path);
					Directory.CreateDirectory(Path.GetDirectoryName(copyToPath));
					File.Copy(Path.Combine(from, path), copyToPath, true);
				}
				catch (Exception e)
				{
					MyLog.Default.Critical("Unable to copy path {0} from {1} to {2}. Reason: {3}", path, from, to, e.Message);
				}
			}
		}

		/// <summary>
		/// Deletes each relative path that exists; failures are logged and the remaining paths
		/// still run.
		/// </summary>
		private static void RemoveAll(string from, IEnumerable<string> paths)
		{
			foreach (var path in paths)
			{
				try
				{
					string deletePath = Path.Combine(from, path);
					if (File.Exists(deletePath))
						File.Delete(deletePath);
				}
				catch (Exception e)
				{
					MyLog.Default.Critical("Unable to delete file {0} from {1}. Reason: {2}", path, from, e.Message);
				}
			}
		}

		[DebuggerHidden]
		private void CheckThread()
		{
			if (Thread.CurrentThread != m_ownerThread)
				throw new InvalidOperationException("The current thread is not allowed to invoke this method.");
		}

		/// <summary>
		/// XOR of the Jenkins hashes of the four components; GetPath uses only its top byte, to
		/// choose the chunk folder.
		/// </summary>
		private uint HashChunkId(ref ChunkId id)
		{
			return MyHashUtils.JenkinsHash((uint)id.Position.X)
				^ MyHashUtils.JenkinsHash((uint)id.Position.Y)
				^ MyHashUtils.JenkinsHash((uint)id.Position.Z)
				^ MyHashUtils.JenkinsHash((uint)id.Lod);
		}

		#endregion

		internal void RefreshAll()
		{
			Entities.RefreshAll();
		}

		#region Consistency checks

		/// <summary>
		/// Cross-checks the index, chunk, group and entity files on disk and logs each mismatch. It
		/// reports chunks in the index but not on disk and the reverse, and groups or entities
		/// referenced with no file or with a file but no reference. It also reports duplicates, and
		/// objects whose stored range covers a chunk that does not list them. It only reads files
		/// and changes nothing.
		/// </summary>
		public void CheckDatabaseConsistency()
		{
			// Index all database indices.
			HashSet<ChunkId> dbChunks = new HashSet<ChunkId>(ChunkId.Comparer);
			HashSet<GroupId> dbGroups = new HashSet<GroupId>(GroupId.Comparer);
			HashSet<EntityId> dbEntities = new HashSet<EntityId>(EntityId.Comparer);
			MyHashSetDictionary<ChunkId, GroupId> groupsByChunk = new MyHashSetDictionary<ChunkId, GroupId>(ChunkId.Comparer, GroupId.Comparer);
			MyHashSetDictionary<ChunkId, EntityId> entitiesByChunk = new MyHashSetDictionary<ChunkId, EntityId>(ChunkId.Comparer, EntityId.Comparer);

			// Index world.index
			if (Persistence.FileExists(ChunkIndexFile))
			{
				using (Stream stream = Persistence.OpenRead(ChunkIndexFile))
				{
					MySerializedWorldChunkIndex.Deserialize(stream, out var _, dbChunks);
				}
			}

			// Index chunks dir and compose data from world.index
			HashSet<ChunkId> chunks = new HashSet<ChunkId>(ChunkId.Comparer);
			HashSet<GroupId> groups = new HashSet<GroupId>(GroupId.Comparer);
			HashSet<EntityId> entities = new HashSet<EntityId>(EntityId.Comparer);
			foreach (var file in Persistence.EnumerateFiles(ChunksPath, $"*.{WorldChunkExtension}"))
			{
				using (Stream stream = Persistence.OpenRead(file))
				{
					MySerializedWorldChunk serialized = Chunks.LoadSerialized(stream);
					// The chunk id comes from the file name, not from the file's contents.
					ChunkId chunkId = Chunks.ParsePath(file);

					var closureGroups = serialized.Groups?.SelectMany(x => x);
					closureGroups = closureGroups ?? (IEnumerable<GroupId>)Array.Empty<GroupId>();

					var localEntities = serialized.Entities ?? Enumerable.Empty<EntityId>();

					entitiesByChunk.Add(chunkId, localEntities);

					entities.UnionWith(localEntities);

					groupsByChunk.Add(chunkId, closureGroups);

					groups.UnionWith(closureGroups);

					if (!chunks.Add(chunkId))
					{
						Log.Error($"Chunk {chunkId} is already in this database.");
						continue;
					}
				}
			}

			// Chunks listed in the index with no file on disk.
			foreach (var missing in dbChunks.Except(chunks))
			{
				Log.Error($"Chunk {missing} is referred to by the index but could not be found in disk.");
			}

			// Chunk files on disk that the index does not list.
			foreach (var missing in chunks.Except(dbChunks))
			{
				Log.Error($"Chunk {missing} is not referred to by the index but could be found in disk.");
			}

			// Index groups dir
			foreach (var file in Persistence.EnumerateFiles(GroupsPath, $"*.{GroupExtension}"))
			{
				using (Stream stream = Persistence.OpenRead(file))
				{
					MySerializedGroup serialized = Groups.LoadSerialized(stream);
					ulong id = serialized.Group.Id;
					if (!dbGroups.Add(id))
					{
						Log.Error($"Group {id} is already in this database.");
					}

					// Top level entities of a group are referenced through the group.
					entities.UnionWith(serialized.TopLevelEntities);
					// Overlap again to check if it contains.
					foreach (var point in BoundingBoxI.EnumeratePoints(serialized.Bounds))
					{
						var chunkId = new ChunkId(point, serialized.Lod);
						if (!groupsByChunk.TryGet(chunkId, out var chunkGroups) || !chunkGroups.Contains(id))
						{
							Log.Error($"Group {id} overlaps chunk {chunkId} but is not contained in it.");
						}
					}
				}
			}

			foreach (var missing in groups.Except(dbGroups))
			{
				Log.Error($"Group {missing} is referred to by one or more chunks but could not be found in disk.");
			}

			foreach (var missing in dbGroups.Except(groups))
			{
				Log.Error($"Group {missing} is not referred to by any chunk but could be found in disk.");
			}

			// Index entities dir
			foreach (var file in Persistence.EnumerateFiles(EntitiesPath, $"*.{EntityExtension}"))
			{
				using (Stream stream = Persistence.OpenRead(file))
				{
					MySerializedEntity serialized = Entities.LoadSerialized(stream);

					long id = serialized.Entity.EntityId;
					if (!dbEntities.Add(id))
					{
						Log.Error($"Entity {id} is already in this database.");
					}

					// Overlap again to check if it contains.
					foreach (var point in BoundingBoxI.EnumeratePoints(serialized.Bounds))
					{
						var chunkId = new ChunkId(point, serialized.Lod);
						if (!entitiesByChunk.TryGet(chunkId, out var chunkEntities) || !chunkEntities.Contains(id))
						{
							Log.Error($"Entity {id} overlaps chunk {chunkId} but is not contained in it.");
						}
					}
				}
			}

			foreach (var missing in entities.Except(dbEntities))
			{
				Log.Error($"Entity {missing} is referred to by one or more chunks but could not be found in disk.");
			}

			foreach (var missing in dbEntities.Except(entities))
			{
				Log.Error($"Entity {missing} is not referred to by any chunk but could be found in disk.");
			}
		}

		#endregion

		/// <summary>
		/// Under the defaults, chunks are 32 units wide, and a box whose Extents length is at least
		/// 32 reaches LOD 1 and at least 64 reaches LOD 2, the cap.
		/// </summary>
		public struct Settings
		{
			public double GridSize;
			public double LodSizeThreshold;
			public byte MaxLod;
			public static readonly Settings Default = new Settings()
			{
				GridSize = 32,
				LodSizeThreshold = 16,
				MaxLod = 2
			};
		}

		/// <summary>
		/// The chunk cells and LOD an entity or group occupies. Invalid, with an invalid box and
		/// LOD 255, marks an object that has no chunk membership yet.
		/// </summary>
		internal struct ChunkObjectData
		{
			public static readonly ChunkObjectData Invalid = new ChunkObjectData(BoundingBoxI.CreateInvalid(), 255);

			public BoundingBoxI Range;

			public byte Lod;
			public ChunkObjectData(BoundingBoxI range, byte lod)
			{
				Range = range;
				Lod = lod;
			}

			public bool Equals(ChunkObjectData other)
			{
				return Range.Equals(other.Range) && Lod == other.Lod;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				return obj is ChunkObjectData && Equals((ChunkObjectData)obj);
			}

			public override int GetHashCode()
			{
				return (Range.GetHashCode() * 397) ^ Lod.GetHashCode();
			}

			public static bool operator ==(ChunkObjectData left, ChunkObjectData right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(ChunkObjectData left, ChunkObjectData right)
			{
				return !left.Equals(right);
			}

			public override string ToString()
			{
				return $"{Range}:{Lod}";
			}
		}
	}
}
