// Stand-in for the engine's VRage.Scene: entity and group ids, groups, and the scene that creates entities from container definitions, activates, finds and destroys them.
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

namespace VRage.Scene
{
    public struct EntityId : IEquatable<EntityId>, IComparable<EntityId>, IMyObjectIdentifier
    {
        public static readonly EntityId Null = default;
        public static readonly IEqualityComparer<EntityId> Comparer = EqualityComparer<EntityId>.Default;

        public readonly long Value;

        public EntityId(long value) { Value = value; }

        public bool HasValue => Value != 0;

        public static implicit operator long(EntityId id) => id.Value;
        public static implicit operator EntityId(long value) => new EntityId(value);
        public static bool operator ==(EntityId a, EntityId b) => a.Value == b.Value;
        public static bool operator !=(EntityId a, EntityId b) => a.Value != b.Value;

        public bool Equals(EntityId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(EntityId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();
    }

    public struct GroupId : IEquatable<GroupId>, IComparable<GroupId>, IMyObjectIdentifier
    {
        public static readonly GroupId Null = default;
        public static readonly IEqualityComparer<GroupId> Comparer = EqualityComparer<GroupId>.Default;

        public readonly long Value;

        public GroupId(long value) { Value = value; }

        public bool HasValue => Value != 0;

        public static implicit operator long(GroupId id) => id.Value;
        public static implicit operator GroupId(long value) => new GroupId(value);
        public static bool operator ==(GroupId a, GroupId b) => a.Value == b.Value;
        public static bool operator !=(GroupId a, GroupId b) => a.Value != b.Value;

        public bool Equals(GroupId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is GroupId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(GroupId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();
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

        internal bool AddEntity(MyEntity entity) => m_entities.Add(entity);
        internal bool RemoveEntity(MyEntity entity) => m_entities.Remove(entity);

        protected internal virtual void OnLinked(MyEntityComponent left, MyEntityComponent right, object linkData) { }
        protected internal virtual void OnUnlinked(MyEntityComponent left, MyEntityComponent right) { }
        protected virtual void OnMerge(MyGroup mergeFrom) { }
        protected virtual void OnSplit(MyGroup split) { }
        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate() { }

        public virtual void Deserialize(MyObjectBuilder_Group groupData) { Id = groupData.Id; }

        public virtual MyObjectBuilder_Group Serialize() => new MyObjectBuilder_Group { Id = Id };
    }

    public abstract class MyComponentGroup<TComponent> : MyGroup where TComponent : MyEntityComponent
    {
        public IEnumerable<TComponent> Components => Entities.Select(e => e.Components.Get<TComponent>()).Where(c => c != null);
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
        public MyUpdateScheduler Scheduler => MyUpdateScheduler.Static;
        public IEnumerable<MyEntity> Entities => m_entities.Values;

        public event Action<MyEntity> EntityActivated;
        public event Action<MyEntity> EntityDeactivated;
        public event Action<MyPositionComponentBase> TopLevelEntityMoved;
        public event Action<MyPositionComponentBase> TopLevelEntityResized;
        public event Action<MyEntity, Type, MyGroup, MyGroup> EntityGroupChanged;

        public MyScene(string name = null)
        {
            Name = name;
            lock (s_activeScenes)
                s_activeScenes.Add(this);
        }

        internal static EntityId AllocateId() => new EntityId(System.Threading.Interlocked.Increment(ref s_lastId));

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
            var entity = new MyEntity { Scene = this };
            entity.InitFromDefinition(definition, builder);
            return entity;
        }

        public MyEntity LoadEntity(MyObjectBuilder_EntityBase builder, MyEntity parent = null, bool activate = true)
        {
            var entity = CreateEntity(builder.DefinitionId ?? default, builder);
            if (entity == null)
                return null;
            if (parent != null)
                parent.Hierarchy?.AddChild(entity);
            if (activate)
                ActivateEntity(entity);
            return entity;
        }

        public void ActivateEntity(MyEntity entity)
        {
            if (entity.InScene)
                return;
            entity.Scene = this;
            m_entities[entity.Id] = entity;
            entity.InScene = true;
            entity.Components.OnAddedToScene();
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
            entity.Components.OnRemovedFromScene();
            entity.InScene = false;
            m_entities.Remove(entity.Id);
            EntityDeactivated?.Invoke(entity);
        }

        public void Destroy(MyEntity entity) => entity.Close();

        private void OnEntityMoved(MyPositionComponentBase position) => TopLevelEntityMoved?.Invoke(position);
        private void OnEntityResized(MyPositionComponentBase position) => TopLevelEntityResized?.Invoke(position);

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

        public MyGroupCollection<T> Groups<T>() where T : MyGroup, new() => new MyGroupCollection<T>(this);

        internal T CreateGroup<T>() where T : MyGroup, new()
        {
            var group = new T { Id = new GroupId(AllocateId().Value), Scene = this };
            m_groups[group.Id] = group;
            return group;
        }

        internal void SetGroup<T>(MyEntity entity, T group) where T : MyGroup
        {
            var previous = entity.GetGroup<T>();
            if (previous == group)
                return;
            previous?.RemoveEntity(entity);
            if (previous != null && previous.EntityCount == 0)
                m_groups.Remove(previous.Id);
            entity.SetGroup(typeof(T), group);
            group?.AddEntity(entity);
            EntityGroupChanged?.Invoke(entity, typeof(T), previous, group);
        }

        public void Unload()
        {
            foreach (var entity in m_entities.Values.ToList())
                entity.Close();
            lock (s_activeScenes)
                s_activeScenes.Remove(this);
        }
    }

    public class MyStagingScene : MyScene
    {
        public MyStagingScene(string name) : base(name) { }
    }
}
