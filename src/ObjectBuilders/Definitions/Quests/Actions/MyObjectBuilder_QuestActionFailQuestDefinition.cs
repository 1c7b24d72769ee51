/*
 * A fail-quest action that names its target quest by subtype id, under the XML type name
 * Quest.Actions.FailQuest.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.FailQuest")]
  public class MyObjectBuilder_QuestActionFailQuestDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string QuestSubtypeId;
  }
}
