/*
 * Sub-block attachment data for a ratchet, adding nothing to its base.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RatchetComponent : MyObjectBuilder_MechanicalSubBlockComponent
  {
  }
}
