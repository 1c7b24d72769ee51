/*
 * Saved respawn component state holding one respawn location record; the bindable, claim block and
 * safezone respawn records extend it.
 */
using Medieval.ObjectBuilders.Session;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EntityRespawnComponent : MyObjectBuilder_EntityComponent
  {
    public MyObjectBuilder_RespawnLocation Location;
  }
}
