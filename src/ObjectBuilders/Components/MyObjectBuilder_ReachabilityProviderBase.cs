using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_ReachabilityProviderBase : MyObjectBuilder_Base
  {
  }
}
