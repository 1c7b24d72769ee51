/*
 * Configures a hand item behavior with a damage amount per tick and a tick interval. Both are
 * nullable, so a definition may leave either one unset.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Equipment
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TimedDurabilityBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
  {
    public int? DamagePerTick;
    public TimeDefinition? TickTime;
  }
}
