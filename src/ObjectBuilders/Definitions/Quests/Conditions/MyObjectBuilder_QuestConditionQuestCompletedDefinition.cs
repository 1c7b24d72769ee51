/*
 * A parameterless condition, selected in XML by its type name Quest.Conditions.QuestCompleted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.QuestCompleted")]
  public class MyObjectBuilder_QuestConditionQuestCompletedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
