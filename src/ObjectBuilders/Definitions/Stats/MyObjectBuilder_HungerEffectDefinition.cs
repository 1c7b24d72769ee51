/*
 * A hunger effect holding a list of triggers, each written as a Trigger element inside a Triggers
 * wrapper.
 */
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HungerEffectDefinition : MyObjectBuilder_EntityStatEffectDefinition
  {
    [XmlArrayItem("Trigger")]
    public List<Trigger> Triggers;

    /// <summary>
    /// Serialized under the XML type name HungerEffectTrigger. Threshold and CueId are attributes,
    /// while the optional Effect id is a child element and stays null when omitted.
    /// </summary>
    [XmlType("HungerEffectTrigger")]
    public struct Trigger
    {
      [XmlAttribute]
      public int Threshold;
      [XmlAttribute]
      public string CueId;
      public SerializableDefinitionId? Effect;
    }
  }
}
