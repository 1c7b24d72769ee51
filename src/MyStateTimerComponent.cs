using System;
using VRage.Game;
using VRage.Game.Components;
using VRage.Audio;
using ObjectBuilders.Components;
using Medieval.Definitions.Entities;
using Sandbox.Game.EntityComponents;
using VRage.Components;
using VRage.Engine;
using VRage.Session;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval
{
    [MyComponent(typeof(MyObjectBuilder_StateTimerComponent))]
    [MyDependency(typeof(MyEntityStateComponent), Critical = true)]
    public class MyStateTimerComponent : MyEntityComponent
    {
        // Definition for entity type
        MyStateTimerComponentDefinition m_definition;

        // State machine
        [Automatic]
        readonly MyEntityStateComponent m_stateComponent;

        // State transition scheduling
        TimeSpan m_triggerAt;
        VRage.Utils.MyStringHash m_targetState;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyStateTimerComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Subscribed on scene add and unsubscribed on scene removal, so an entity outside the
            // scene schedules no timers.
            if (m_stateComponent != null)
                m_stateComponent.StateChanged += OnEntityStateChanged;
            // Resumes a timer restored by Deserialize. The delay is the time still left, measured
            // on the current clock.
            if(m_targetState != VRage.Utils.MyStringHash.NullOrEmpty)
                AddScheduledCallback(Update, m_triggerAt - MySession.Static.ElapsedGameTime);
        }

        public override void OnRemovedFromScene()
        {
            if (m_stateComponent != null)
                m_stateComponent.StateChanged -= OnEntityStateChanged;

            base.OnRemovedFromScene();
        }

        /// <summary>
        /// Serialized so that a pending timer survives a save and load.
        /// </summary>
        public override bool IsSerialized => true;

        // Restore saved state
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            MyObjectBuilder_StateTimerComponent timerBuilder = builder as MyObjectBuilder_StateTimerComponent;
            // IF a trigger was stored
            if (string.IsNullOrWhiteSpace(timerBuilder.TargetState))
                return;
            // Estimate the new triggerAt time in case the info is old
            m_triggerAt = MySession.Static.ElapsedGameTime + TimeSpan.FromTicks(timerBuilder.RemainingTime);
            // Store the target state
            m_targetState = VRage.Utils.MyStringHash.GetOrCompute(timerBuilder.TargetState);
        }

        // Save current state
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_EntityComponent builder = base.Serialize(copy);
            MyObjectBuilder_StateTimerComponent timerBuilder = builder as MyObjectBuilder_StateTimerComponent;
            // IF a trigger has been scheduled
            if (m_targetState != VRage.Utils.MyStringHash.NullOrEmpty)
            {
                // Saved as time left rather than as the absolute trigger time, so it can be
                // rebased on the clock at load. Example: a trigger at 100 s with the clock at 90 s
                // saves 10 s, in ticks.
                timerBuilder.RemainingTime = (m_triggerAt - MySession.Static.ElapsedGameTime).Ticks;
                timerBuilder.TargetState = m_targetState.String;
            }
            return builder;
        }

        // Schedule trigger after the state has changed
        void OnEntityStateChanged(VRage.Utils.MyStringHash oldState, VRage.Utils.MyStringHash newState)
        {
            // Any state change cancels the pending timer first, so only the timer of the current
            // state can fire. States without a timer leave nothing pending.
            RemoveScheduledUpdate(Update);
            m_targetState = VRage.Utils.MyStringHash.NullOrEmpty;
            if (!m_definition.StateTimers.TryGetValue(newState, out MyStateTimerComponentDefinition.StateTimer trigger))
                return;
            m_targetState = trigger.To;
            m_triggerAt = MySession.Static.ElapsedGameTime + trigger.Delay;
            AddScheduledCallback(Update, trigger.Delay);
        }

        // Actually change the state
        [Update(false)]
        void Update(long deltaMs)
        {
            var targetState = m_targetState;
            // An empty target means no timer is pending, which Serialize and OnAddedToScene both
            // check. Cleared before the transition, whose state change may schedule the next timer.
            m_targetState = VRage.Utils.MyStringHash.NullOrEmpty;
            m_triggerAt = TimeSpan.FromTicks(0);
            if (m_stateComponent != null)
                m_stateComponent.TransitionTo(targetState);
        }
    }
}
