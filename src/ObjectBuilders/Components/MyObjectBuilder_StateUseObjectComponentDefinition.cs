/*
 * Definition data for a state use object: a tooltip, optional primary and secondary use actions,
 * optional usage and access flags, a denied-effect name and a list of transition triggers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Entity.UseObject;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StateUseObjectComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string Tooltip;
    /// <summary>
    /// Nullable fields stay null when unset, and code can tell that apart from an explicit value
    /// such as false.
    /// </summary>
    public UseActionEnum? PrimaryAction;
    public UseActionEnum? SecondaryAction;
    public bool? ContinuousUsage;
    public bool? SupportsAccessSettings;
    public string PermissionDeniedEffect;
    /// <summary>
    /// Each trigger is written as a Trigger element, and its Dummy, state and action name fields
    /// become attributes.
    /// </summary>
    [XmlArrayItem("Trigger")]
    public List<TriggerDefinition> UseObjectTransitionTriggers;

    public class TriggerDefinition
    {
      [XmlAttribute]
      public string Dummy;
      [XmlAttribute]
      public string From;
      [XmlAttribute]
      public string To;
      [XmlAttribute]
      public string ActionName;
      [XmlAttribute]
      public string SecondaryActionName;
    }
  }
}
