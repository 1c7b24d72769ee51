using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  [XmlType("Quest.Actions.FlagTutorialCompleted")]
  public class MyObjectBuilder_QuestActionFlagTutorialCompletedDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
  }
}
