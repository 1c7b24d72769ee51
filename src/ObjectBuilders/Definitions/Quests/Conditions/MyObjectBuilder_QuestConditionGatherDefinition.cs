/*
 * A gather condition: a definition id, an Amount, an area inventory mode, and
 * HighlightedEnvironmentItem elements with no wrapper. IsEmpty mirrors DefinitionId.IsNull() and
 * is not serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Medieval.Definitions.Quests.Conditions;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.Gather")]
  public class MyObjectBuilder_QuestConditionGatherDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;
    public int Amount;
    /// <summary>
    /// The enum for this mode is declared inside MyQuestConditionGatherDefinition, so this builder
    /// depends on that class.
    /// </summary>
    public MyQuestConditionGatherDefinition.AreaInventoryMode AreaInventory;
    [XmlElement("HighlightedEnvironmentItem")]
    public List<SerializableDefinitionId> HighlightedEnvironmentItems;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
