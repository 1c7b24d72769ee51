/*
 * A research lock action that names a definition id. IsEmpty is get-only and computed from that
 * id, so XmlSerializer never writes it.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.LockResearch")]
  public class MyObjectBuilder_QuestActionLockResearchDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public SerializableDefinitionId DefinitionId;

    public bool IsEmpty => DefinitionId.IsNull();
  }
}
