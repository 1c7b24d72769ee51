/*
 * Map background settings: whether a heightmap is drawn, a tint and a light direction, a
 * resolution, colors for biome or material features, and a sprite sheet. Sprites are listed once
 * by name and size, and separate rules place them by height or by biome. Fields marked XmlIgnore
 * never come from XML. They keep their defaults after loading until code fills them in.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalMapBackgroundComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public bool DrawHeightmap;
    public Color TintColor;
    public Vector3 LightDirection;
    public int Resolution;
    [XmlArrayItem("Feature")]
    public MapFeature[] Features;
    public MapSpriteSheet SpriteSheet;

    public class MapFeature
    {
      /// <summary>
      /// Biome and Material both default to -1 when their attribute is omitted.
      /// </summary>
      [XmlAttribute]
      public int Biome = -1;
      [XmlAttribute]
      public int Material = -1;
      public Color Color;
      /// <summary>
      /// This field is not serialized, so after loading it stays at the default color until
      /// something assigns it.
      /// </summary>
      [XmlIgnore]
      public System.Drawing.Color GdiColor;
    }

    public class MapSprite
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public int Width;
      [XmlAttribute]
      public int Height;
      /// <summary>
      /// Index and CropArea are ignored by the serializer and start at zero after loading.
      /// </summary>
      [XmlIgnore]
      public int Index;
      [XmlIgnore]
      public System.Drawing.Rectangle CropArea;
    }

    public class MapSpriteSheet
    {
      public string Texture;
      public int BaseSize;
      public int SpriteCount;
      [XmlArrayItem("Sprite")]
      public MapSprite[] Sprites;
      [XmlArrayItem("HeightSprite")]
      public HeightSpriteDef[] HeightSprites;
      [XmlArrayItem("BiomeSprite")]
      public BiomeSpriteDef[] BiomeSprites;
    }

    public class HeightSpriteDef
    {
      [XmlAttribute]
      public float Altitude;
      [XmlAttribute]
      public float AltitudeDiff;
      [XmlAttribute]
      public byte Priority;
      /// <summary>
      /// XmlElement makes these repeated Sprite elements directly inside HeightSprite, with no
      /// wrapper, unlike the sprite sheet arrays, which use wrappers.
      /// </summary>
      [XmlElement("Sprite")]
      public string[] Sprites;
    }

    public class BiomeSpriteDef
    {
      [XmlAttribute]
      public int Biome;
      [XmlAttribute]
      public float Density;
      [XmlAttribute]
      public byte Priority;
      [XmlElement("Sprite")]
      public string[] Sprites;
    }
  }
}
