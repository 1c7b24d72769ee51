// Stand-in for the engine's VRage.Scene: entity, group and block ids (one counter), groups (saved as their [MyGroup]'s object builder with the entities in them, made from that state, the entities named that are not in the scene yet joining as they come in, and activated, also when a loaded one joins the scene), id remapping (a saved scene's groups too, their constraints' entities), and the scene that creates entities from container definitions, loads a saved scene's entities and groups, activates (an entity whose id another of the scene holds taking a new one), finds, merges and destroys them, and tells of a top-level entity whose saving is switched.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRageMath;

namespace VRage.Scene
{
    [Flags]
    public enum EntityFlags
    {
        None = 0,
        Visible = 1,
        Save = 2,
        NeedsDraw = 4,
        NeedsDrawFromParent = 8,
        Default = Visible | Save | NeedsDraw,
    }

    public struct EntityId : IEquatable<EntityId>, IComparable<EntityId>, IMyObjectIdentifier
    {
        public static readonly EntityId Null = default;
        public static readonly IEqualityComparer<EntityId> Comparer = EqualityComparer<EntityId>.Default;

        [System.Xml.Serialization.XmlText]
        public long Value;

        public EntityId(long value) { Value = value; }

        public bool HasValue => Value != 0;

        public static implicit operator long(EntityId id) => id.Value;
        public static implicit operator EntityId(long value) => new EntityId(value);
        public static implicit operator ulong(EntityId id) => (ulong)id.Value;
        public static implicit operator EntityId(ulong value) => new EntityId((long)value);
        public static bool operator ==(EntityId a, EntityId b) => a.Value == b.Value;
        public static bool operator !=(EntityId a, EntityId b) => a.Value != b.Value;

        public bool Equals(EntityId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(EntityId other) => Value.CompareTo(other.Value);
        // Hexadecimal, as the persistence's entity file names are read.
        public override string ToString() => Value.ToString("X");
    }

    public struct GroupId : IEquatable<GroupId>, IComparable<GroupId>, IMyObjectIdentifier
    {
        public static readonly GroupId Null = default;
        public static readonly IEqualityComparer<GroupId> Comparer = EqualityComparer<GroupId>.Default;

        [System.Xml.Serialization.XmlText]
        public long Value;

        public GroupId(long value) { Value = value; }

        public bool HasValue => Value != 0;

        public static implicit operator long(GroupId id) => id.Value;
        public static implicit operator GroupId(long value) => new GroupId(value);
        public static implicit operator ulong(GroupId id) => (ulong)id.Value;
        public static implicit operator GroupId(ulong value) => new GroupId((long)value);
        public static bool operator ==(GroupId a, GroupId b) => a.Value == b.Value;
        public static bool operator !=(GroupId a, GroupId b) => a.Value != b.Value;

        public bool Equals(GroupId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is GroupId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(GroupId other) => Value.CompareTo(other.Value);
        // Hexadecimal, as the persistence's group file names are read.
        public override string ToString() => Value.ToString("X");
    }

    public enum SceneObjectType
    {
        Entity,
        Group,
    }

    [Flags]
    public enum GroupFlags
    {
        None = 0,
        Connectable = 1,
        Breakable = 2,
        CanHaveSmallGridNodes = 4,
        Contextual = 8,
        Global = 16,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyGroupAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly bool Serialized;
        public GroupFlags Flags;

        public MyGroupAttribute(Type objectBuilderType = null, bool serialized = false) { ObjectBuilderType = objectBuilderType; Serialized = serialized; }
    }

    // Hands out ids for new scene objects.
    public class MyIdAllocator
    {
        public long Allocate() => MyScene.AllocateId().Value;
    }

