// Stand-in for the engine's VRage.Engine: engine systems (named by [SystemAttribute], given their parameters, started and shut down) and the core that holds the update scheduler.
using System;
using VRage.Components;

namespace VRage.Engine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SystemAttribute : Attribute
    {
        public readonly string Name;

        public SystemAttribute(string name) { Name = name; }
    }

    public abstract class EngineSystem<TParameters> where TParameters : class, new()
    {
        public bool Started { get; private set; }

        public abstract void Init(TParameters configuration);

        protected virtual void Start() { Started = true; }

        protected virtual void Shutdown() { Started = false; }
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
