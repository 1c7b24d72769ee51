// Stand-in for the engine's Sandbox.Game.WorldEnvironment: environment sectors (which make the proxy modules their items' types name), their data view and logical storage; the storage keeps the items added to it (and tells its sector, whose proxy modules hear of them), its modules (a new one is given the items there) and its action listeners, and it is saved with its items and its modules' state and loaded back (its items shown as they were).
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.WorldEnvironment
{
    public struct ItemInfo
    {
        public Vector3 Position;
        public short DefinitionIndex;
        public short ModelIndex;
        public Quaternion Rotation;
    }

    public struct MyEnvironmentItemDefinition : IEquatable<MyEnvironmentItemDefinition>
    {
        public MyItemTypeDefinition Type;
        public MyStringHash Subtype;

        public MyEnvironmentItemDefinition(MyItemTypeDefinition type, MyStringHash subtype)
        {
            Type = type;
            Subtype = subtype;
        }

        public bool Equals(MyEnvironmentItemDefinition other) => Type == other.Type && Subtype == other.Subtype;
        public override bool Equals(object obj) => obj is MyEnvironmentItemDefinition other && Equals(other);
        public override int GetHashCode() => (Type?.GetHashCode() ?? 0) * 397 ^ Subtype.GetHashCode();
    }

    public class MyEnvironmentActionData
    {
    }

    public delegate void MyEnvironmentActionHandler(long caller, int itemId, MyStringHash action, bool successful, MyEnvironmentActionData data);

    public interface IMyEnvironmentOwner
    {
        MyWorldEnvironmentDefinition EnvironmentDefinition { get; }
        MyEnvironmentItemDefinition? GetItemDefinitionFromIndex(int index);
        short GetModelId(MyPhysicalModelDefinition modelDefinition);
        MyPhysicalModelDefinition GetModelForId(short id);
        void GetSurfaceZenithForPoint(ref Vector3D point, out Vector3D zenith);
        void ProjectPointToSurface(ref Vector3D point);
    }

    public class MyEnvironmentDataView
    {
        public int Lod;
        // The items in view: a planet's sector views those of its logical sector.
        public List<ItemInfo> Items = new List<ItemInfo>();
        public readonly List<MyEnvironmentStorage> LogicalSectors = new List<MyEnvironmentStorage>();

        /// <summary>
        /// Every item maps here to the first logical sector under its own index, or to null when
        /// none is listed; the engine's data view looks up which logical sector holds the item and
        /// its index inside that sector.
        /// </summary>
        public void GetStorage(int item, out int storageIndex, out MyEnvironmentStorage storage)
        {
            storageIndex = item;
            storage = LogicalSectors.Count > 0 ? LogicalSectors[0] : null;
        }
    }

    public class MyEnvironmentSector : MyEntity
    {
        private readonly List<MyEnvironmentModuleBase> m_modules = new List<MyEnvironmentModuleBase>();

        public long SectorId;
        public Vector3D SectorCenter;
        public int LodLevel;
        public bool HasPhysics;
        public bool IsClosed;
        public IMyEnvironmentOwner Owner;
        public MyEnvironmentDataView DataView;
        public MyWorldEnvironmentDefinition EnvironmentDefinition => Owner?.EnvironmentDefinition;

        public T GetOrCreateModule<T>() where T : MyEnvironmentModuleBase, new()
        {
            foreach (var module in m_modules)
                if (module is T found)
                    return found;
            var created = new T();
            m_modules.Add(created);
            created.Init(this, new List<int>());
            return created;
        }

        // An item added to its logical sector: the proxy modules its type names are told of it (made, at the sector's lod, when new).
        public void AddProxyItem(int item)
        {
            foreach (var type in GetDefinitionOfItem(item)?.Type?.ProxyModules ?? Array.Empty<MyItemTypeDefinition.Module>())
            {
                var module = m_modules.Find(x => x.GetType() == type.Type);
                if (module != null)
                {
                    module.OnItemAdd(item);
                    continue;
                }
                module = (MyEnvironmentModuleBase)Activator.CreateInstance(type.Type);
                m_modules.Add(module);
                module.Init(this, new List<int> { item });
                module.CommitLodChange(-1, LodLevel);
            }
        }

        public MyEnvironmentItemDefinition? GetDefinitionOfItem(int itemIndex)
        {
            if (DataView == null || itemIndex < 0 || itemIndex >= DataView.Items.Count)
                return null;
            return Owner?.GetItemDefinitionFromIndex(DataView.Items[itemIndex].DefinitionIndex);
        }

        /// <summary>
        /// The shape key is cast straight to an item index here, with no decoding; the engine reads
        /// the item out of the physics shape key.
        /// </summary>
        public int GetItemFromShapeKey(uint shapeKey) => (int)shapeKey;

        /// <summary>
        /// The key is taken as the index here too, and this only checks that the index is in range
        /// of the view's items, where the engine decodes the key first.
        /// </summary>
        public bool GetItemFromShapeKey(uint shapeKey, out int itemIndex)
        {
            itemIndex = (int)shapeKey;
            return DataView != null && itemIndex >= 0 && itemIndex < DataView.Items.Count;
        }

        public bool TryGetItemDefinition(int itemIndex, out MyEnvironmentItemDefinition definition)
        {
            var found = GetDefinitionOfItem(itemIndex);
            definition = found ?? default;
            return found.HasValue;
        }

        /// <summary>
        /// Always gives the index itself as id and zero levels in this stub, whatever the item
        /// holds; the engine's sector reads both from the item's data.
        /// </summary>
        public void GetItemInfo(int itemIndex, out int id, out int levels)
        {
            id = itemIndex;
            levels = 0;
        }

        public void RemoveItem(int itemIndex)
        {
            foreach (var module in m_modules)
                module.OnItemRemove(itemIndex);
        }
    }

    public abstract class MyEnvironmentModuleBase
    {
        public MyEnvironmentSector Sector { get; private set; }

        public void Init(MyEnvironmentSector sector, List<int> items)
        {
            Sector = sector;
            InitInternal(sector, items);
        }

        protected abstract void InitInternal(MyEnvironmentSector sector, List<int> items);
        public virtual void Close() { }
        public virtual void CommitLodChange(int lodBefore, int lodAfter) { }
        public virtual void CommitPhysicsChange(bool enabled) { }
        public virtual void OnItemAdd(int item) { }
        public virtual void OnItemChange(int item, short newModel) { }
        public virtual void OnItemChangeBatch(List<int> items, short newModel) { }
        public virtual void OnItemRemove(int item) { }
        public virtual void HandleSyncEvent(int item, object data, bool fromClient) { }
        public virtual void DebugDraw() { }
    }

    public abstract class MyEnvironmentStorageModule
    {
        public MyEnvironmentStorage Sector { get; private set; }
        public MyDefinitionId Definition { get; private set; }

        protected virtual void Init(MyEnvironmentStorage sector, MyObjectBuilder_Base ob, MyDefinitionId definition)
        {
            Sector = sector;
            Definition = definition;
        }

        internal void InitModule(MyEnvironmentStorage sector, MyObjectBuilder_Base ob, MyDefinitionId definition) => Init(sector, ob, definition);
        internal void CloseModule() => Close();
        internal MyObjectBuilder_EnvironmentModuleBase GetModuleObjectBuilder() => GetObjectBuilder();
        internal void AddItemToModule(int item, short definitionIndex) => AddItem(item, definitionIndex);
        internal void AddItemsToModule(Dictionary<short, List<int>> itemsByDefinition) => AddItems(itemsByDefinition);
        internal void RemoveItemFromModule(int item) => RemoveItem(item);
        internal void InvokeModuleAction(long caller, int item, MyStringHash action) => InvokeAction(caller, item, action);

        protected void RaiseAction(long caller, int item, MyStringHash action, bool successful, MyEnvironmentActionData data)
            => Sector?.RaiseActionListeners(caller, item, action, successful, data);

        protected void UpdateItemModel(int item, short modelIndex) => Sector?.SetItemModel(item, modelIndex);

        /// <summary>
        /// Sends nothing in this stub, so no other peer hears of the event; in the engine the event
        /// goes out over the network to the module on other machines.
        /// </summary>
        protected void RaiseSyncEvent(int item, object data, bool fromClient) { }

        protected virtual void Update(MyObjectBuilder_Base ob) { }
        protected virtual void Close() { }
        protected virtual MyObjectBuilder_EnvironmentModuleBase GetObjectBuilder() => null;
        protected virtual void AddItems(Dictionary<short, List<int>> itemsByDefinition) { }
        protected virtual void AddItem(int item, short definitionIndex) { }
        protected virtual void RemoveItem(int item) { }
        protected virtual void OnItemEnable(int item, bool enable) { }
        protected virtual void HandleSyncEvent(int itemId, object data, bool fromClient) { }
        public virtual bool SupportsAction(int item, MyStringHash actionName) => false;
        protected virtual void InvokeAction(long caller, int item, MyStringHash action) { }
        public virtual void DebugDraw() { }
    }

    public class MyEnvironmentStorage
    {
        private readonly List<MyEnvironmentStorageModule> m_modules = new List<MyEnvironmentStorageModule>();
        private readonly Dictionary<MyStringHash, MyEnvironmentActionHandler> m_listeners = new Dictionary<MyStringHash, MyEnvironmentActionHandler>();

        public long Id;
        public Vector3D RelativePos;
        public int MinViewedLod;
        public IMyEnvironmentOwner Owner;
        public readonly List<ItemInfo> Items = new List<ItemInfo>();
        // The sector that views this logical sector, told of each item added.
        public Action<int> ItemAdded;

        public T GetModule<T>() where T : MyEnvironmentStorageModule
        {
            foreach (var module in m_modules)
                if (module is T found)
                    return found;
            return null;
        }

        public T GetOrCreateModule<T>() where T : MyEnvironmentStorageModule, new()
        {
            var module = GetModule<T>();
            if (module == null)
                AddModule(module = new T(), null);
            return module;
        }

        // A module made with its saved state, if any, and given the items there.
        private void AddModule(MyEnvironmentStorageModule module, MyObjectBuilder_Base saved)
        {
            m_modules.Add(module);
            module.InitModule(this, saved, default);
            var items = new Dictionary<short, List<int>>();
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].DefinitionIndex >= 0)
                {
                    if (!items.TryGetValue(Items[i].DefinitionIndex, out var list))
                        items[Items[i].DefinitionIndex] = list = new List<int>();
                    list.Add(i);
                }
            module.AddItemsToModule(items);
        }

        // Saved: its items and the state of its modules that have any.
        internal MyObjectBuilder_EnvironmentSector GetObjectBuilder(long sectorEntityId) => new MyObjectBuilder_EnvironmentSector
        {
            SectorId = Id,
            EntityId = sectorEntityId,
            Position = RelativePos,
            Items = new List<ItemInfo>(Items),
            SavedModules = m_modules.Select(m => new MyObjectBuilder_EnvironmentSector.Module { Type = m.GetType().AssemblyQualifiedName, Builder = m.GetModuleObjectBuilder() }).Where(m => m.Builder != null).ToList(),
        };

        // A saved sector's items put back, its modules made again with their state, and the sector that views it told of each item.
        internal void Load(MyObjectBuilder_EnvironmentSector saved)
        {
            Items.AddRange(saved.Items);
            foreach (var module in saved.SavedModules)
                AddModule((MyEnvironmentStorageModule)Activator.CreateInstance(Type.GetType(module.Type)), module.Builder);
            // The items shown as they were (an item whose tree entity was made for its cut stays hidden).
            for (int i = 0; i < Items.Count; i++)
                Items[i] = saved.Items[i];
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].DefinitionIndex >= 0)
                    ItemAdded?.Invoke(i);
        }

        public MyEnvironmentItemDefinition? GetDefinitionForItem(int item)
        {
            if (item < 0 || item >= Items.Count)
                return null;
            return Owner?.GetItemDefinitionFromIndex(Items[item].DefinitionIndex);
        }

        public void AddActionListener(MyStringHash action, MyEnvironmentActionHandler listener)
        {
            m_listeners.TryGetValue(action, out var existing);
            m_listeners[action] = existing + listener;
        }

        internal void RaiseActionListeners(long caller, int item, MyStringHash action, bool successful, MyEnvironmentActionData data)
        {
            if (m_listeners.TryGetValue(action, out var listener))
                listener?.Invoke(caller, item, action, successful, data);
        }

        internal void SetItemModel(int item, short modelIndex)
        {
            if (item < 0 || item >= Items.Count)
                return;
            var info = Items[item];
            info.ModelIndex = modelIndex;
            Items[item] = info;
        }

        public void RemoveActionListener(MyStringHash action, MyEnvironmentActionHandler listener)
        {
            if (m_listeners.TryGetValue(action, out var existing))
                m_listeners[action] = existing - listener;
        }

        public bool SupportsAction(int item, MyStringHash action)
        {
            foreach (var module in m_modules)
                if (module.SupportsAction(item, action))
                    return true;
            return false;
        }

        public void InvokeAction(long caller, int item, MyStringHash action)
        {
            bool supported = false;
            foreach (var module in m_modules)
                if (module.SupportsAction(item, action))
                {
                    supported = true;
                    module.InvokeModuleAction(caller, item, action);
                }
            if (m_listeners.TryGetValue(action, out var listener))
                listener?.Invoke(caller, item, action, supported, null);
        }

        public int AddItem(Vector3D worldPosition, Quaternion orientation, short definitionIndex)
        {
            Items.Add(new ItemInfo { Position = (Vector3)(worldPosition - RelativePos), Rotation = orientation, DefinitionIndex = definitionIndex, ModelIndex = -1 });
            int item = Items.Count - 1;
            foreach (var module in m_modules)
                module.AddItemToModule(item, definitionIndex);
            ItemAdded?.Invoke(item);
            return item;
        }

        public void RemoveItem(int item)
        {
            if (item < 0 || item >= Items.Count)
                return;
            var info = Items[item];
            info.DefinitionIndex = -1;
            Items[item] = info;
            foreach (var module in m_modules)
                module.RemoveItemFromModule(item);
        }

        public int GetClosestItemInside(Vector3D worldPosition, float radius)
        {
            int closest = -1;
            double best = (double)radius * radius;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].DefinitionIndex < 0)
                    continue;
                double distance = Vector3D.DistanceSquared(Items[i].Position + RelativePos, worldPosition);
                if (distance <= best)
                {
                    best = distance;
                    closest = i;
                }
            }
            return closest;
        }

        public void GetItemsInRange(Vector3D worldPosition, float radius, List<int> result)
        {
            double radiusSq = (double)radius * radius;
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].DefinitionIndex >= 0 && Vector3D.DistanceSquared(Items[i].Position + RelativePos, worldPosition) <= radiusSq)
                    result.Add(i);
        }
    }

    public class MyEnvironmentModelUpdateBatch : IDisposable
    {
        private readonly MyEnvironmentStorage m_sector;
        private readonly Dictionary<int, short> m_models = new Dictionary<int, short>();

        public MyEnvironmentModelUpdateBatch(MyEnvironmentStorage sector)
        {
            m_sector = sector;
        }

        public void Add(short modelId, int item) => m_models[item] = modelId;

        public void Add(MyDefinitionId modelDefinition, int item) =>
            Add(m_sector.Owner != null && MyDefinitionManager.TryGet<MyPhysicalModelDefinition>(modelDefinition, out var model) ? m_sector.Owner.GetModelId(model) : (short)-1, item);

        public void Dispatch()
        {
            foreach (var pair in m_models)
                if (pair.Key >= 0 && pair.Key < m_sector.Items.Count)
                {
                    var info = m_sector.Items[pair.Key];
                    info.ModelIndex = pair.Value;
                    m_sector.Items[pair.Key] = info;
                }
            m_models.Clear();
        }

        public void Dispose() => Dispatch();
    }

    public class MyPlanetEnvironmentSessionComponent
    {
        public static MyEnvironmentSector ActiveSector;
    }
}
