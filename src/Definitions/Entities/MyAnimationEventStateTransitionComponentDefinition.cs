/*
 * Maps animation event names to the state each event switches to, as read from the builder.
 * Lookups return an empty string for events with no mapping.
 */
using System.Collections.Generic;
using ObjectBuilders.Components;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_AnimationEventStateTransitionComponentDefinition))]
    public class MyAnimationEventStateTransitionComponentDefinition : MyEntityComponentDefinition
    {
        public IReadOnlyDictionary<string, string> Transitions => m_transitionsForEvents;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var stateDefinition = builder as MyObjectBuilder_AnimationEventStateTransitionComponentDefinition;
            foreach (var stateChangeEventDefinition in stateDefinition.Events)
            {
                // Skips null or blank event names. A repeated name keeps the last target state
                // listed.
                if (!string.IsNullOrWhiteSpace(stateChangeEventDefinition.Name))
                    m_transitionsForEvents[stateChangeEventDefinition.Name] = stateChangeEventDefinition.TransitionToState;
            }
        }

        /// <summary>
        /// Returns the mapped state name, or an empty string rather than null when the event is
        /// unknown. A null event name throws from the dictionary.
        /// </summary>
        public string GetTransitionForEvent(string eventName)
        {
            if (m_transitionsForEvents.ContainsKey(eventName))
                return m_transitionsForEvents[eventName];
            return string.Empty;
        }

        /// <summary>
        /// Uses the default comparer, so event names match case-sensitively.
        /// </summary>
        private readonly Dictionary<string, string> m_transitionsForEvents = new Dictionary<string, string>();
    }
}
