/*
 * Planet map layer with an array of thresholds, each pairing a block count with a sprite name,
 * both written as XML attributes.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaDevelopmentLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    /// <summary>
    /// Null when the Thresholds element is absent; each entry is a Threshold item.
    /// </summary>
    [XmlArrayItem("Threshold")]
    public DevelopmentThreshold[] Thresholds;

    [XmlType("AreaDevelopmentThreshold")]
    public class DevelopmentThreshold
    {
      [XmlAttribute]
      public int BlockCount;
      [XmlAttribute]
      public string Sprite;
    }
  }
}
