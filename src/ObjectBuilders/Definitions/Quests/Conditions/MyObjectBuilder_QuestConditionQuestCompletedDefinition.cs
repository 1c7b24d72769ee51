using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  [XmlType("Quest.Conditions.QuestCompleted")]
  public class MyObjectBuilder_QuestConditionQuestCompletedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
