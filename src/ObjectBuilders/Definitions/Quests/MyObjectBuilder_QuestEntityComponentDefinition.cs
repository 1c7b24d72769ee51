using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_QuestEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string InitialQuest;
    public string HungerQuest;
  }
}
