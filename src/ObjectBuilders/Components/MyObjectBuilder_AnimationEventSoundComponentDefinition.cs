/*
 * Definition data listing sound events, each pairing an event name with a sound name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AnimationEventSoundComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    /// <summary>
    /// XmlSerializer writes each list item as an Event element and its two fields as attributes on
    /// it.
    /// </summary>
    [XmlArrayItem("Event")]
    public List<SoundEvent> SoundEvents;

    public struct SoundEvent
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string Sound;
    }
  }
}
