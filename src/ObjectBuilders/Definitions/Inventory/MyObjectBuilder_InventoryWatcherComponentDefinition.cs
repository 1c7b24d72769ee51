/*
 * Component definition that names an inventory to watch and a signpost to display on, with an
 * optional font style.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InventoryWatcherComponentDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public string WatchedInventory;
    public string DisplaySignpost;
    public SignpostFontDef? FontStyle;

    /// <summary>
    /// Font and Size are attributes, while ColorValue is a child element.
    /// </summary>
    public struct SignpostFontDef
    {
      [XmlAttribute]
      public string Font;
      [XmlAttribute]
      public float Size;
      public Color ColorValue;
    }
  }
}
