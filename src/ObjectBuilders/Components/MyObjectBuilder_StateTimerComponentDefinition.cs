/*
 * Definition data listing state timers, each holding a From state, a To state and a float Delay.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StateTimerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Timer")]
    public List<StateTimer> StateTimers;

    /// <summary>
    /// XmlType gives the struct the XML type name StateTimerDefinition, while XmlArrayItem writes
    /// each list entry as a Timer element whose fields are attributes.
    /// </summary>
    [XmlType("StateTimerDefinition")]
    public struct StateTimer
    {
      [XmlAttribute]
      public string From;
      [XmlAttribute]
      public string To;
      [XmlAttribute]
      public float Delay;
    }
  }
}
