/*
 * Replacement rule: a list of tag matches, each read from a Tag attribute, together with the
 * definition id To.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.BlockGeneration
{
  public class ReplaceItem
  {
    [XmlArrayItem("Match")]
    public List<MatchItemTag> MatchItems;
    public SerializableDefinitionId To;
  }

  public struct MatchItemTag
  {
    [XmlAttribute]
    public string Tag;
  }
}
