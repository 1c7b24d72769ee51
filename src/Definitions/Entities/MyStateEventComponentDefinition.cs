/*
 * Declares both the XML object builder and the definition built from it. The builder reads each
 * Event element's State and Event attributes. The definition turns them into a map from hashed
 * state name to event name, cleared on each Init.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_StateEventComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        /// <summary>
        /// Both fields start as empty strings, so a missing attribute gives an empty string instead
        /// of null.
        /// </summary>
        public class StateEventDefinition
        {
            [XmlAttribute("State")]
            public string State = string.Empty;
            [XmlAttribute("Event")]
            public string Event = string.Empty;
        }

        /// <summary>
        /// Each Event element sits directly under the component element, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Event")]
        public StateEventDefinition[] Events;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_StateEventComponentDefinition))]
    public class MyStateEventComponentDefinition : MyEntityComponentDefinition
    {
        public IReadOnlyDictionary<MyStringHash, string> StateEvents => m_stateEvents;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var def = builder as MyObjectBuilder_StateEventComponentDefinition;
            m_stateEvents.Clear();

            // With no Event elements the array stays null and the map stays empty.
            if (def.Events != null)
            {
                foreach (var e in def.Events)
                {
                    // A repeated state keeps the event listed last.
                    m_stateEvents[MyStringHash.GetOrCompute(e.State)] = e.Event;
                }
            }
        }

        private Dictionary<MyStringHash, string> m_stateEvents = new Dictionary<MyStringHash, string>();
    }
}
