// Stand-in for the engine's VRage.Components: component dependency and update attributes, the component event bus (made from its builder), the update scheduler that runs fixed updates and timed callbacks as the clock advances, plain render (a render object while in the scene), attachment animation, terrain provider and effect components (the animation and effect components made from their builders), and per-type debug draw switches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Game;
using VRage.Game.Components;
using VRage.Logging;
using VRageMath;

namespace VRage.Components
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public class MyDependencyAttribute : Attribute
    {
        public readonly Type Dependency;
        public bool Critical;
        public bool Recursive;

        public MyDependencyAttribute(Type dependency) { Dependency = dependency; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class MyForwardDependencyAttribute : Attribute
    {
        public readonly Type Dependency;

        public MyForwardDependencyAttribute(Type dependency) { Dependency = dependency; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AutomaticAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UpdateAttribute : Attribute
    {
        public readonly long Interval;
        public readonly bool Start;

        public UpdateAttribute(long interval, bool start = true) { Interval = interval; Start = start; }
        public UpdateAttribute(bool start = true) { Start = start; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class FixedUpdateAttribute : Attribute
    {
        public readonly bool Start;
        public readonly int Priority;

        public FixedUpdateAttribute(bool start = true, int priority = 0, bool commitWrite = true) { Start = start; Priority = priority; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class UpdateAfterAttribute : Attribute
    {
        public readonly Type Type;

        public UpdateAfterAttribute(Type type) { Type = type; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class UpdateBeforeAttribute : Attribute
    {
        public readonly Type Type;

        public UpdateBeforeAttribute(Type type) { Type = type; }
    }

    public interface IComponent
    {
    }

    public interface IComponentDebugDraw
    {
        void DebugDraw();
    }

    public static class MyComponentDebugDrawExtensions
    {
        public static bool IsDebugDrawEnabled(this IComponentDebugDraw component) => false;
    }

    public interface IUpdatableComponent
    {
    }

    public interface IMyComponentEventProvider
    {
        bool HasEvent(string eventName);
    }

    public class MyObjectBuilder_ComponentEventBus : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_ComponentEventBus))]
    public class MyComponentEventBus : MyEntityComponent
    {
        private readonly Dictionary<string, List<Action<string>>> m_listeners = new Dictionary<string, List<Action<string>>>();

        public void Invoke(string eventName, bool isUniversal = true)
        {
            if (eventName == null || !m_listeners.TryGetValue(eventName, out var list))
                return;
            foreach (var listener in list.ToArray())
                listener(eventName);
        }

        public void AddListener(string eventName, Action<string> listener)
        {
            if (!m_listeners.TryGetValue(eventName, out var list))
                m_listeners[eventName] = list = new List<Action<string>>();
            list.Add(listener);
        }

        public bool TryAddListener(string eventName, Action<string> listener)
        {
            if (Container == null || !Container.OfType<IMyComponentEventProvider>().Any(p => p.HasEvent(eventName)))
                return false;
            AddListener(eventName, listener);
            return true;
        }

        public void RemoveListener(string eventName, Action<string> listener)
        {
            if (m_listeners.TryGetValue(eventName, out var list))
                list.Remove(listener);
        }
    }

    public static class MyComponentEventBusExtensions
    {
        public static void HookEvent(this MyEntityComponentContainer container, string eventName, Action<string> listener)
            => container.Get<MyComponentEventBus>()?.AddListener(eventName, listener);

        public static void UnHookEvent(this MyEntityComponentContainer container, string eventName, Action<string> listener)
            => container.Get<MyComponentEventBus>()?.RemoveListener(eventName, listener);
    }

    public static class MyComponentLogExtensions
    {
        public static NamedLogger GetLogger(this object owner, MyDefinitionBase definition = null)
            => new NamedLogger(definition == null ? owner?.GetType().Name : owner?.GetType().Name + " " + definition.Id);
    }

    public class MyRenderComponentBase : MyEntityComponent
    {
        public bool Visible { get; set; } = true;
        public bool CastShadows { get; set; } = true;
        public uint[] RenderObjectIDs { get; } = { uint.MaxValue };

        public uint GetRenderObjectID() => RenderObjectIDs[0];

        // The entity has a render object while it is in the scene.
        public override void OnAddedToScene() => RenderObjectIDs[0] = VRageRender.MyRenderProxy.CreateRenderEntity();

        public override void OnRemovedFromScene() => VRageRender.MyRenderProxy.RemoveRenderObject(ref RenderObjectIDs[0]);

        /// <summary>
        /// In this stub this only records the visibility flag and ignores forceRemove; in the
        /// engine it also adds or removes the entity's render objects.
        /// </summary>
        public void UpdateRenderObject(bool visible, bool forceRemove = false) => Visible = visible;
        public float Dithering { get; private set; }

        public void UpdateDithering(float dithering = 0f, bool force = false) => Dithering = dithering;

        public VRageMath.Color? HighlightColor { get; private set; }
        public float HighlightThickness { get; private set; }

        public void Highlight(VRageMath.Color color, float thickness)
        {
            HighlightColor = color;
            HighlightThickness = thickness;
        }
    }

    public delegate void MyTimedUpdate(long deltaMilliseconds);

    public delegate void MyFixedUpdate();

    public sealed class MyUpdatePriorityManager
    {
        public static readonly MyUpdatePriorityManager Instance = new MyUpdatePriorityManager();

        private readonly Dictionary<Type, int> m_priorities = new Dictionary<Type, int>();

        public int GetPriority(Type type)
        {
            lock (m_priorities)
                return Priority(type, new HashSet<Type>());
        }

        private int Priority(Type type, HashSet<Type> visiting)
        {
            if (m_priorities.TryGetValue(type, out var known))
                return known;
            if (!visiting.Add(type))
                return 0;
            var priority = 0;
            foreach (UpdateAfterAttribute after in type.GetCustomAttributes(typeof(UpdateAfterAttribute), true))
                priority = Math.Max(priority, Priority(after.Type, visiting) + 1);
            foreach (UpdateBeforeAttribute before in type.GetCustomAttributes(typeof(UpdateBeforeAttribute), true))
                priority = Math.Min(priority, Priority(before.Type, visiting) - 1);
            visiting.Remove(type);
            return m_priorities[type] = priority;
        }
    }

    // The game's update clock. The session drives it: Advance(elapsed) runs one step per 1/60 s of game time;
    // each step runs the fixed updates (by priority, then order of adding) and then the timed callbacks that are due.
    public class MyUpdateScheduler
    {
        public static readonly TimeSpan FixedStep = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        public static readonly MyUpdateScheduler Static = new MyUpdateScheduler();

        public void PrintFixedUpdatesToLog() { }

        private sealed class Fixed
        {
            public MyFixedUpdate Callback;
            public int Priority;
            public long Order;
            public bool Removed;
        }

        private sealed class Timed
        {
            public MyTimedUpdate Callback;
            public TimeSpan Due;
            public TimeSpan Last;
            public long Interval;
            public bool Repeat;
            public long Order;
            public bool Removed;
        }

        private readonly List<Fixed> m_fixed = new List<Fixed>();
        private readonly List<Timed> m_timed = new List<Timed>();
        private TimeSpan m_pending;
        private long m_order;

        public TimeSpan CurrentUpdateTime { get; private set; }
        public bool ExtendedProfiling { get; set; }

        public void AddFixedUpdate(MyFixedUpdate callback, int? priority = null)
        {
            RemoveFixedUpdate(callback);
            m_fixed.Add(new Fixed { Callback = callback, Priority = priority ?? 0, Order = m_order++ });
        }

        // Drops every update and callback but the engine systems', as the session that owns the clock ends.
        public void Clear()
        {
            foreach (var entry in m_fixed.Where(e => !(e.Callback.Target is VRage.Engine.EngineSystem)))
                entry.Removed = true;
            foreach (var entry in m_timed.Where(e => !(e.Callback.Target is VRage.Engine.EngineSystem)))
                entry.Removed = true;
            m_fixed.RemoveAll(e => e.Removed);
            m_timed.RemoveAll(e => e.Removed);
        }

        public void RemoveFixedUpdate(MyFixedUpdate callback)
        {
            foreach (var entry in m_fixed)
                if (entry.Callback == callback)
                    entry.Removed = true;
            m_fixed.RemoveAll(e => e.Removed);
        }

        public void AddScheduledCallback(MyTimedUpdate callback, long delayMilliseconds = 0) => Add(callback, delayMilliseconds, false);

        public void AddScheduledCallback(MyTimedUpdate callback, TimeSpan delay) => Add(callback, (long)delay.TotalMilliseconds, false);

        public void AddScheduledUpdate(MyTimedUpdate callback, long intervalMilliseconds) => Add(callback, intervalMilliseconds, true);

        public void RemoveScheduledUpdate(MyTimedUpdate callback)
        {
            foreach (var entry in m_timed)
                if (entry.Callback == callback)
                    entry.Removed = true;
            m_timed.RemoveAll(e => e.Removed);
        }

        private void Add(MyTimedUpdate callback, long milliseconds, bool repeat)
        {
            RemoveScheduledUpdate(callback);
            m_timed.Add(new Timed
            {
                Callback = callback,
                Due = CurrentUpdateTime + TimeSpan.FromMilliseconds(Math.Max(0, milliseconds)),
                Last = CurrentUpdateTime,
                Interval = milliseconds,
                Repeat = repeat,
                Order = m_order++,
            });
        }

        public void Advance(TimeSpan elapsed)
        {
            m_pending += elapsed;
            while (m_pending >= FixedStep)
            {
                m_pending -= FixedStep;
                Tick();
            }
        }

        public void Tick()
        {
            CurrentUpdateTime += FixedStep;
            foreach (var entry in m_fixed.OrderBy(e => e.Priority).ThenBy(e => e.Order).ToList())
                if (!entry.Removed)
                    entry.Callback();
            foreach (var entry in m_timed.Where(e => e.Due <= CurrentUpdateTime).OrderBy(e => e.Due).ThenBy(e => e.Order).ToList())
            {
                if (entry.Removed)
                    continue;
                var delta = (long)(CurrentUpdateTime - entry.Last).TotalMilliseconds;
                entry.Last = CurrentUpdateTime;
                if (entry.Repeat)
                    entry.Due = CurrentUpdateTime + TimeSpan.FromMilliseconds(Math.Max(1, entry.Interval));
                else
                    entry.Removed = true;
                entry.Callback(delta);
            }
            m_timed.RemoveAll(e => e.Removed);
        }

        // Registers the [Update]/[FixedUpdate] methods of target marked to start by themselves.
        public void RegisterAttributed(object target)
        {
            foreach (var (method, update, fixedUpdate) in AttributedMethods(target.GetType()))
            {
                if (update != null && update.Start)
                    AddScheduledUpdate((MyTimedUpdate)Delegate.CreateDelegate(typeof(MyTimedUpdate), target, method), update.Interval);
                if (fixedUpdate != null && fixedUpdate.Start)
                    AddFixedUpdate((MyFixedUpdate)Delegate.CreateDelegate(typeof(MyFixedUpdate), target, method), fixedUpdate.Priority);
            }
        }

        public void UnregisterAttributed(object target)
        {
            foreach (var (method, update, fixedUpdate) in AttributedMethods(target.GetType()))
            {
                if (update != null)
                    RemoveScheduledUpdate((MyTimedUpdate)Delegate.CreateDelegate(typeof(MyTimedUpdate), target, method));
                if (fixedUpdate != null)
                    RemoveFixedUpdate((MyFixedUpdate)Delegate.CreateDelegate(typeof(MyFixedUpdate), target, method));
            }
        }

        private static readonly Dictionary<Type, List<(MethodInfo, UpdateAttribute, FixedUpdateAttribute)>> s_methods = new Dictionary<Type, List<(MethodInfo, UpdateAttribute, FixedUpdateAttribute)>>();

        private static List<(MethodInfo, UpdateAttribute, FixedUpdateAttribute)> AttributedMethods(Type type)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue(type, out var list))
                    return list;
                list = new List<(MethodInfo, UpdateAttribute, FixedUpdateAttribute)>();
                for (var t = type; t != null; t = t.BaseType)
                    foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var update = method.GetCustomAttribute<UpdateAttribute>();
                        var fixedUpdate = method.GetCustomAttribute<FixedUpdateAttribute>();
                        var parameters = method.GetParameters();
                        if (update != null && !(parameters.Length == 1 && parameters[0].ParameterType == typeof(long)))
                            update = null;
                        if (fixedUpdate != null && parameters.Length != 0)
                            fixedUpdate = null;
                        if ((update != null || fixedUpdate != null) && method.ReturnType == typeof(void) && !list.Any(m => m.Item1.GetBaseDefinition() == method.GetBaseDefinition()))
                            list.Add((method, update, fixedUpdate));
                    }
                return s_methods[type] = list;
            }
        }
    }
}

namespace VRage.Components
{
    using VRage.Utils;

    public class MyObjectBuilder_AttachmentAnimationComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    // Plays named animations of attached models: it keeps the animation playing, its speed and start time.
    [VRage.Game.Components.MyComponent(typeof(MyObjectBuilder_AttachmentAnimationComponent))]
    public class MyAttachmentAnimationComponent : MyEntityComponent
    {
        public MyStringHash ActiveAnimation { get; private set; }
        public float PlaybackSpeed { get; private set; }
        public float StartTime { get; private set; }

        public void StartAnimation(MyStringHash animation, float playbackSpeed, float time)
        {
            ActiveAnimation = animation;
            PlaybackSpeed = playbackSpeed;
            StartTime = time;
        }

        public void SetPlaybackSpeed(float playbackSpeed) => PlaybackSpeed = playbackSpeed;

        public void StopAnimation()
        {
            ActiveAnimation = MyStringHash.NullOrEmpty;
            PlaybackSpeed = 0f;
        }
    }

    // Tells what terrain an entity (or one of its bones) stands on: with nothing simulated, none.
    public class MyEntityTerrainProviderComponent : MyEntityComponent
    {
        public struct HitCache
        {
            public VRage.Game.Entity.MyEntity LastHitEntity;
            public Vector3D LastHitPosition;
            public Vector3 LastTerrainNormal;
            public MyDefinitionId? LastMaterial;
        }

        private readonly Dictionary<int, HitCache> m_hits = new Dictionary<int, HitCache>();

        public void SetTerrainHitInfo(int boneIndex, HitCache hit) => m_hits[boneIndex] = hit;

        public HitCache? GetTerrainHitInfo(int boneIndex, Vector3 position) => m_hits.TryGetValue(boneIndex, out var hit) ? hit : (HitCache?)null;

        public MyDefinitionId? GetMaterial(int boneIndex, Vector3 position) => GetTerrainHitInfo(boneIndex, position)?.LastMaterial;
    }

    // The effects (sounds, particles) of an entity: it keeps their volume; nothing plays.
    public class MyObjectBuilder_EntityFXComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_EntityFXComponent))]
    public class MyEntityFXComponent : MyEntityComponent
    {
        public float VolumeMultiplier { get; set; } = 1f;
    }

    // A component that draws its entity's debug information; nothing is drawn.
    public class MyDebugRenderComponent : MyEntityComponent
    {
        public MyDebugRenderComponent(VRage.Game.Entity.MyEntity entity) { }
    }

    // Marks the physics step in the update order.
    public sealed class MyPhysicsUpdateProxy
    {
    }

    public static class DebugDraw<T>
    {
        public static bool Enabled;
    }
}
