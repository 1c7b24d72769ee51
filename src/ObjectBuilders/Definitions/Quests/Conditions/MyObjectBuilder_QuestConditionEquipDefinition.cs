/*
 * An equip condition naming a definition id, plus AllowedItem elements listed directly under the
 * condition with no wrapper. IsEmpty is derived from DefinitionId.IsNull() and is not serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.Equip")]
  public class MyObjectBuilder_QuestConditionEquipDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;
    [XmlElement("AllowedItem")]
    public List<SerializableDefinitionId> AllowedItems;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
