/*
 * Definition data listing rope connections, each naming a From and a To plus the rope definition
 * id to use.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EntityRopeComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    /// <summary>
    /// XmlElement writes each item as a RopeConnection element directly, with no wrapping list
    /// element.
    /// </summary>
    [XmlElement("RopeConnection")]
    public List<RopeConnection> RopeConnections;

    public class RopeConnection
    {
      public string From;
      public string To;
      public SerializableDefinitionId RopeDefinition;
    }
  }
}
