/*
 * Maps named actions to definition ids for quick equipping. Entries appear as repeated
 * ActionMapping elements with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuickEquipComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlElement("ActionMapping")]
    public List<ActionMappingEntry> ActionMapping;

    /// <summary>
    /// In each entry, Action is an attribute and Id is a child element.
    /// </summary>
    public struct ActionMappingEntry
    {
      [XmlAttribute]
      public string Action;
      public SerializableDefinitionId Id;
    }
  }
}
