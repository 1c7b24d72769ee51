/*
 * Compass definition built on one texture. It has crop rectangles for the top, bottom, background,
 * arrow and marker pieces, a sliced crop and padding for the shadow, text and layout sizes, and a
 * display style per tag.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CompassDefinition : MyObjectBuilder_DefinitionBase
  {
    public string Texture;
    public Rectangle TopCrop;
    public Rectangle BottomCrop;
    public Rectangle BackgroundCrop;
    public Rectangle ArrowCrop;
    public Rectangle MarkerCrop;
    public SliceCrop ShadowCrop;
    public PaddingDef ShadowPadding;
    public float FontSize;
    public float VerticalOffset;
    public float VisibleRange;
    public float Width;
    public float Padding;
    [XmlArrayItem("Style")]
    public TagStyle[] TagStyles;

    /// <summary>
    /// A crop rectangle plus Left and Right integer values, all serialized as attributes.
    /// </summary>
    public struct SliceCrop
    {
      [XmlAttribute]
      public int X;
      [XmlAttribute]
      public int Y;
      [XmlAttribute]
      public int Width;
      [XmlAttribute]
      public int Height;
      [XmlAttribute]
      public int Left;
      [XmlAttribute]
      public int Right;
    }

    public struct PaddingDef
    {
      [XmlAttribute]
      public float Left;
      [XmlAttribute]
      public float Top;
      [XmlAttribute]
      public float Right;
      [XmlAttribute]
      public float Bottom;
    }

    /// <summary>
    /// Each Style element in the TagStyles wrapper maps a tag to a MyCompassWaypointStyle, with a
    /// character limit and an ellipsis flag.
    /// </summary>
    [XmlType("CompassTagStyle")]
    public class TagStyle
    {
      [XmlAttribute]
      public string Tag;
      [XmlAttribute]
      public MyCompassWaypointStyle Style;
      [XmlAttribute]
      public int MaxCharacters;
      [XmlAttribute]
      public bool Ellipsis;
    }
  }
}
