/*
 * Data record for a mechanical source component; the block windmill record derives from it.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSourceComponent : MyObjectBuilder_EntityComponent
  {
  }
}
