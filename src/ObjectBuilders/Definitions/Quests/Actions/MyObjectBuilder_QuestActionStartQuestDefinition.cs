/*
 * A start-quest action that names a quest subtype id and is read under the XML type name
 * Quest.Actions.StartQuest.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.StartQuest")]
  public class MyObjectBuilder_QuestActionStartQuestDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string QuestSubtypeId;
  }
}
