// Stand-in for the engine's VRage.Game.Components: entity components and their container (added in dependency order, [Automatic] fields filled, life-cycle calls), components made from definitions by [MyComponent] (each initialised, with no definition where its builder names none), the position, hierarchy (made from its builder too; a closing child is let go without a parent change) and model components (the entity's box is its model's), and the animation controller that keeps its variables and calls back on their change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace VRage.Game.Components
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MyComponentAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;

        public MyComponentAttribute(Type objectBuilderType = null) { ObjectBuilderType = objectBuilderType; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MyDefinitionRequiredAttribute : Attribute
    {
        public readonly Type DefinitionType;

        public MyDefinitionRequiredAttribute(Type definitionType = null) { DefinitionType = definitionType; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyComponentBuilderAttribute : Attribute
    {
    }

    public abstract class MyComponentBase<TContainer>
    {
        public TContainer Container { get; internal set; }
    }

    public abstract class MyEntityComponent : MyComponentBase<MyEntityComponentContainer>
    {
        public static readonly NamedLogger Log = new NamedLogger("Components");

        private bool m_updatesRegistered;

        public MyEntity Entity => Container?.Entity;
        public MyScene Scene => Entity?.Scene;
        public MyEntityComponentDefinition Definition { get; private set; }
        public MyDefinitionId DefinitionId => Definition?.Id ?? default;
        public virtual MyStringHash SubtypeId => Definition?.Id.SubtypeId ?? MyStringHash.NullOrEmpty;
        public virtual string DebugName => GetType().Name;
        public virtual bool IsSerialized => false;
        public virtual string ComponentTypeDebugString => GetType().Name;
        public EntityComponentId Id => new EntityComponentId(Entity?.Id ?? EntityId.Null, GetType().Name, SubtypeId);

        protected MyUpdateScheduler Scheduler => MyUpdateScheduler.Static;

        public virtual void Init(MyEntityComponentDefinition definition) { Definition = definition; }

        public virtual void OnAddedToContainer() { }
        public virtual void OnBeforeRemovedFromContainer() { }
        public virtual void OnAddedToScene() { }
        public virtual void OnRemovedFromScene() { }
        public virtual void DebugDraw() { }

        public virtual void Deserialize(MyObjectBuilder_EntityComponent builder) { }

        public virtual MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builderType = MyComponentFactory.GetBuilderType(GetType());
            if (builderType == null || builderType.IsAbstract)
                return null;
            var builder = (MyObjectBuilder_EntityComponent)Activator.CreateInstance(builderType);
            if (Definition != null)
                builder.SubtypeName = Definition.Id.SubtypeName;
            return builder;
        }

        public T GetGroup<T>() where T : MyGroup => Entity?.GetGroup<T>();

        public VRage.Components.Entity.MyCoroutine StartCoroutine(IEnumerator routine) =>
            Container?.Get<VRage.Components.Entity.MyCoroutineComponent>()?.StartCoroutine(routine) ?? new VRage.Components.Entity.MyCoroutine(null);

        public void StopCoroutine(VRage.Components.Entity.MyCoroutine coroutine) => Container?.Get<VRage.Components.Entity.MyCoroutineComponent>()?.StopCoroutine(coroutine);

        public void AddScheduledCallback(MyTimedUpdate callback, long delayMilliseconds = 0) => Scheduler.AddScheduledCallback(callback, delayMilliseconds);
        public void AddScheduledCallback(MyTimedUpdate callback, TimeSpan delay) => Scheduler.AddScheduledCallback(callback, delay);
        public void AddScheduledUpdate(MyTimedUpdate callback, long intervalMilliseconds) => Scheduler.AddScheduledUpdate(callback, intervalMilliseconds);
        public void RemoveScheduledUpdate(MyTimedUpdate callback) => Scheduler.RemoveScheduledUpdate(callback);
        public void AddFixedUpdate(MyFixedUpdate callback, int? priority = null) => Scheduler.AddFixedUpdate(callback, priority);
        public void RemoveFixedUpdate(MyFixedUpdate callback) => Scheduler.RemoveFixedUpdate(callback);

        internal void AddedToScene()
        {
            OnAddedToScene();
            if (!m_updatesRegistered)
            {
                m_updatesRegistered = true;
                Scheduler.RegisterAttributed(this);
            }
        }

        internal void RemovedFromScene()
        {
            if (m_updatesRegistered)
            {
                m_updatesRegistered = false;
                Scheduler.UnregisterAttributed(this);
            }
            OnRemovedFromScene();
        }

        public override string ToString() => DebugName;
    }

    public abstract class MyMultiComponent : MyEntityComponent
    {
    }

    public class MyEntityComponentContainer : IEnumerable<MyEntityComponent>
    {
        private readonly List<MyEntityComponent> m_components = new List<MyEntityComponent>();

        public readonly MyEntity Entity;

        public event Action<MyEntityComponent> ComponentAdded;
        public event Action<MyEntityComponent> ComponentRemoved;

        public MyEntityComponentContainer(MyEntity entity) { Entity = entity; }

        public int Count => m_components.Count;

        public T Get<T>() where T : class
        {
            foreach (var component in m_components)
                if (component is T t)
                    return t;
            return null;
        }

        public T Get<T>(MyStringHash subtypeId) where T : class
        {
            foreach (var component in m_components)
                if (component is T t && component.SubtypeId == subtypeId)
                    return t;
            return null;
        }

        public MyEntityComponent Get(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGet<T>(out T component) where T : class => (component = Get<T>()) != null;

        public bool TryGet<T>(MyStringHash subtypeId, out T component) where T : class => (component = Get<T>(subtypeId)) != null;

        public IEnumerable<T> GetComponents<T>() where T : class => m_components.OfType<T>().ToList();

        public bool Contains<T>() where T : class => Get<T>() != null;

        public bool Contains(Type type) => Get(type) != null;

        public bool Contains(MyEntityComponent component) => m_components.Contains(component);

        public T GetOrAdd<T>() where T : MyEntityComponent, new()
        {
            var component = Get<T>();
            if (component == null)
                Add(component = new T());
            return component;
        }

        public T Add<T>(T component) where T : MyEntityComponent
        {
            AddRange(new MyEntityComponent[] { component });
            return component;
        }

        // Adds in dependency order ([MyDependency], [MyForwardDependency]); [Automatic] fields are filled before
        // any OnAddedToContainer, and the added components enter the scene when the entity is in it.
        public void AddRange(IEnumerable<MyEntityComponent> components)
        {
            var added = MyComponentFactory.DependencyOrder(components.Where(c => c != null && !m_components.Contains(c)).ToList());
            foreach (var component in added)
            {
                component.Container = this;
                m_components.Add(component);
            }
            foreach (var component in m_components)
                MyComponentFactory.FillAutomatic(component, this);
            foreach (var component in added)
            {
                component.OnAddedToContainer();
                ComponentAdded?.Invoke(component);
            }
            if (Entity != null && Entity.InScene)
                foreach (var component in added)
                    component.AddedToScene();
        }

        public bool Remove(MyEntityComponent component)
        {
            if (!m_components.Contains(component))
                return false;
            if (Entity != null && Entity.InScene)
                component.RemovedFromScene();
            component.OnBeforeRemovedFromContainer();
            m_components.Remove(component);
            foreach (var other in m_components)
                MyComponentFactory.FillAutomatic(other, this);
            ComponentRemoved?.Invoke(component);
            component.Container = null;
            return true;
        }

        public bool RemoveFirst<T>() where T : MyEntityComponent => Remove<T>();

        public bool Remove<T>() where T : MyEntityComponent
        {
            var component = Get<T>();
            return component != null && Remove(component);
        }

        internal void OnAddedToScene()
        {
            foreach (var component in m_components.ToList())
                component.AddedToScene();
        }

        internal void OnRemovedFromScene()
        {
            foreach (var component in Enumerable.Reverse(m_components.ToList()))
                component.RemovedFromScene();
        }

        public IEnumerator<MyEntityComponent> GetEnumerator() => m_components.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Finds component classes by [MyComponent(typeof(builder))] in the loaded assemblies and makes them from definitions.
    public static class MyComponentFactory
    {
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<Type, Type> s_componentByBuilder = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, Type> s_builderByComponent = new Dictionary<Type, Type>();

        private static void Scan()
        {
            lock (s_scanned)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !s_scanned.Add(assembly))
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                    {
                        if (!typeof(MyEntityComponent).IsAssignableFrom(type))
                            continue;
                        var attribute = type.GetCustomAttribute<MyComponentAttribute>(false);
                        if (attribute?.ObjectBuilderType == null)
                            continue;
                        s_componentByBuilder[attribute.ObjectBuilderType] = type;
                        s_builderByComponent[type] = attribute.ObjectBuilderType;
                    }
                }
        }

        public static Type GetComponentType(Type builderType)
        {
            Scan();
            lock (s_scanned)
                for (var type = builderType; type != null; type = type.BaseType)
                    if (s_componentByBuilder.TryGetValue(type, out var component))
                        return component;
            return null;
        }

        public static Type GetBuilderType(Type componentType)
        {
            Scan();
            lock (s_scanned)
                for (var type = componentType; type != null; type = type.BaseType)
                    if (s_builderByComponent.TryGetValue(type, out var builder))
                        return builder;
            return null;
        }

        public static MyEntityComponent CreateInstance(Type builderType, MyEntityComponentDefinition definition = null)
        {
            var type = GetComponentType(builderType);
            if (type == null || type.IsAbstract)
            {
                MyEntityComponent.Log.Error($"No component class for builder {builderType?.Name}.");
                return null;
            }
            var required = type.GetCustomAttribute<MyDefinitionRequiredAttribute>(true);
            if (definition == null && required != null)
            {
                MyEntityComponent.Log.Error($"Component {type.Name} needs a definition.");
                return null;
            }
            var component = (MyEntityComponent)Activator.CreateInstance(type, true);
            component.Init(definition);
            return component;
        }

        // The component reads its state from builder at once, or (deserialize false) once its entity has it in place.
        public static MyEntityComponent CreateInstance(MyObjectBuilder_EntityComponent builder, bool deserialize = true)
        {
            var definition = string.IsNullOrEmpty(builder.SubtypeName) ? null
                : MyDefinitionManager.Get<MyEntityComponentDefinition>(new MyDefinitionId(builder.GetType(), builder.SubtypeName), false);
            var component = CreateInstance(builder.GetType(), definition);
            if (deserialize)
                component?.Deserialize(builder);
            return component;
        }

        internal static List<MyEntityComponent> DependencyOrder(List<MyEntityComponent> components)
        {
            var after = components.ToDictionary(c => c, c => new List<MyEntityComponent>());
            foreach (var component in components)
            {
                foreach (MyDependencyAttribute dependency in component.GetType().GetCustomAttributes(typeof(MyDependencyAttribute), true))
                    foreach (var other in components)
                        if (other != component && dependency.Dependency.IsInstanceOfType(other))
                            after[component].Add(other);
                foreach (MyForwardDependencyAttribute dependency in component.GetType().GetCustomAttributes(typeof(MyForwardDependencyAttribute), true))
                    foreach (var other in components)
                        if (other != component && dependency.Dependency.IsInstanceOfType(other))
                            after[other].Add(component);
            }
            var order = new List<MyEntityComponent>();
            var state = new Dictionary<MyEntityComponent, bool>();
            void Visit(MyEntityComponent component)
            {
                if (state.ContainsKey(component))
                    return;
                state[component] = false;
                foreach (var other in after[component])
                    Visit(other);
                state[component] = true;
                order.Add(component);
            }
            foreach (var component in components)
                Visit(component);
            return order;
        }

        internal static bool HasCriticalDependencies(MyEntityComponent component, IEnumerable<MyEntityComponent> siblings)
        {
            foreach (MyDependencyAttribute dependency in component.GetType().GetCustomAttributes(typeof(MyDependencyAttribute), true))
                if (dependency.Critical && !siblings.Any(s => s != component && dependency.Dependency.IsInstanceOfType(s)))
                {
                    MyEntityComponent.Log.Error($"Component {component.GetType().Name} misses its critical dependency {dependency.Dependency.Name}.");
                    return false;
                }
            return true;
        }

        internal static void FillAutomatic(MyEntityComponent component, MyEntityComponentContainer container)
        {
            for (var type = component.GetType(); type != null && type != typeof(MyEntityComponent); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsDefined(typeof(AutomaticAttribute), true))
                        field.SetValue(component, container.FirstOrDefault(c => c != component && field.FieldType.IsInstanceOfType(c)));
        }
    }

    // Names one component of one entity: the entity, the component class and its subtype.
    public struct EntityComponentId : IEquatable<EntityComponentId>
    {
        public EntityId EntityId;
        public string ComponentType;
        public MyStringHash Subtype;

        public EntityComponentId(EntityId entityId, string componentType, MyStringHash subtype)
        {
            EntityId = entityId;
            ComponentType = componentType;
            Subtype = subtype;
        }

        public bool Equals(EntityComponentId other) => EntityId == other.EntityId && ComponentType == other.ComponentType && Subtype == other.Subtype;
        public override bool Equals(object obj) => obj is EntityComponentId other && Equals(other);
        public override int GetHashCode() => EntityId.GetHashCode() ^ (ComponentType?.GetHashCode() ?? 0) ^ Subtype.GetHashCode();
        public override string ToString() => $"{EntityId}/{ComponentType}/{Subtype}";
    }

    public class MyPositionComponentBase : MyEntityComponent
    {
        private MatrixD m_localMatrix = MatrixD.Identity;
        private MatrixD m_worldMatrix = MatrixD.Identity;
        // An entity without a model still fills a small box around its position (the world persistence places it by its box).
        private BoundingBox m_localAABB = new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f));

        public event Action<MyPositionComponentBase> OnPositionChanged;
        public event Action<MyPositionComponentBase> OnLocalAABBChanged;
        public event Action<MyPositionComponentBase> Resized
        {
            add => OnLocalAABBChanged += value;
            remove => OnLocalAABBChanged -= value;
        }

        public MatrixD WorldMatrix
        {
            get => m_worldMatrix;
            set => SetWorldMatrix(value);
        }

        public MatrixD LocalMatrix
        {
            get => m_localMatrix;
            set
            {
                m_localMatrix = value;
                var parent = Entity?.Parent;
                SetWorldMatrix(parent != null ? value * parent.PositionComp.WorldMatrix : value);
            }
        }

        public MatrixD WorldMatrixInvScaled => MatrixD.Invert(m_worldMatrix);
        public MatrixD WorldMatrixNormalizedInv => MatrixD.Invert(MatrixD.Normalize(m_worldMatrix));

        public BoundingBox LocalAABB
        {
            get => m_localAABB;
            set
            {
                m_localAABB = value;
                OnLocalAABBChanged?.Invoke(this);
            }
        }

        public BoundingSphere LocalVolume => BoundingSphere.CreateFromBoundingBox(m_localAABB);
        public BoundingBoxD WorldAABB => ((BoundingBoxD)m_localAABB).TransformFast(ref m_worldMatrix);
        public BoundingSphereD WorldVolume => BoundingSphereD.CreateFromBoundingBox(WorldAABB);

        public Vector3D GetPosition() => m_worldMatrix.Translation;

        public void SetPosition(Vector3D position)
        {
            var matrix = m_worldMatrix;
            matrix.Translation = position;
            SetWorldMatrix(matrix);
        }

        public virtual void SetWorldMatrix(MatrixD worldMatrix, object source = null, bool updateChildren = true)
        {
            m_worldMatrix = worldMatrix;
            var parent = Entity?.Parent;
            m_localMatrix = parent != null ? worldMatrix * MatrixD.Invert(parent.PositionComp.WorldMatrix) : worldMatrix;
            OnPositionChanged?.Invoke(this);
            if (updateChildren && Entity?.Hierarchy != null)
                foreach (var child in Entity.Hierarchy.Children)
                    child.Entity?.PositionComp.SetWorldMatrix(child.Entity.PositionComp.LocalMatrix * worldMatrix, this);
        }
    }

    public class MyPositionComponent : MyPositionComponentBase
    {
        public static bool SynchronizationEnabled = true;

    }

    public class MyObjectBuilder_HierarchyComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_HierarchyComponent))]
    public class MyHierarchyComponent : MyEntityComponent
    {
        private readonly List<MyHierarchyComponent> m_children = new List<MyHierarchyComponent>();

        public MyHierarchyComponent Parent { get; private set; }
        public IReadOnlyList<MyHierarchyComponent> Children => m_children;
        public int ChildCount => m_children.Count;

        public event Action<MyHierarchyComponent, MyHierarchyComponent, MyHierarchyComponent> ParentChanged;

        public event Action<MyHierarchyComponent> OnChildAdded;
        public event Action<MyHierarchyComponent> OnChildRemoved;

        /// <summary>
        /// In this stub preserveWorldPos and insertIntoSceneIfNeeded are ignored, so the child's
        /// matrices are left as they are and the child is never put into a scene. In the engine,
        /// preserveWorldPos keeps the child's world position under its new parent.
        /// insertIntoSceneIfNeeded there adds the child to the scene when the new parent is in one
        /// and the child is not.
        /// </summary>
        public void AddChild(MyEntity child, bool preserveWorldPos = false, bool insertIntoSceneIfNeeded = true)
        {
            var hierarchy = child.Hierarchy ?? child.Components.GetOrAdd<MyHierarchyComponent>();
            var old = hierarchy.Parent;
            // Moved from another parent, its parent changes once: from that one to this.
            if (old != null && old.m_children.Remove(hierarchy))
                old.OnChildRemoved?.Invoke(hierarchy);
            hierarchy.Parent = this;
            m_children.Add(hierarchy);
            OnChildAdded?.Invoke(hierarchy);
            hierarchy.ParentChanged?.Invoke(hierarchy, old, this);
        }

        public void RemoveChild(MyEntity child, bool preserveWorldPos = false)
        {
            var hierarchy = child.Hierarchy;
            if (hierarchy == null || !m_children.Remove(hierarchy))
                return;
            hierarchy.Parent = null;
            OnChildRemoved?.Invoke(hierarchy);
            if (!child.MarkedForClose)
                hierarchy.ParentChanged?.Invoke(hierarchy, this, null);
        }

        // Adds the children (all the way down) whose bounds meet the query to result.
        public void QueryBounds(ref BoundingBoxD box, List<MyEntity> result)
        {
            foreach (var child in m_children)
            {
                var entity = child.Entity;
                if (entity == null || box.Contains(entity.PositionComp.WorldAABB) == ContainmentType.Disjoint)
                    continue;
                result.Add(entity);
                child.QueryBounds(ref box, result);
            }
        }

        public void QuerySphere(ref BoundingSphereD sphere, List<MyEntity> result)
        {
            foreach (var child in m_children)
            {
                var entity = child.Entity;
                if (entity == null || sphere.Contains(entity.PositionComp.WorldAABB) == ContainmentType.Disjoint)
                    continue;
                result.Add(entity);
                child.QuerySphere(ref sphere, result);
            }
        }

        public void QueryLine(ref LineD line, List<MyLineSegmentOverlapResult<MyEntity>> result)
        {
            foreach (var child in m_children)
            {
                var entity = child.Entity;
                if (entity == null)
                    continue;
                var box = entity.PositionComp.WorldAABB;
                var ray = new RayD(line.From, line.Direction);
                var distance = box.Intersects(ray);
                if (distance == null || distance.Value > line.Length)
                    continue;
                result.Add(new MyLineSegmentOverlapResult<MyEntity> { Distance = distance.Value, Element = entity });
                child.QueryLine(ref line, result);
            }
        }
    }
}

