/*
 * An action carrying a quest subtype id and an Enabled flag, which defaults to false when the
 * element is omitted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.SetFailConditionEnabled")]
  public class MyObjectBuilder_QuestActionSetFailConditionEnabledDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string QuestSubtypeId;
    public bool Enabled;
  }
}
