using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Block
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_GeneratedBlockDefinition : MyObjectBuilder_BuildableBlockDefinition
  {
    public string GeneratedBlockTag;
  }
}
