/*
 * A consume condition with a definition id and an Amount that is zero when omitted. IsEmpty
 * mirrors DefinitionId.IsNull() and is not serialized.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.Consume")]
  public class MyObjectBuilder_QuestConditionConsumeDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;
    public int Amount;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
