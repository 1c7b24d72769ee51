/*
 * Simple decay settings. All four are nullable, so the XML may give any subset and the omitted
 * ones stay null.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SimpleDecayComponentDefinition : MyObjectBuilder_DecayComponentDefinitionBase
  {
    public TimeDefinition? DecayTime;
    public TimeDefinition? DecayDuration;
    public bool? Serialize;
    public bool? CloseOnDecay;
  }
}
