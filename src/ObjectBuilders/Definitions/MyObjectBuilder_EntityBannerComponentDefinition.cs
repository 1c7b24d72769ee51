/*
 * Entity banner component definition: a material, a banner type, and entries that each pair a
 * material with a type.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EntityBannerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string Material;
    public BannerType Type;
    [XmlArrayItem("Entry")]
    public BannerEntry[] Entries;

    /// <summary>
    /// BannerFaction is value 0, which makes it the default for Type.
    /// </summary>
    public enum BannerType
    {
      BannerFaction,
      BannerPlayer,
    }

    public struct BannerEntry
    {
      [XmlAttribute]
      public string Material;
      [XmlAttribute]
      public BannerType Type;
    }
  }
}
