// Stand-in for the engine's VRage.Game.Entity: the entity, which holds its components, position, hierarchy, groups and scene, is built from its container definition (but for the components that its saved builder names as having left it: saved, it names those of its definition it no longer has), and on Close is marked for close and closed when the frame's updates end (leaving its groups).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage.Collections;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace VRage.Game.Entity
{
    public struct MyHitInfo
    {
        public Vector3D Position;
        public Vector3 Normal;
        public Vector3 Velocity;
        public Vector3D StartPosition;
        public uint ShapeKey;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyEntityTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly bool MainBuilder;

        public MyEntityTypeAttribute(Type objectBuilderType, bool mainBuilder = true)
        {
            ObjectBuilderType = objectBuilderType;
            MainBuilder = mainBuilder;
        }
    }

    public class MyEntity
    {
        private readonly Dictionary<Type, MyGroup> m_groups = new Dictionary<Type, MyGroup>();
        private readonly Dictionary<MyContainerDefinition.Component, MyEntityComponent> m_fromDefinition = new Dictionary<MyContainerDefinition.Component, MyEntityComponent>();

        public MyEntity()
        {
            Components = new MyEntityComponentContainer(this);
            Id = MyScene.AllocateId();
        }

        public MyEntityComponentContainer Components { get; }
        public MyEntityComponentContainer Container => Components;
        public EntityId Id { get; internal set; }
        public long EntityId => Id.Value;
        public MyContainerDefinition Definition { get; internal set; }
        public MyDefinitionId? DefinitionId => Definition?.Id;
        public MyScene Scene { get; internal set; }
        public bool InScene { get; internal set; }
        public bool MarkedForClose { get; private set; }
        public bool Closed { get; private set; }
        private bool m_save = true;

        // Whether the world's persistence keeps the entity; switched while in the scene, the scene tells it.
        public bool Save
        {
            get => m_save;
            set
            {
                if (m_save == value)
                    return;
                m_save = value;
                if (InScene && Parent == null)
                    Scene?.OnEntitySaveChanged(this);
            }
        }
        public EntityFlags Flags { get; set; } = EntityFlags.Default;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DisplayNameText => DisplayName ?? Definition?.DisplayNameText;

        public event Action<MyEntity> OnMarkForClose;
        public event Action<MyEntity> OnClosing;
        public event Action<MyEntity> OnClose;

        public MyPositionComponentBase PositionComp => Components.Get<MyPositionComponentBase>() ?? Components.GetOrAdd<MyPositionComponent>();
        // Every entity has a hierarchy (made when first asked for).
        public MyHierarchyComponent Hierarchy => Components.GetOrAdd<MyHierarchyComponent>();
        public MyEntity Parent => Components.Get<MyHierarchyComponent>()?.Parent?.Entity;
        public bool IsTopLevel => Parent == null;
        public CollectionReader<MyStringHash> Tags => Definition?.Tags ?? s_noTags;

        public VRage.Components.Physics.MyPhysicsComponentBase Physics
        {
            get => Components.Get<VRage.Components.Physics.MyPhysicsComponentBase>();
            set
            {
                var old = Physics;
                if (old == value)
                    return;
                if (old != null)
                    Components.Remove(old);
                if (value != null)
                    Components.Add(value);
            }
        }
        public MyRenderComponentBase Render
        {
            get => Components.Get<MyRenderComponentBase>() ?? Components.GetOrAdd<VRage.Components.Entity.Render.MyRenderComponent>();
            set
            {
                var old = Render;
                if (old == value)
                    return;
                if (old != null)
                    Components.Remove(old);
                if (value != null)
                    Components.Add(value);
            }
        }
        public MyModelComponent ModelComp => Components.Get<MyModelComponent>();
        public VRage.Game.Models.MyModel Model => ModelComp?.Model;
        public VRage.Game.Models.MyModel ModelCollision { get; set; }

        public Sandbox.Game.MyInventory GetInventory() => MyEntityInventoryExtensions.GetInventory(this);

        public MatrixD WorldMatrix
        {
            get => PositionComp.WorldMatrix;
            set => PositionComp.SetWorldMatrix(value);
        }

        public Vector3D GetPosition() => PositionComp.GetPosition();

        private static readonly HashSet<MyStringHash> s_noTags = new HashSet<MyStringHash>();

        // Sets up an entity made in code: its name, model and parent.
        public void Init(StringBuilder displayName, string model, MyEntity parent, float? scale)
        {
            DisplayName = displayName?.ToString();
            if (!string.IsNullOrEmpty(model))
                (ModelComp ?? Components.GetOrAdd<MyModelComponent>()).SetModel(VRage.Game.Models.MyModels.GetModel(model));
            parent?.Hierarchy?.AddChild(this);
            if (parent != null && Parent == null)
                parent.Components.GetOrAdd<MyHierarchyComponent>().AddChild(this);
        }

        public void AddDebugRenderComponent(MyDebugRenderComponent component) => Components.Add(component);

        // Tests a line against the entity's model triangles: as models hold no triangles, it meets none (a voxel map meets its content).
        public virtual bool GetIntersectionWithLine(ref LineD line, ref VRage.Game.Models.MyIntersectionResultLineTriangleEx? result, VRage.Game.Models.IntersectionFlags flags = VRage.Game.Models.IntersectionFlags.ALL_TRIANGLES)
        {
            result = null;
            return false;
        }

        public MyEntity GetTopMostParent()
        {
            var entity = this;
            while (entity.Parent != null)
                entity = entity.Parent;
            return entity;
        }

        public T Get<T>() where T : class => Components.Get<T>();

        public bool HasTag(MyStringHash tag) => Definition != null && Definition.Tags.Contains(tag);

        public T GetGroup<T>() where T : MyGroup => (T)GetGroup(typeof(T));
        internal MyGroup GetGroup(Type type) => m_groups.TryGetValue(type, out var group) ? group : null;

        public IEnumerable<MyGroup> GetGroups() => m_groups.Values;

        internal void SetGroup(Type type, MyGroup group)
        {
            if (group == null)
                m_groups.Remove(type);
            else
                m_groups[type] = group;
        }

        // Makes the components the container definition lists (but those the builder, when given, names as having left
        // the entity), adds them in dependency order, and has each read its saved state from builder once it is in place.
        internal void InitFromDefinition(MyContainerDefinition definition, MyObjectBuilder_EntityBase builder)
        {
            Definition = definition;
            var components = new List<MyEntityComponent>();
            var restored = new Dictionary<MyEntityComponent, MyObjectBuilder_EntityComponent>();
            var saved = builder?.ComponentContainer?.Components.ToList() ?? new List<MyObjectBuilder_EntityComponent>();
            var removed = builder?.ComponentContainer?.Removed ?? new List<SerializableDefinitionId>();
            var left = new List<MyEntityComponent>();
            if (definition != null)
                foreach (var entry in definition.Components)
                {
                    var component = MyComponentFactory.CreateInstance(entry.Type, entry.Definition);
                    if (component == null)
                        continue;
                    // One that had left leaves again: the components that depended on it joined while it was there.
                    if (removed.Any(id => (MyDefinitionId)id == entry.DefinitionId))
                    {
                        left.Add(component);
                        continue;
                    }
                    var state = saved.FirstOrDefault(s => s.GetType() == entry.Type && (string.IsNullOrEmpty(entry.Subtype) || string.IsNullOrEmpty(s.SubtypeName) || s.SubtypeName == entry.Subtype));
                    if (state != null)
                    {
                        saved.Remove(state);
                        restored[component] = state;
                    }
                    components.Add(component);
                    m_fromDefinition[entry] = component;
                }
            foreach (var state in saved)
            {
                var component = MyComponentFactory.CreateInstance(state, false);
                if (component != null)
                {
                    components.Add(component);
                    restored[component] = state;
                }
            }
            if (!components.OfType<MyComponentEventBus>().Any() && components.Any(c => c.GetType().GetCustomAttributes(typeof(MyDependencyAttribute), true).Cast<MyDependencyAttribute>().Any(d => d.Dependency == typeof(MyComponentEventBus))))
                components.Add(new MyComponentEventBus());
            components.RemoveAll(c => !MyComponentFactory.HasCriticalDependencies(c, components.Concat(left)));
            if (builder != null)
            {
                if (builder.EntityId != 0)
                    Id = builder.EntityId;
                Name = builder.Name;
            }
            Components.AddRange(components);
            foreach (var component in Components.ToList())
                if (restored.TryGetValue(component, out var state))
                    component.Deserialize(state);
            if (builder?.PositionAndOrientation is MyPositionAndOrientation position)
                PositionComp.SetWorldMatrix(position.GetMatrix());
        }

        // The builder the entity is saved in: a kind of entity that keeps more than its components has its own.
        protected virtual MyObjectBuilder_EntityBase CreateObjectBuilder() => new MyObjectBuilder_EntityBase();

        public MyObjectBuilder_EntityBase GetObjectBuilder(bool copy = false)
        {
            var builder = CreateObjectBuilder();
            builder.EntityId = Id;
            builder.Name = Name;
            builder.PositionAndOrientation = new MyPositionAndOrientation(WorldMatrix);
            builder.EntityDefinitionId = Definition != null ? (SerializableDefinitionId?)Definition.Id : null;
            builder.ComponentContainer = new MyObjectBuilder_ComponentContainer();
            if (Definition != null)
                builder.SubtypeName = Definition.Id.SubtypeName;
            foreach (var component in Components)
                if (component.IsSerialized && component.Serialize(copy) is MyObjectBuilder_EntityComponent state)
                    builder.ComponentContainer.Components.Add(state);
            // Saved (not copied into another entity), a component of its container definition that the entity no longer has
            // (one that left it) is named as removed.
            foreach (var entry in Definition?.Components ?? new List<MyContainerDefinition.Component>())
                if (!copy && (!m_fromDefinition.TryGetValue(entry, out var made) || !Components.Contains(made)))
                    (builder.ComponentContainer.Removed ??= new List<SerializableDefinitionId>()).Add(entry.DefinitionId);
            return builder;
        }

        private static readonly List<MyEntity> s_markedForClose = new List<MyEntity>();
        private bool m_closing;

        // Marks the entity for close; it is closed when the frame's updates end (CloseMarked).
        public void Close()
        {
            if (MarkedForClose)
                return;
            MarkedForClose = true;
            OnMarkForClose?.Invoke(this);
            lock (s_markedForClose)
                s_markedForClose.Add(this);
        }

        // Closes the entities marked for close (and those their closing marks).
        internal static void CloseMarked()
        {
            while (true)
            {
                MyEntity[] marked;
                lock (s_markedForClose)
                {
                    marked = s_markedForClose.ToArray();
                    s_markedForClose.Clear();
                }
                if (marked.Length == 0)
                    return;
                foreach (var entity in marked)
                    entity.CloseNow();
            }
        }

        // The closing itself: out of its parent and scene, its children closed, its components removed.
        internal void CloseNow()
        {
            if (m_closing)
                return;
            m_closing = true;
            if (!MarkedForClose)
            {
                MarkedForClose = true;
                OnMarkForClose?.Invoke(this);
            }
            lock (s_markedForClose)
                s_markedForClose.Remove(this);
            OnClosing?.Invoke(this);
            // Taken before it leaves its parent: an entity the persistence unloads (with its top-most parent) leaves its groups as one they await.
            var unloading = VRage.Session.MySession.Static?.IsUnloading(this) == true;
            if (Hierarchy != null)
                foreach (var child in Hierarchy.Children.ToList())
                    child.Entity?.CloseNow();
            Parent?.Hierarchy.RemoveChild(this);
            Scene?.DeactivateEntity(this);
            foreach (var group in m_groups.ToList())
                if (unloading)
                    Scene?.UnloadFromGroup(group.Key, this);
                else
                    Scene?.SetGroup(group.Key, this, null);
            foreach (var component in Components.Reverse().ToList())
                Components.Remove(component);
            Closed = true;
            OnClose?.Invoke(this);
        }

        public override string ToString() => $"{GetType().Name} {Id} {Definition?.Id}";
    }
}
