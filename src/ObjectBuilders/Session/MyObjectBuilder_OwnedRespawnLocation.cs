/*
 * Respawn location data that also records its owner as a long id.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_OwnedRespawnLocation : MyObjectBuilder_RespawnLocation
  {
    public long OwnerId;
  }
}
