/*
 * Component definition that maps dummy names to sub-block definition ids. XmlElement makes each
 * entry a repeated SubBlock element directly under the definition, without a wrapping list
 * element. The dummy name is stored as an attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SubBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlElement("SubBlock")]
    public List<SubBlock> SubBlocks;

    public struct SubBlock
    {
      [XmlAttribute]
      public string DummyName;
      public SerializableDefinitionId Definition;
    }
  }
}
