using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  [XmlType("Quest.Conditions.QuestStarted")]
  public class MyObjectBuilder_QuestConditionQuestStartedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
