using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_MedievalCharacterUseComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public int TapDuration;
  }
}
