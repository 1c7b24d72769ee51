/*
 * Item facade definition: a tag, model and physical material, an optional offset and rotation, tag
 * matches, visibility and blacklist flags, and event remappings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Items
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ItemFacadeDefinition : MyObjectBuilder_DefinitionBase
  {
    public string Tag;
    public string Model;
    public string PhysicalMaterial;
    public Vector3D? Offset;
    public Vector3? Rotation;
    [XmlElement("Match")]
    public List<DefinitionTagId> Matches;
    public bool? Visible;
    public bool? Blacklist;
    [XmlElement("FacadeEvent")]
    public List<FacadeEvent> FacadeEvents;

    /// <summary>
    /// Maps a caught event name to a raised event name; both are attributes of a repeated
    /// FacadeEvent element.
    /// </summary>
    public struct FacadeEvent
    {
      [XmlAttribute]
      public string CaughtEvent;
      [XmlAttribute]
      public string RaisedEvent;
    }
  }
}
