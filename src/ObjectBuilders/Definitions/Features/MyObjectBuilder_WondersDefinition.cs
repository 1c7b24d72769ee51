/*
 * A visual definition that holds a list of wonders, each pairing a name with a texture.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Features
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WondersDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    /// <summary>
    /// Written as a Wonders element wrapping one Wonder element per entry; each entry's two fields
    /// are XML attributes.
    /// </summary>
    [XmlArrayItem("Wonder")]
    public List<Wonder> Wonders;

    public struct Wonder
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string Texture;
    }
  }
}
