/*
 * An action pairing a quest subtype id with an Enabled flag (false when omitted), under the type
 * name Quest.Actions.SetSuccessConditionEnabled.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.SetSuccessConditionEnabled")]
  public class MyObjectBuilder_QuestActionSetSuccessConditionEnabledDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string QuestSubtypeId;
    public bool Enabled;
  }
}
