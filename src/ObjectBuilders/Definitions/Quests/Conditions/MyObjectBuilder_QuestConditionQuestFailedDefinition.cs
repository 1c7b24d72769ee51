/*
 * A parameterless condition, selected in XML by its type name Quest.Conditions.QuestFailed.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.QuestFailed")]
  public class MyObjectBuilder_QuestConditionQuestFailedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
