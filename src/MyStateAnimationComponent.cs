/*
 * Starts an attachment animation whenever the entity's state changes to a state that the
 * definition maps to an animation name. Init stores the definition. OnAddedToContainer then
 * subscribes to the state component's StateChanged event, and OnBeforeRemovedFromContainer
 * unsubscribes before the component leaves.
 */
using VRage.Game;
using VRage.Game.Components;
using VRage.Components;
using VRage.Audio;
using ObjectBuilders.Components;
using Medieval.Definitions.Entities;
using Sandbox.Game.EntityComponents;

namespace Medieval
{
    [MyComponent(typeof(MyObjectBuilder_StateAnimationComponent))]
    [MyDependency(typeof(MyAttachmentAnimationComponent), Critical = true)]
    [MyDependency(typeof(MyEntityStateComponent), Critical = true)]
    public class MyStateAnimationComponent : MyEntityComponent
    {
        MyStateAnimationComponentDefinition m_definition;

        [Automatic]
        readonly MyEntityStateComponent m_stateComponent;

        [Automatic]
        readonly MyAttachmentAnimationComponent m_attachmentAnimationComponent;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            m_definition = definition as MyStateAnimationComponentDefinition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // The subscription happens only when the component is added to a container, so state
            // changes before then start no animation.
            m_stateComponent.StateChanged += OnStateChanged;
        }

        public override void OnBeforeRemovedFromContainer()
        {
            // Unsubscribing here stops the state component from calling back into this component
            // after it is removed.
            if (m_stateComponent != null)
                m_stateComponent.StateChanged -= OnStateChanged;

            base.OnBeforeRemovedFromContainer();
        }

        void OnStateChanged(VRage.Utils.MyStringHash oldState, VRage.Utils.MyStringHash newState)
        {
            // A new state with no entry in StateTransitions leaves whatever animation is running
            // untouched.
            if (!m_definition.StateTransitions.ContainsKey(newState))
                return;

            string animationToStart = m_definition.StateTransitions[newState];

            if (m_attachmentAnimationComponent != null)
                m_attachmentAnimationComponent.StartAnimation(VRage.Utils.MyStringHash.GetOrCompute(animationToStart), 1f, 0f);
        }
    }
}
