using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  [XmlType("Quest.Conditions.QuestFailed")]
  public class MyObjectBuilder_QuestConditionQuestFailedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
