/*
 * Session component that lists banners inside a Banners wrapper, each tying a faction tag to a
 * banner id and a bonus pattern number.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BannerComponentDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    [XmlArrayItem("Banner")]
    public List<BannerDefinition> Banners;

    public class BannerDefinition
    {
      public string FactionTag;
      public int BannerId;
      public int BonusPattern;
    }
  }
}
