/*
 * Component definition with one nullable DamageParent flag, which stays null when omitted.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DamageProxyComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public bool? DamageParent;
  }
}
