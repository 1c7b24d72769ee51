/*
 * Mechanical source data for a block windmill, adding no fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BlockWindmillComponent : MyObjectBuilder_MechanicalSourceComponent
  {
  }
}
