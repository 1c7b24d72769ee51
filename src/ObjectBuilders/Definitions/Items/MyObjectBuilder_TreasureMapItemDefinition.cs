using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Items
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_TreasureMapItemDefinition : MyObjectBuilder_HandItemDefinition
  {
    public SerializableDefinitionId? LootTable;
    public SerializableDefinitionId? LootContainer;
  }
}
