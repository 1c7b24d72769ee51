/*
 * Owned respawn location data that also saves access permissions as serialized helper data.
 */
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ClaimedAreaRespawnLocation : MyObjectBuilder_OwnedRespawnLocation
  {
    public MyAccessPermissionHelper_Serialized Access;
  }
}
