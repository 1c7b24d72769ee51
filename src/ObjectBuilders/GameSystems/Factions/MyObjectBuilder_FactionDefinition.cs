/*
 * Faction definition data: tag, founder, membership flags, a default relationship name, default
 * rank titles written as Rank items, and a default banner that reuses the banner component's
 * BannerBuilder.
 */
using System.Xml.Serialization;
using ObjectBuilders.GameSystems;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GameSystems.Factions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FactionDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    public string Tag;
    public string Founder;
    public bool AcceptsMembers;
    public bool AutoAcceptMember;
    public string DefaultRelationship;
    [XmlArrayItem("Rank")]
    public string[] DefaultRanks;
    public MyObjectBuilder_BannerComponent.BannerBuilder DefaultBanner;
  }
}
