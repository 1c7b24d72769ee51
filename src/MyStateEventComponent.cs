/*
 * Turns entity state changes into named events on the entity's component event bus. The object
 * builder carries no data of its own. The component subscribes to the state component's
 * StateChanged while it is in the scene. On each change, the server looks up the new state in the
 * definition's StateEvents map and invokes the mapped event name. HasEvent lets callers ask
 * whether this component can raise a given event.
 */
using System.Xml.Serialization;
using Medieval.Definitions.Entities;
using ObjectBuilders.Components;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRage.Game;

namespace Medieval
{
    // Definition => MyStateEventComponentDefinition
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_StateEventComponent : MyObjectBuilder_EntityComponent
    {
        public MyObjectBuilder_StateEventComponent() : base()
        {
        }
    }

    [MyComponent(typeof(MyObjectBuilder_StateEventComponent))]
    [MyDependency(typeof(MyEntityStateComponent), Critical = true)]
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    public class MyStateEventComponent : MyEntityComponent, IMyComponentEventProvider
    {
        MyStateEventComponentDefinition m_definition;

        [Automatic]
        readonly MyEntityStateComponent m_stateComponent;
        [Automatic]
        readonly MyComponentEventBus m_eventBus;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyStateEventComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (m_stateComponent != null)
            {
                m_stateComponent.StateChanged += OnEntityStateChanged;
            }
        }

        public override void OnRemovedFromScene()
        {
            if (m_stateComponent != null)
            {
                m_stateComponent.StateChanged -= OnEntityStateChanged;
            }

            base.OnRemovedFromScene();
        }

        private void OnEntityStateChanged(MyStringHash oldState, MyStringHash newState)
        {
            // Only the server raises the event, a state with no mapping raises nothing, and the
            // old state is ignored.
            if(Sync.IsServer
                && m_definition.StateEvents.TryGetValue(newState, out var eventName))
            {
                m_eventBus?.Invoke(eventName);
            }
        }

        /// <summary>
        /// Scans the map's values linearly with exact string comparison, so the result is true if
        /// any state maps to the name.
        /// </summary>
        public bool HasEvent(string eventName)
        {
            foreach(var pair in m_definition.StateEvents)
            {
                if(pair.Value == eventName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
