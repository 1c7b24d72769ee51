/*
 * Decay system settings that list limits in a DecayLimitsList wrapper of Limit elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DecaySystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    [XmlArrayItem("Limit")]
    public List<DecayLimit> DecayLimitsList;

    /// <summary>
    /// Id is a child element; MaxCount is a short attribute, so it can be at most 32767.
    /// </summary>
    public struct DecayLimit
    {
      public SerializableDefinitionId Id;
      [XmlAttribute]
      public short MaxCount;
    }
  }
}
