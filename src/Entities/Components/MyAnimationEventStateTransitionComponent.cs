/*
 * Turns animation events into entity state changes. When added to a container it hooks every event
 * name listed in its definition's transitions. When one fires, it looks up the target state and
 * tells the required state component to move there. The hooks are removed before the component
 * leaves the container.
 */
using Medieval.Definitions.Entities;
using ObjectBuilders.Components;
using Sandbox.Game.EntityComponents;
using System.Collections.Generic;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Utils;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_AnimationEventStateTransitionComponent))]
    [MyDependency(typeof(MyEntityStateComponent), Critical = true)]
    public class MyAnimationEventStateTransitionComponent : MyEntityComponent
    {
        private MyAnimationEventStateTransitionComponentDefinition m_definition;

        /// <summary>
        /// Filled by the component system from the critical dependency declared above.
        /// </summary>
        [Automatic]
        private readonly MyEntityStateComponent m_stateComponent;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyAnimationEventStateTransitionComponentDefinition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            foreach (KeyValuePair<string, string> pair in m_definition.Transitions)
                Container.HookEvent(pair.Key, OnAnimationEventTriggered);
        }
        public override void OnBeforeRemovedFromContainer()
        {
            foreach (KeyValuePair<string, string> pair in m_definition.Transitions)
                Container.UnHookEvent(pair.Key, OnAnimationEventTriggered);

            base.OnBeforeRemovedFromContainer();
        }

        private void OnAnimationEventTriggered(string eventName)
        {
            string transition = m_definition.GetTransitionForEvent(eventName);
            // Events with no mapped state, or a blank one, change nothing.
            if (string.IsNullOrWhiteSpace(transition))
                return;
            m_stateComponent.TransitionTo(MyStringHash.GetOrCompute(transition));
        }
    }
}
