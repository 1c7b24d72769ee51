/*
 * A parameterless condition, selected in XML by its type name Quest.Conditions.QuestStarted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.QuestStarted")]
  public class MyObjectBuilder_QuestConditionQuestStartedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