namespace VRage.Game.Components
{
    using VRage.Components.Entity.Animations;
    using VRage.Game.Models;

    [MyComponent(typeof(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_ModelComponent))]
    public class MyModelComponent : MyEntityComponent
    {
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            if (definition is VRage.Definitions.Components.Entity.MyModelComponentDefinition model)
                SetModel(model.Model);
        }

        public struct ModelChangedArgs
        {
            public MyModel OldModel;
            public MyModel NewModel;
        }

        public event Action<ModelChangedArgs> ModelChanged;

        public MyModel Model { get; private set; }
        public VRageMath.Vector3 ColorMask { get; private set; }

        public void SetModel(string assetName) => SetModel(MyModels.GetModel(assetName));

        public void SetModel(MyModel model)
        {
            var args = new ModelChangedArgs { OldModel = Model, NewModel = model };
            Model = model;
            FitBox();
            ModelChanged?.Invoke(args);
        }

        public void SetColorMask(VRageMath.Vector3 colorMask) => ColorMask = colorMask;

        public void RaiseModelChanged(MyModel oldModel)
        {
            FitBox();
            ModelChanged?.Invoke(new ModelChangedArgs { OldModel = oldModel, NewModel = Model });
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            FitBox();
        }

        // The entity's box is its model's (a model without data has no box and leaves the entity's as it is).
        private void FitBox()
        {
            if (Entity != null && Model != null && Model.BoundingBox.Min != Model.BoundingBox.Max)
                Entity.PositionComp.LocalAABB = Model.BoundingBox;
        }
    }

    public delegate void MyAnimationVariableChanged(MyAnimationControllerComponent component, MyStringId key, float oldValue, float newValue);

    // The animation variables of an entity; setting one calls the callbacks registered for it.
    public class MyAnimationVariableStorage
    {
        private readonly MyAnimationControllerComponent m_owner;
        private readonly Dictionary<MyStringId, float> m_values = new Dictionary<MyStringId, float>();

        internal MyAnimationVariableStorage(MyAnimationControllerComponent owner) { m_owner = owner; }

        public bool GetValue(MyStringId key, out float value) => m_values.TryGetValue(key, out value);

        public void SetValue(MyStringId key, float value)
        {
            m_values.TryGetValue(key, out var old);
            m_values[key] = value;
            if (old != value)
                m_owner.Callbacks.Invoke(key, old, value);
        }
    }

    public class MyAnimationCallbacks
    {
        private readonly MyAnimationControllerComponent m_owner;
        private readonly Dictionary<MyStringId, MyAnimationVariableChanged> m_callbacks = new Dictionary<MyStringId, MyAnimationVariableChanged>();

        internal MyAnimationCallbacks(MyAnimationControllerComponent owner) { m_owner = owner; }

        public void RegisterCallback(MyStringId key, MyAnimationVariableChanged callback)
        {
            m_callbacks.TryGetValue(key, out var existing);
            m_callbacks[key] = existing + callback;
        }

        public void UnregisterCallback(MyStringId key, MyAnimationVariableChanged callback)
        {
            if (m_callbacks.TryGetValue(key, out var existing))
                m_callbacks[key] = existing - callback;
        }

        public void UnregisterCallback(MyAnimationVariableChanged callback)
        {
            foreach (var key in new List<MyStringId>(m_callbacks.Keys))
                m_callbacks[key] -= callback;
        }

        internal void Invoke(MyStringId key, float oldValue, float newValue)
        {
            if (m_callbacks.TryGetValue(key, out var callback))
                callback?.Invoke(m_owner, key, oldValue, newValue);
        }
    }

    public class MyObjectBuilder_AnimationControllerComponent : MyObjectBuilder_EntityComponent
    {
    }

    // Keeps the animation variables and the actions triggered; nothing is animated.
    [MyComponent(typeof(MyObjectBuilder_AnimationControllerComponent))]
    public class MyAnimationControllerComponent : MyEntityComponent
    {
        // Marks the point of the update order where inverse kinematics runs, after the animation itself.
        public sealed class AnimIkUpdateProxy
        {
        }

        public MyAnimationControllerComponent()
        {
            Variables = new MyAnimationVariableStorage(this);
            Callbacks = new MyAnimationCallbacks(this);
        }

        public MyAnimationVariableStorage Variables { get; }
        public MyAnimationCallbacks Callbacks { get; }
        public IMyAnimationDynamicOffset DynamicOffset { get; set; }

        public event Action<MyStringId> ActionTriggered;

        public void TriggerAction(MyStringId action) => ActionTriggered?.Invoke(action);
    }

    public static class MyAnimationControllerExt
    {
        // Triggers the action here; in a single-player game there is no one else to tell.
        public static void TriggerActionSynced(this MyAnimationControllerComponent controller, MyStringId action) => controller?.TriggerAction(action);

        public static void TriggerActionSynced(this MyAnimationControllerComponent controller, string action) => controller?.TriggerAction(MyStringId.GetOrCompute(action));
    }
}
