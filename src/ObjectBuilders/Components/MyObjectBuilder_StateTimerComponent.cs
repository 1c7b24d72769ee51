/*
 * Saved timer state naming a target state and the remaining time, stored as a long.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StateTimerComponent : MyObjectBuilder_EntityComponent
  {
    public string TargetState;
    public long RemainingTime;
  }
}
