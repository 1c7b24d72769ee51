using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_FloatingObjectDecayComponentDefinition : MyObjectBuilder_SimpleDecayComponentDefinition
  {
  }
}
