using System.Xml.Serialization;
using ObjectBuilders.Definitions.GUI;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_SignpostIconControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
  }
}
