/*
 * Phantom definition that adds effect operations applied on enter and on exit, each read from
 * Effect items. It also holds an optional power requirement and a list of active state names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Medieval.Definitions.Components;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PhantomEffectComponentDefinition : MyObjectBuilder_PhantomComponentDefinition
  {
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> EnterEffects;
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> ExitEffects;
    /// <summary>
    /// Nullable power requirement that uses the enum nested in MyPhantomEffectComponentDefinition.
    /// </summary>
    public MyPhantomEffectComponentDefinition.MyPowerProviderRequired? NeedsPower;
    /// <summary>
    /// State names, each read from a State element inside the list.
    /// </summary>
    [XmlArrayItem("State")]
    public List<string> ActiveStates;
  }
}
