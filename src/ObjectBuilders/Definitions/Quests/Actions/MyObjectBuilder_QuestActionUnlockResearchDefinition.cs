/*
 * A research unlock action that names a definition id. IsEmpty mirrors DefinitionId.IsNull() and,
 * because it is get-only, is not written to XML.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.UnlockResearch")]
  public class MyObjectBuilder_QuestActionUnlockResearchDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
