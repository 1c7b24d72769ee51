using Medieval.ObjectBuilders.Definitions.Components.Block;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using System.Collections.Generic;

namespace Medieval.Definitions.Components.Block
{
    /// <summary>
    /// Baseline buildable block component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_BuildableBlockComponentDefinition))]
    public class MyBuildableBlockComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Collects every event name the block can trigger; rebuilt on each Init.
        /// </summary>
        private HashSet<string> m_events;

        /// <summary>
        /// Destructive action leads to a destroyed event trigger.
        /// </summary>
        public string DestroyedEvent { get; private set; }

        /// <summary>
        /// Deconstruction leads to a deconstructed event trigger.
        /// </summary>
        public string DeconstructedEvent { get; private set; }

        /// <summary>
        /// Functional state leads to a become functional trigger.
        /// </summary>
        public string BecomeFunctionalEvent { get; private set; }

        /// <summary>
        /// Inanimate state leads to a become non-functional trigger.
        /// </summary>
        public string BecomeNonFunctionalEvent { get; private set; }

        /// <summary>
        /// Set of event triggers.
        /// </summary>
        public HashSetReader<string> Events => m_events;

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_BuildableBlockComponentDefinition ob = (MyObjectBuilder_BuildableBlockComponentDefinition)builder;

            DestroyedEvent = ob.DestroyedEvent;
            DeconstructedEvent = ob.DeconstructedEvent;

            BecomeFunctionalEvent = ob.BecomeFunctionalEvent;
            BecomeNonFunctionalEvent = ob.BecomeNonFunctionalEvent;

            // A new set per Init so names from an earlier load do not remain.
            m_events = new HashSet<string>();
            // Null names are skipped; an empty string is still added, and equal names across
            // events collapse into one entry.
            addNonNull(DestroyedEvent);
            addNonNull(DeconstructedEvent);
            addNonNull(BecomeFunctionalEvent);
            addNonNull(BecomeNonFunctionalEvent);
        }

        private void addNonNull(string @event)
        {
            if (@event == null)
                return;
            m_events.Add(@event);
        }
    }
}
