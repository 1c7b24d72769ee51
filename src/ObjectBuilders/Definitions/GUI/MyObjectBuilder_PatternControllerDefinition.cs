using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_PatternControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
  }
}
