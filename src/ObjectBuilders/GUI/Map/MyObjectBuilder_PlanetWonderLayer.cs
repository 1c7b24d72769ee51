using System.Xml.Serialization;
using ObjectBuilders.GUI.Map;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_PlanetWonderLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
  }
}
