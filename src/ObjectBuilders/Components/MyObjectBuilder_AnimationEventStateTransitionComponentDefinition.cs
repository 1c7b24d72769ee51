/*
 * Definition data listing state change events, each pairing an event name with the state to
 * transition to.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AnimationEventStateTransitionComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    /// <summary>
    /// XmlSerializer writes each list item as an Event element inside the list element, with Name
    /// and TransitionToState as attributes.
    /// </summary>
    [XmlArrayItem("Event")]
    public List<StateChangeEvent> Events;

    public struct StateChangeEvent
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string TransitionToState;
    }
  }
}
