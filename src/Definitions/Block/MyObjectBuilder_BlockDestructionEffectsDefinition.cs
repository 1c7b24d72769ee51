/*
 * Serialized form of block destruction effects. It has optional Light and Heavy elements, and each
 * carries SoundEffect and ParticleEffect as XML attributes.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Block
{
    [MyObjectBuilderDefinition, XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_BlockDestructionEffectsDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Null when the element is absent, and the runtime definition then leaves the matching
        /// property null.
        /// </summary>
        public EventData Light = null;
        public EventData Heavy = null;

        public class EventData
        {
            [XmlAttribute]
            public string SoundEffect = null;

            [XmlAttribute]
            public string ParticleEffect = null;
        }
    }
}
