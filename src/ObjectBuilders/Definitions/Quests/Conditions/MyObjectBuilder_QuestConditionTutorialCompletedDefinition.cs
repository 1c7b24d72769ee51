/*
 * A parameterless condition, selected in XML only by its type name
 * Quest.Conditions.TutorialCompleted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.TutorialCompleted")]
  public class MyObjectBuilder_QuestConditionTutorialCompletedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
