/*
 * Serializable settings for a builder tool: an optional hardness flag and two lists that pair a
 * material name with an event name, one for construction and one for deconstruction.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BuilderToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    /// <summary>
    /// Null when the element is absent, which differs from an explicit false.
    /// </summary>
    public bool? HardnessLimited;
    /// <summary>
    /// Each entry is an Event element inside the list's wrapper element.
    /// </summary>
    [XmlArrayItem("Event")]
    public List<MaterialEvent> ConstructionEvents;
    [XmlArrayItem("Event")]
    public List<MaterialEvent> DeconstructionEvents;

    public struct MaterialEvent
    {
      [XmlAttribute]
      public string Material;
      [XmlAttribute]
      public string Event;
    }
  }
}
