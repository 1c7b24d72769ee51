/*
 * Saved crafting progress: the current production id, its total duration and remaining time, and
 * the current crafter id.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentBase : MyObjectBuilder_EntityComponent
  {
    public long CurrentProductionDuration;
    public long CurrentProductionTimeRemaining;
    public SerializableDefinitionId? CurrentProduction;
    public long CurrentCrafterId;
  }
}
