using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_UniqueEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string Tag;
  }
}
