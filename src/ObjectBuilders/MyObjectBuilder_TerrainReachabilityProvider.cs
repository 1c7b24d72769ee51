/*
 * Reachability provider builder holding one Definition ID.
 */
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TerrainReachabilityProvider : MyObjectBuilder_ReachabilityProviderBase
  {
    public SerializableDefinitionId Definition;
  }
}
