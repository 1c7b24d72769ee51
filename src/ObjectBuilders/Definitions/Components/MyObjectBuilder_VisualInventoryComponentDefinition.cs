/*
 * Visual inventory component definition. It maps inventory slots to attachment points with
 * optional entity overrides, and it lists facade names as Facade items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_VisualInventoryComponentDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    [XmlArrayItem("Mapping")]
    public List<Mapping> Mappings;
    [XmlArrayItem("Facade")]
    public List<string> Facades;

    /// <summary>
    /// The XmlType name keeps this nested struct from clashing, in XML type naming, with other
    /// types named Mapping.
    /// </summary>
    [XmlType("VisualInventoryMapping")]
    public struct Mapping
    {
      [XmlAttribute]
      public string Inventory;
      [XmlAttribute]
      public int Slot;
      [XmlAttribute]
      public string AttachmentPoint;
      [XmlAttribute]
      public bool OverrideDefaultEntity;
      /// <summary>
      /// Nullable, so a mapping may name no entity definition.
      /// </summary>
      public SerializableDefinitionId? Entity;
    }
  }
}
