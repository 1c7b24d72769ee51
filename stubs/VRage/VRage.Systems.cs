// Stand-in for the engine's VRage.Systems: the update session component, which hands its calls to the game's update scheduler.
using System;
using VRage.Components;
using VRage.Session;

namespace VRage.Systems
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyUpdateComponent : MySessionComponent
    {
        private static MyUpdateComponent s_static;

        public static MyUpdateComponent Static => s_static ??= new MyUpdateComponent();

        private MyUpdateScheduler Scheduler => MyUpdateScheduler.Static;

        public MyUpdateComponent() { s_static = this; }

        public void AddForUpdate(MyTimedUpdate callback, long intervalMilliseconds = 0) => Scheduler.AddScheduledUpdate(callback, intervalMilliseconds);
        public void RemoveFromUpdate(MyTimedUpdate callback) => Scheduler.RemoveScheduledUpdate(callback);
        public void Schedule(MyTimedUpdate callback, long delayMilliseconds = 0) => Scheduler.AddScheduledCallback(callback, delayMilliseconds);
        public new void AddFixedUpdate(MyFixedUpdate callback, int? priority = null) => Scheduler.AddFixedUpdate(callback, priority);
        public new void RemoveFixedUpdate(MyFixedUpdate callback) => Scheduler.RemoveFixedUpdate(callback);
    }
}
