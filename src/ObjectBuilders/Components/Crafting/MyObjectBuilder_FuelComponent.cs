/*
 * Saved fuel state: an enabled flag, maximum and remaining fuel time, requested power, and the
 * fuel definition currently in use.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FuelComponent : MyObjectBuilder_EntityComponent
  {
    public bool Enabled;
    public long MaxFuelTime;
    public long RemainingFuelTime;
    public long RequestedPower;
    public SerializableDefinitionId? CurrentFuelId;
  }
}
