// Placeholders of part "sesA" for types owned by other parts (signatures as on branch entA); the lead deletes this folder.
using System;

namespace VRage.Components
{
    public delegate void MyTimedUpdate(long deltaMilliseconds);

    public delegate void MyFixedUpdate();

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public class MyDependencyAttribute : Attribute
    {
        public readonly Type Dependency;
        public bool Critical;
        public bool Recursive;

        public MyDependencyAttribute(Type dependency) { Dependency = dependency; }
    }

    public class MyUpdateScheduler
    {
        public static readonly MyUpdateScheduler Static = new MyUpdateScheduler();
        public TimeSpan CurrentUpdateTime { get; private set; }
        public bool ExtendedProfiling { get; set; }
        public void AddFixedUpdate(MyFixedUpdate callback, int? priority = null) { }
        public void RemoveFixedUpdate(MyFixedUpdate callback) { }
        public void AddScheduledCallback(MyTimedUpdate callback, long delayMilliseconds = 0) { }
        public void AddScheduledUpdate(MyTimedUpdate callback, long intervalMilliseconds) { }
        public void RemoveScheduledUpdate(MyTimedUpdate callback) { }
        public void Advance(TimeSpan elapsed) { CurrentUpdateTime += elapsed; }
        public void RegisterAttributed(object target) { }
        public void UnregisterAttributed(object target) { }
    }
}

namespace VRage.Scene
{
    public class MyScene
    {
        public MyScene(string name = null) { }
        public VRage.Components.MyUpdateScheduler Scheduler => VRage.Components.MyUpdateScheduler.Static;
        public void Unload() { }
    }
}

namespace VRage.Game.Entity
{
    public class MyEntity
    {
        public long EntityId { get; set; }
    }
}

namespace VRage.ObjectBuilders
{
    public class MyObjectBuilder_EntityBase : MyObjectBuilder_Base { }
}

namespace VRage.ObjectBuilders.Scene
{
    public class MyObjectBuilder_Scene : MyObjectBuilder_Base { }
}

namespace Sandbox.Definitions
{
    public class MyPlanetGeneratorDefinition : VRage.Game.MyDefinitionBase { }
}
