/*
 * Diplomatic status definition: a display color, alert and notification settings, optional
 * permission flags such as fast travel and taxes, and transitions to other statuses.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DiplomaticStatusDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    [XmlArrayItem("Transition")]
    public List<Transition> Transitions;
    public string Color;
    public int? PartyToAlert;
    public string Notification;
    public bool? FastTravelAllowed;
    public bool? CanPayTaxes;
    public bool? ShareLocationOnMap;
    public bool? IsHostile;
    public int? RegionState;

    /// <summary>
    /// Each transition is a Transition element inside the Transitions wrapper, with all its fields
    /// as attributes; Enabled stays true when that attribute is absent.
    /// </summary>
    [XmlType("DiplomaticStatusTransition")]
    public class Transition
    {
      [XmlAttribute]
      public string Target;
      [XmlAttribute]
      public int AssociatedParty;
      [XmlAttribute]
      public string DisplayName;
      [XmlAttribute]
      public string Description;
      [XmlAttribute]
      public bool Enabled = true;
    }
  }
}
