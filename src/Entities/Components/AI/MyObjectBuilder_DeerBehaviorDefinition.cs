/*
 * Serialized deer behavior definition. Each Food element becomes a FoodEntry, which
 * MyDeerBehaviorDefinition.Init turns into a food table entry.
 */
namespace Medieval.Entities.Components.AI
{
    using System.Xml.Serialization;
    using VRage.ObjectBuilders;
    using VRage.ObjectBuilders.Definitions;

    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    [MyObjectBuilderDefinition(null)]
    public class MyObjectBuilder_DeerBehaviorDefinition : MyObjectBuilder_AnimalBehaviorDefinition
    {
        public struct FoodEntry
        { 
            [XmlAttribute]
            public string Type;
            [XmlAttribute]
            public string Subtype;
            [XmlAttribute]
            public float Value;
        }
        /// <summary>
        /// Entries appear as repeated Food elements with no wrapping element.
        /// </summary>
        [XmlElement("Food")]
        public FoodEntry[] Entries;

        public string AlertEvent;
        public string EatEvent;
        public string BarkEvent;
    }
}
