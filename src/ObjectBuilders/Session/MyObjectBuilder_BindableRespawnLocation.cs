/*
 * Owned respawn location data that also saves a BoundId long value.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BindableRespawnLocation : MyObjectBuilder_OwnedRespawnLocation
  {
    public long BoundId;
  }
}
