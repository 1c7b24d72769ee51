/*
 * A research-unlocked condition naming a definition id. IsEmpty is computed from
 * DefinitionId.IsNull() and is not written to XML.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.ResearchUnlocked")]
  public class MyObjectBuilder_QuestConditionResearchUnlockedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
