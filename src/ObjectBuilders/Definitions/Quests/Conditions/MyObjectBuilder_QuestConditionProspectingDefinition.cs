/*
 * A prospecting condition: an optional waypoint definition id, SupportedVoxelMaterial elements
 * listed with no wrapper, and optional initial and maximum search distances that stay null when
 * omitted.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.Prospecting")]
  public class MyObjectBuilder_QuestConditionProspectingDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public SerializableDefinitionId? WaypointDefinition;
    [XmlElement("SupportedVoxelMaterial")]
    public List<SerializableDefinitionId> SupportedVoxelMaterials;
    public float? InitialSearchDistance;
    public float? MaxSearchDistance;
  }
}
