/*
 * Respawn session component data that caches saved respawn locations per provider id. The cache
 * list starts empty rather than null.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalRespawnComponent : MyObjectBuilder_SessionComponent
  {
    public List<ProviderCache> CachedProviders = new List<ProviderCache>();

    public class ProviderCache
    {
      public UniformRespawnProviderId Id;
      public List<MyObjectBuilder_RespawnLocation> Locations;
    }
  }
}
