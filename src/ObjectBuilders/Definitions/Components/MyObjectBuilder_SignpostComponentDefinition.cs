/*
 * Signpost component definition. It gives the target material with integer width and height, plus
 * optional rectangles for the icon and the text area.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SignpostComponentDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public SignpostMaterial Material;
    /// <summary>
    /// Read from an IconArea element, so the XML name differs from the field name; it stays null
    /// when absent.
    /// </summary>
    [XmlElement("IconArea")]
    public SignpostElement? Icon;
    public SignpostElement? Text;

    public struct SignpostMaterial
    {
      [XmlAttribute]
      public string Target;
      [XmlAttribute]
      public int Width;
      [XmlAttribute]
      public int Height;
    }

    /// <summary>
    /// Integer rectangle with X, Y, Width and Height, all stored as XML attributes.
    /// </summary>
    public struct SignpostElement
    {
      [XmlAttribute]
      public int X;
      [XmlAttribute]
      public int Y;
      [XmlAttribute]
      public int Width;
      [XmlAttribute]
      public int Height;
    }
  }
}
