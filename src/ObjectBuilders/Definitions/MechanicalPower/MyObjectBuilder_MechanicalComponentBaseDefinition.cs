/*
 * Shared base for mechanical power component definitions: connection names in a Connections
 * wrapper of Connection elements, and an animation name for each rotation direction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalComponentBaseDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Connection")]
    public List<string> Connections;
    public string ClockwiseAnimation;
    public string CounterClockwiseAnimation;
  }
}
