// Stand-in for the engine's VRage.ObjectBuilders.Definitions: the physical model collection's builder, its weighted model ids.
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    public class MyObjectBuilder_PhysicalModelCollectionDefinition : MyObjectBuilder_DefinitionBase
    {
        public struct ModelItem
        {
            [XmlAttribute]
            public string Type;
            [XmlAttribute]
            public string Subtype;
            [XmlAttribute]
            public float Weight;
        }

        [XmlElement("Item")]
        public ModelItem[] Items;
    }
}
