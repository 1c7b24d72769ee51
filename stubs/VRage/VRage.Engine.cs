// Stand-in for the engine's VRage.Engine: engine systems (classes marked [SystemAttribute], found in the loaded assemblies, given default parameters, started with their attributed updates registered and shut down) and the core that holds the update scheduler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Components;

namespace VRage.Engine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SystemAttribute : Attribute
    {
        public readonly string Name;

        public SystemAttribute(string name) { Name = name; }
    }

    public abstract class EngineSystem
    {
        public bool Started { get; private set; }

        internal abstract void InitDefault();

        protected virtual void Start() { Started = true; }

        protected virtual void Shutdown() { Started = false; }

        internal void CallStart() => Start();

        internal void CallShutdown() => Shutdown();
    }

    public abstract class EngineSystem<TParameters> : EngineSystem where TParameters : class, new()
    {
        public abstract void Init(TParameters configuration);

        internal override void InitDefault() => Init(new TParameters());
    }

    // The engine systems of the loaded assemblies: created, initialised and started together, shut down in reverse order.
    public static class MyEngineSystems
    {
        private static readonly List<EngineSystem> s_systems = new List<EngineSystem>();

        public static IReadOnlyList<EngineSystem> Systems => s_systems;

        public static T Get<T>() where T : EngineSystem => s_systems.OfType<T>().FirstOrDefault();

        public static void Start()
        {
            if (s_systems.Count > 0)
                return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => !t.IsAbstract && typeof(EngineSystem).IsAssignableFrom(t) && t.IsDefined(typeof(SystemAttribute), false)).OrderBy(t => t.FullName))
                    s_systems.Add((EngineSystem)Activator.CreateInstance(type, true));
            }
            foreach (var system in s_systems)
            {
                system.InitDefault();
                system.CallStart();
                MyUpdateScheduler.Static.RegisterAttributed(system);
            }
        }

        public static void Shutdown()
        {
            for (int i = s_systems.Count - 1; i >= 0; i--)
            {
                MyUpdateScheduler.Static.UnregisterAttributed(s_systems[i]);
                s_systems[i].CallShutdown();
            }
            s_systems.Clear();
        }
    }

    public class VRageCore
    {
        public class UpdateSystem
        {
            public MyUpdateScheduler Scheduler => MyUpdateScheduler.Static;
        }

        public static VRageCore Instance { get; } = new VRageCore();

        public UpdateSystem Update { get; } = new UpdateSystem();
    }
}
