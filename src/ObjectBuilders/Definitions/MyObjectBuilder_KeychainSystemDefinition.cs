using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_KeychainSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public int ListsPerPlayer = 3;
  }
}
