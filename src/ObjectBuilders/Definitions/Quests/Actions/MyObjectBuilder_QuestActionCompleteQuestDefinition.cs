/*
 * A quest action that names a quest by subtype id. XmlType gives it the XML type name
 * Quest.Actions.CompleteQuest, which XmlSerializer uses as the xsi:type value wherever a
 * base-typed action field holds it.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.CompleteQuest")]
  public class MyObjectBuilder_QuestActionCompleteQuestDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string QuestSubtypeId;
  }
}
