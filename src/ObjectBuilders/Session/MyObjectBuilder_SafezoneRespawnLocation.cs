/*
 * Respawn location data for safe zones, adding no fields of its own.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SafezoneRespawnLocation : MyObjectBuilder_RespawnLocation
  {
  }
}
