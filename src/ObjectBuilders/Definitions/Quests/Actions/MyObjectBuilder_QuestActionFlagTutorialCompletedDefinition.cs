/*
 * An action with no parameters beyond the inherited Weight, so its XML type name alone selects it.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.FlagTutorialCompleted")]
  public class MyObjectBuilder_QuestActionFlagTutorialCompletedDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
  }
}
