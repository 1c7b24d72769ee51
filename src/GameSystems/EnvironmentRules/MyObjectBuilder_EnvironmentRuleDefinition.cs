/*
 * The XML form of an environment rule, read by the rule definition's Init. Nullable members stay
 * null when their element is missing, which marks that filter as unused. Music, ambience and
 * result entries appear as repeated elements.
 */
using System.Xml.Serialization;
using Medieval.GameSystems.Factions;
using VRage.Components.Session;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRageMath;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;

namespace Medieval.GameSystems.EnvironmentRules
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_EnvironmentRuleDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// A track cue with an urgency. A missing TransitionDuration makes the definition fall back
        /// to two seconds.
        /// </summary>
        public struct SerializableSound
        {
            [XmlAttribute]
            public int Urgency;

            [XmlAttribute]
            public string Track;

            public TimeDefinition? TransitionDuration;
        }

        public struct Result
        {
            [XmlAttribute]
            public int Urgency;

            [XmlAttribute]
            public string Type;

            [XmlAttribute]
            public string Subtype;
        }

        public SerializableDefinitionId? Planet;
        public SerializableDefinitionId? Biome;

        public SerializableRange? Latitude;
        public SerializableRange? Longitude;
        public SerializableRange? Altitude;
        public SerializableRange? HeightRatio;
        public SerializableRange? DistanceToSurface;

        public TimesOfDay? TimeOfDay;
        public Season? Season;
        /// <summary>
        /// CombatState names separated by '|', such as "Light|Heavy".
        /// </summary>
        public string Combat;
        public bool? ClaimedArea;

        public bool? Underground;
        public bool? Inside;

        /// <summary>
        /// Each repeated Music element adds one entry, and Ambience and Result elements work the
        /// same way.
        /// </summary>
        [XmlElement("Music")]
        public SerializableSound[] MusicTracks;

        [XmlElement("Ambience")]
        public SerializableSound[] AmbienceTracks;

        [XmlElement("Result")]
        public Result[] Results;
    }
}
