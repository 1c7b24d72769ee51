/*
 * Empty object builder for the combat entity component, with no saved fields.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Character
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CombatComponent : MyObjectBuilder_EntityComponent
  {
  }
}