    // The kind of a scene object whose id a remapper maps: entities, groups, or what other parts name (blocks ...).
    public readonly struct SceneObjectTypeId : IEquatable<SceneObjectTypeId>
    {
        public static readonly SceneObjectTypeId Entity = new SceneObjectTypeId(0);
        public static readonly SceneObjectTypeId Group = new SceneObjectTypeId(1);

        public readonly int Value;

        public SceneObjectTypeId(int value) { Value = value; }

        public bool Equals(SceneObjectTypeId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SceneObjectTypeId other && Equals(other);
        public override int GetHashCode() => Value;
        public static bool operator ==(SceneObjectTypeId a, SceneObjectTypeId b) => a.Value == b.Value;
        public static bool operator !=(SceneObjectTypeId a, SceneObjectTypeId b) => a.Value != b.Value;
    }

    // Maps the ids of a saved copy of scene objects to fresh ones (or to those set), so that the copy can be loaded beside the original.
    public class MyRemapperEditable
    {
        public class State
        {
            public List<int> Types = new List<int>();
            public List<ulong> OldIds = new List<ulong>();
            public List<ulong> NewIds = new List<ulong>();
        }

        private readonly MyIdAllocator m_allocator;
        private readonly Dictionary<(int, ulong), ulong> m_map = new Dictionary<(int, ulong), ulong>();

        public MyRemapperEditable(MyIdAllocator allocator) { m_allocator = allocator; }

        public ulong RemapObject(SceneObjectTypeId type, ulong id)
        {
            if (id == 0)
                return 0;
            if (!m_map.TryGetValue((type.Value, id), out var mapped))
                m_map[(type.Value, id)] = mapped = (ulong)(m_allocator?.Allocate() ?? MyScene.AllocateId().Value);
            return mapped;
        }

        public long RemapEntityId(long id) => (long)RemapObject(SceneObjectTypeId.Entity, (ulong)id);

        public void SetMapping(SceneObjectTypeId type, ulong oldId, ulong newId) => m_map[(type.Value, oldId)] = newId;

        public void SetMapping(SceneObjectTypeId type, long oldId, long newId) => SetMapping(type, (ulong)oldId, (ulong)newId);

        public State Serialize()
        {
            var state = new State();
            foreach (var pair in m_map)
            {
                state.Types.Add(pair.Key.Item1);
                state.OldIds.Add(pair.Key.Item2);
                state.NewIds.Add(pair.Value);
            }
            return state;
        }

        public void Deserialize(State state)
        {
            m_map.Clear();
            if (state == null)
                return;
            for (var i = 0; i < state.OldIds.Count && i < state.NewIds.Count && i < state.Types.Count; i++)
                m_map[(state.Types[i], state.OldIds[i])] = state.NewIds[i];
        }
    }

    public interface IMyRemappable
    {
        void Remap(MyRemapperEditable remapper);
    }

    public abstract class MyGroup
    {
        public readonly struct Edge
        {
            public readonly object From;
            public readonly object To;

            public Edge(object from, object to) { From = from; To = to; }
        }

        private readonly HashSet<MyEntity> m_entities = new HashSet<MyEntity>();

        public GroupId Id { get; internal set; }
        public MyScene Scene { get; internal set; }
        public IEnumerable<MyEntity> Entities => m_entities;
        public int EntityCount => m_entities.Count;
        public bool Active => Scene != null && m_entities.Count > 0;
        public bool Save { get; set; } = true;
        // The ids of entities a loaded group names that its scene did not hold yet: each joins it when it comes into the scene.
        internal readonly HashSet<ulong> Awaited = new HashSet<ulong>();

        public BoundingBoxD GetWorldBounds()
        {
            var box = BoundingBoxD.CreateInvalid();
            foreach (var entity in m_entities)
                box.Include(entity.PositionComp.WorldAABB);
            return box;
        }

        internal bool AddEntity(MyEntity entity) => m_entities.Add(entity);
        internal void Activate() => OnActivate();
        internal bool RemoveEntity(MyEntity entity) => m_entities.Remove(entity);

        protected internal virtual void OnLinked(MyEntityComponent left, MyEntityComponent right, object linkData) { }
        protected internal virtual void OnUnlinked(MyEntityComponent left, MyEntityComponent right) { }
        protected virtual void OnMerge(MyGroup mergeFrom) { }
        protected virtual void OnSplit(MyGroup split) { }
        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate() { }
        // An entity it awaited joined it in a live scene.
        protected internal virtual void OnAwaitedJoined() { }
        // A member left it to be awaited again (unloaded).
        protected internal virtual void OnAwaitedLeft(MyEntity entity) { }

        public virtual void Deserialize(MyObjectBuilder_Group groupData) { Id = groupData.Id; }

        // Its state as its own object builder (its [MyGroup]'s type), with its id and the entities in it.
        public virtual MyObjectBuilder_Group Serialize()
        {
            var builder = (MyObjectBuilder_Group)Activator.CreateInstance((GetType().GetCustomAttributes(typeof(MyGroupAttribute), false).FirstOrDefault() as MyGroupAttribute)?.ObjectBuilderType ?? typeof(MyObjectBuilder_Group));
            builder.Id = Id;
            builder.Entities = m_entities.Select(e => (ulong)e.Id.Value).Concat(Awaited).ToList();
            return builder;
        }
    }

    public abstract class MyComponentGroup<TComponent> : MyGroup where TComponent : MyEntityComponent
    {
        public List<TComponent> Components => Entities.Select(e => e.Components.Get<TComponent>()).Where(c => c != null).ToList();
    }

    // The groups of one type in a scene: linking two members puts their entities in one group.
    public class MyGroupCollection<TGroup> where TGroup : MyGroup, new()
    {
        private readonly MyScene m_scene;

        internal MyGroupCollection(MyScene scene) { m_scene = scene; }

        public TGroup Link(MyEntityComponent left, MyEntityComponent right, object linkData = null)
        {
            var group = Link(left.Entity, right.Entity, linkData);
            group.OnLinked(left, right, linkData);
            return group;
        }

        public TGroup Link(MyEntity left, MyEntity right, object linkData = null)
        {
            var group = left.GetGroup<TGroup>() ?? right.GetGroup<TGroup>() ?? m_scene.CreateGroup<TGroup>();
            m_scene.SetGroup(left, group);
            m_scene.SetGroup(right, group);
            return group;
        }

        public void Unlink(MyEntityComponent left, MyEntityComponent right)
        {
            left.Entity?.GetGroup<TGroup>()?.OnUnlinked(left, right);
            Unlink(left.Entity, right.Entity);
        }

        public void Disconnect<TComponent>(TComponent component) where TComponent : MyEntityComponent
        {
            var group = component.Entity?.GetGroup<TGroup>();
            if (group == null)
                return;
            foreach (var other in group.Entities.Where(e => e != component.Entity).Select(e => e.Components.Get<TComponent>()).Where(c => c != null).ToList())
                group.OnUnlinked(component, other);
            m_scene.SetGroup<TGroup>(component.Entity, null);
        }

        public void Unlink(MyEntity left, MyEntity right)
        {
            m_scene.SetGroup<TGroup>(right, null);
        }
    }

    public class MyScene
    {
        private static readonly List<MyScene> s_activeScenes = new List<MyScene>();
        private static long s_lastId;

        private readonly Dictionary<EntityId, MyEntity> m_entities = new Dictionary<EntityId, MyEntity>();
        private readonly Dictionary<GroupId, MyGroup> m_groups = new Dictionary<GroupId, MyGroup>();

        public static IReadOnlyList<MyScene> ActiveScenes => s_activeScenes;

        public string Name { get; }
        public MyIdAllocator IdAllocator { get; } = new MyIdAllocator();
        public VRage.Logging.NamedLogger Log { get; } = new VRage.Logging.NamedLogger("Scene");
        public MyScene Parent { get; private set; }
        public bool IsEmpty => m_entities.Count == 0 && m_groups.Count == 0;
        public MyUpdateScheduler Scheduler => MyUpdateScheduler.Static;
        public IEnumerable<MyEntity> Entities => m_entities.Values;

        public event Action<MyEntity> EntityActivated;
        public event Action<MyEntity> EntityDeactivated;
        public event Action<MyEntity> EntitySaveChanged;

        internal void OnEntitySaveChanged(MyEntity entity) => EntitySaveChanged?.Invoke(entity);
        public event Action<MyPositionComponentBase> TopLevelEntityMoved;
        public event Action<MyPositionComponentBase> TopLevelEntityResized;
        public event Action<MyEntity, Type, MyGroup, MyGroup> EntityGroupChanged;
        // A loaded group that joins the scene (its entities in it already).
        public event Action<MyGroup> GroupLoaded;

        public MyScene(string name = null)
        {
            Name = name;
            lock (s_activeScenes)
                s_activeScenes.Add(this);
        }

        internal static EntityId AllocateId() => new EntityId(System.Threading.Interlocked.Increment(ref s_lastId));

        // An id that was loaded is not allocated again.
        internal static void ReserveId(long id)
        {
            long last;
            while ((last = System.Threading.Interlocked.Read(ref s_lastId)) < id && System.Threading.Interlocked.CompareExchange(ref s_lastId, id, last) != last) { }
        }

        // Creates an entity from its container definition: each listed component is made by [MyComponent], initialised
        // from its definition and added in dependency order. The entity enters the scene on ActivateEntity.
        public MyEntity CreateEntity(MyDefinitionId definitionId, MyObjectBuilder_EntityBase builder = null)
        {
            MyContainerDefinition definition = null;
            if (!definitionId.TypeId.IsNull)
            {
                definition = MyDefinitionManager.Get<MyContainerDefinition>(definitionId, false);
                if (definition == null)
                {
                    MyEntityComponent.Log.Error($"No container definition {definitionId}.");
                    return null;
                }
            }
            // A floating object comes with its item.
            var entity = builder is MyObjectBuilder_FloatingObject floating ? new Sandbox.Game.Entities.MyFloatingObject { Item = MyInventoryItem.Create(floating.Item) } : new MyEntity();
            entity.Scene = this;
            entity.InitFromDefinition(definition, builder);
            return entity;
        }

        // A builder without a definition id that names a subtype is of the container of its own type and subtype.
        public MyEntity LoadEntity(MyObjectBuilder_EntityBase builder, MyEntity parent = null, bool activate = true)
        {
            var entity = CreateEntity(builder.DefinitionId ?? (builder.SubtypeName != null ? builder.GetId() : default), builder);
            if (entity == null)
                return null;
            if (parent != null)
                parent.Hierarchy?.AddChild(entity);
            if (activate)
                ActivateEntity(entity);
            return entity;
        }

        public void RemapObject(MyObjectBuilder_Scene scene)
        {
            var remapper = new MyRemapperEditable(IdAllocator);
            foreach (var entity in scene.Entities)
                entity.Remap(remapper);
            foreach (var group in scene.Groups)
            {
                group.Id = remapper.RemapObject(SceneObjectTypeId.Group, group.Id);
                group.Entities = group.Entities?.Select(id => remapper.RemapObject(SceneObjectTypeId.Entity, id)).ToList();
                group.Edges = group.Edges?.Select(e => new SerializableEdge(remapper.RemapObject(SceneObjectTypeId.Entity, e.From), remapper.RemapObject(SceneObjectTypeId.Entity, e.To))).ToList();
                foreach (var constraint in (group as MyObjectBuilder_PhysicsConstraintGroup)?.Constraints ?? new List<VRage.ObjectBuilders.Components.Physics.MyObjectBuilder_Constraint>())
                {
                    constraint.Left = remapper.RemapEntityId(constraint.Left);
                    constraint.Right = remapper.RemapEntityId(constraint.Right);
                }
            }
        }

        public void Load(MyObjectBuilder_Scene scene, List<MyEntity> loadedEntities, MyEntity parent)
        {
            foreach (var builder in scene.Entities)
            {
                var entity = LoadEntity(builder, parent);
                if (entity != null)
                    loadedEntities?.Add(entity);
            }
            foreach (var group in scene.Groups)
                LoadGroup(group);
        }

        public void ActivateEntity(MyEntity entity)
        {
            if (entity.InScene)
                return;
            entity.Scene = this;
            // An entity whose id another of the scene holds (a ghost loaded from a blueprint's saved builders) takes a new one.
            while (m_entities.TryGetValue(entity.Id, out var holder) && holder != entity)
                entity.Id = AllocateId();
            m_entities[entity.Id] = entity;
            entity.InScene = true;
            if (!(this is MyStagingScene))
                entity.Components.OnAddedToScene();
            foreach (var group in m_groups.Values.Where(g => g.Awaited.Remove((ulong)entity.Id.Value)).ToList())
            {
                SetGroup(group.GetType(), entity, group);
                if (!(this is MyStagingScene))
                    group.OnAwaitedJoined();
            }
            entity.PositionComp.OnPositionChanged += OnEntityMoved;
            entity.PositionComp.OnLocalAABBChanged += OnEntityResized;
            EntityActivated?.Invoke(entity);
        }

        public void DeactivateEntity(MyEntity entity)
        {
            if (!entity.InScene)
                return;
            entity.PositionComp.OnPositionChanged -= OnEntityMoved;
            entity.PositionComp.OnLocalAABBChanged -= OnEntityResized;
            if (!(this is MyStagingScene))
                entity.Components.OnRemovedFromScene();
            entity.InScene = false;
            if (m_entities.TryGetValue(entity.Id, out var held) && held == entity)
                m_entities.Remove(entity.Id);
            EntityDeactivated?.Invoke(entity);
        }

        public void Destroy(MyEntity entity) => entity.Close();

        private void OnEntityMoved(MyPositionComponentBase position)
        {
            if (position.Entity.Parent == null)
                TopLevelEntityMoved?.Invoke(position);
        }

        private void OnEntityResized(MyPositionComponentBase position)
        {
            if (position.Entity.Parent == null)
                TopLevelEntityResized?.Invoke(position);
        }

        public bool TryGetEntity(EntityId id, out MyEntity entity) => m_entities.TryGetValue(id, out entity);

        public bool TryGetEntity<T>(EntityId id, out T entity) where T : MyEntity
        {
            entity = m_entities.TryGetValue(id, out var found) ? found as T : null;
            return entity != null;
        }

        public bool TryGetComponent<T>(EntityId id, out T component) where T : class
        {
            component = m_entities.TryGetValue(id, out var entity) ? entity.Components.Get<T>() : null;
            return component != null;
        }

        public bool TryGetGroup<T>(GroupId id, out T group) where T : MyGroup
        {
            group = m_groups.TryGetValue(id, out var found) ? found as T : null;
            return group != null;
        }

        public bool TryGetGroup(GroupId id, out MyGroup group) => TryGetGroup<MyGroup>(id, out group);

        public MyGroupCollection<T> Groups<T>() where T : MyGroup, new() => new MyGroupCollection<T>(this);

        internal T CreateGroup<T>() where T : MyGroup, new()
        {
            var group = new T { Id = new GroupId(AllocateId().Value), Scene = this };
            m_groups[group.Id] = group;
            return group;
        }

        internal void SetGroup<T>(MyEntity entity, T group) where T : MyGroup => SetGroup(typeof(T), entity, group);

        // The entity's group of the type set (none: it leaves it), the change told unless not to; a group left with no entity goes from the scene.
        internal void SetGroup(Type type, MyEntity entity, MyGroup group, bool tell = true)
        {
            var previous = entity.GetGroup(type);
            if (previous == group)
                return;
            previous?.RemoveEntity(entity);
            if (previous != null && previous.EntityCount == 0 && previous.Awaited.Count == 0)
                m_groups.Remove(previous.Id);
            entity.SetGroup(type, group);
            group?.AddEntity(entity);
            if (tell)
                EntityGroupChanged?.Invoke(entity, type, previous, group);
        }

        // An entity the persistence unloads leaves its group as one it awaits: saved naming it, it joins it again as it comes back in.
        internal void UnloadFromGroup(Type type, MyEntity entity)
        {
            entity.GetGroup(type).OnAwaitedLeft(entity);
            entity.GetGroup(type).Awaited.Add((ulong)entity.Id.Value);
            SetGroup(type, entity, null);
        }

        // Makes a group from its saved state, with its id, among the scene's groups; the entities it names (and its edges join) in the
        // scene are its members, and activate activates it.
        public MyGroup LoadGroup(MyObjectBuilder_Group builder, bool activate = true)
        {
            var type = MyGroupFactory.GetGroupType(builder.GetType());
            if (type == null)
                return null;
            var group = (MyGroup)Activator.CreateInstance(type, true);
            group.Scene = this;
            group.Deserialize(builder);
            if (group.Id.Value == 0)
                group.Id = new GroupId(AllocateId().Value);
            m_groups[group.Id] = group;
            group.Awaited.UnionWith((builder.Entities ?? new List<ulong>()).Concat(builder.Edges?.SelectMany(e => new[] { e.From, e.To }) ?? new ulong[0]));
            JoinAwaited(group, true);
            if (activate)
                group.Activate();
            return group;
        }

        // The entities the group awaits that this scene holds join it (each change told, or not: as members it came with).
        private void JoinAwaited(MyGroup group, bool tell)
        {
            foreach (var id in group.Awaited.ToList())
                if (TryGetEntity((EntityId)id, out var entity))
                {
                    group.Awaited.Remove(id);
                    SetGroup(group.GetType(), entity, group, tell);
                }
        }

        // Moves the entities and groups of other into this scene; activate puts the entities in the scene, and the groups (told of, then activated) unless this is a staging scene.
        public void Merge(MyScene other, bool activate)
        {
            foreach (var entity in other.m_entities.Values.ToList())
            {
                other.DeactivateEntity(entity);
                entity.Scene = this;
                if (activate)
                    ActivateEntity(entity);
                else
                    m_entities[entity.Id] = entity;
            }
            other.m_entities.Clear();
            foreach (var group in other.m_groups.Values)
            {
                group.Scene = this;
                m_groups[group.Id] = group;
                JoinAwaited(group, false);
                if (activate && !(this is MyStagingScene))
                {
                    GroupLoaded?.Invoke(group);
                    group.Activate();
                }
            }
            other.m_groups.Clear();
        }

        public void SetParent(MyScene parent) => Parent = parent;

        public void CloseAllEntities()
        {
            foreach (var entity in m_entities.Values.ToList())
                entity.CloseNow();
            m_entities.Clear();
        }

        // Entities close in the reverse of their coming in (a character before the planet it stands on).
        public void Unload()
        {
            foreach (var entity in m_entities.Values.Reverse().ToList())
                entity.CloseNow();
            lock (s_activeScenes)
                s_activeScenes.Remove(this);
        }
    }

    // A scene where entities are loaded before they join the real one (their components enter the scene only then); it is not among the active scenes once disposed.
    public class MyStagingScene : MyScene, IDisposable
    {
        public MyStagingScene(string name) : base(name) { }

        public void Dispose() => Unload();
    }

    // Finds group classes by [MyGroup(typeof(builder))].
    public static class MyGroupFactory
    {
        private static Dictionary<Type, Type> s_byBuilder;

        public static Type GetGroupType(Type builderType)
        {
            if (s_byBuilder == null)
            {
                var map = new Dictionary<Type, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                        if (typeof(MyGroup).IsAssignableFrom(type) && !type.IsAbstract && type.GetCustomAttributes(typeof(MyGroupAttribute), false).FirstOrDefault() is MyGroupAttribute attribute && attribute.ObjectBuilderType != null)
                            map[attribute.ObjectBuilderType] = type;
                }
                s_byBuilder = map;
            }
            for (var type = builderType; type != null; type = type.BaseType)
                if (s_byBuilder.TryGetValue(type, out var group))
                    return group;
            return null;
        }
    }
}
