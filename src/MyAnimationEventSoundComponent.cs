/*
 * Plays a one-off sound at the entity's position whenever one of the event names listed in its
 * definition is raised on the entity's container. Handlers are hooked when the component enters
 * the scene and unhooked when it leaves, both over the same event list.
 */
using Medieval.Definitions.Entities;
using ObjectBuilders.Components;
using System;
using System.Xml.Serialization;
using Sandbox.Engine.Utils;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.ObjectBuilders;

namespace Medieval
{
    [MyComponent(typeof(MyObjectBuilder_AnimationEventSoundComponent))]
    [Obsolete]
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    public class MyAnimationEventSoundComponent : MyEntityComponent
    {
        MyAnimationEventSoundComponentDefinition m_definition;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyAnimationEventSoundComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if(m_definition != null
                && m_definition.Events != null)
            {
                foreach(var eventName in m_definition.Events)
                {
                    Container.HookEvent(eventName, OnEventTriggered);
                }
            }
        }

        public override void OnRemovedFromScene()
        {
            if (m_definition != null
                && m_definition.Events != null)
            {
                foreach (var eventName in m_definition.Events)
                {
                    Container.UnHookEvent(eventName, OnEventTriggered);
                }
            }

            base.OnRemovedFromScene();
        }

        void OnEventTriggered(string eventName)
        {
            // Listed events that have no sound mapped in the definition play nothing.
            var sound = m_definition.GetSoundForEvent(eventName);
            if(sound == null)
            {
                return;
            }

            // Uses the entity's position at the moment the event fires, at a fixed volume of 1.0.
            MyAudioComponent.Instance.TryPlayOneOffSound(sound.CueId, Entity.PositionComp.GetPosition(), 1.0f);
        }
    }
}
