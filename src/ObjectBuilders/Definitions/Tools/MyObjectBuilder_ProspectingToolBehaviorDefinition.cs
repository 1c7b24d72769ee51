/*
 * Serializable prospecting tool settings: an optional waypoint definition, a list of supported
 * voxel materials and a maximum search distance.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ProspectingToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public SerializableDefinitionId? WaypointDefinition;
    /// <summary>
    /// Items are repeated SupportedVoxelMaterial elements placed directly in the parent, with no
    /// wrapper.
    /// </summary>
    [XmlElement("SupportedVoxelMaterial")]
    public List<SerializableDefinitionId> SupportedVoxelMaterials;
    public float MaxSearchDistance;
  }
}
