/*
 * Component definition listing named motion events. Linear velocity events and angular velocity
 * events are kept in two arrays, and an impact event name is stored separately. Both arrays read
 * their entries from Event items, and the element type depends on which list the entry sits in.
 */
using System.Xml.Serialization;
using VRage.Components;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MotionEventsComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Event")]
    public VelocityEvent[] VelocityEvents;
    [XmlArrayItem("Event")]
    public AngularVelocityEvent[] AngularVelocityEvents;
    public string ImpactEvent;

    /// <summary>
    /// One linear event: a name, a speed and a MyValueEventThreshold, all stored as attributes on
    /// its Event element.
    /// </summary>
    public struct VelocityEvent
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public float Speed;
      [XmlAttribute]
      public MyValueEventThreshold Threshold;
    }

    /// <summary>
    /// Same layout as VelocityEvent, except that it holds a Velocity value for the angular list in
    /// place of Speed.
    /// </summary>
    public struct AngularVelocityEvent
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public float Velocity;
      [XmlAttribute]
      public MyValueEventThreshold Threshold;
    }
  }
}
