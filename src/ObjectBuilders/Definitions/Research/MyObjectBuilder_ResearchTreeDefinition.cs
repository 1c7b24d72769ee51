/*
 * A research tree that lists its root nodes by definition id, as RootNode elements placed directly
 * inside the definition.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Research
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ResearchTreeDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    [XmlElement("RootNode")]
    public List<SerializableDefinitionId> RootNodes;
  }
}
