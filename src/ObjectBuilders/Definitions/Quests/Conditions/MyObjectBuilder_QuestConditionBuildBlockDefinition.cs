/*
 * A build-block condition with a target definition id, an Amount, and AllowedBlock elements listed
 * directly with no wrapper. IsEmpty reflects DefinitionId.IsNull() and is never serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.BuildBlock")]
  public class MyObjectBuilder_QuestConditionBuildBlockDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;
    [XmlElement("AllowedBlock")]
    public List<SerializableDefinitionId> AllowedBlocks;
    public int Amount;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
