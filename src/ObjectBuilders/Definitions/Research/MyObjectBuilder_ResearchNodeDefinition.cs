/*
 * A research node that links to its parents by definition id, as repeated ParentNode and
 * ExternalParentNode elements with no wrapper. It also has optional Quest and Research ids, which
 * stay null when omitted.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Research
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ResearchNodeDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    [XmlElement("ParentNode")]
    public List<SerializableDefinitionId> ParentNodes;
    [XmlElement("ExternalParentNode")]
    public List<SerializableDefinitionId> ExternalParentNodes;
    public SerializableDefinitionId? Quest;
    public SerializableDefinitionId? Research;
  }
}
