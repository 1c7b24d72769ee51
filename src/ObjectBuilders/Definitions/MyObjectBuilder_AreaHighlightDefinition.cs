/*
 * Area highlight settings: an overall alpha, a wall depth, rise and segment count, and a fade
 * start and end.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaHighlightDefinition : MyObjectBuilder_DefinitionBase
  {
    public float Alpha;
    public WallSettingsDef WallSettings;
    public FadeDef Fade;

    /// <summary>
    /// All wall and fade values are XML attributes on the WallSettings and Fade elements.
    /// </summary>
    public struct WallSettingsDef
    {
      [XmlAttribute]
      public float Depth;
      [XmlAttribute]
      public float Rise;
      [XmlAttribute]
      public int SegmentCount;
    }

    public struct FadeDef
    {
      [XmlAttribute]
      public float Start;
      [XmlAttribute]
      public float End;
    }
  }
}
