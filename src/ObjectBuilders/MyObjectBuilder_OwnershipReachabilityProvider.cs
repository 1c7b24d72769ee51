/*
 * Reachability provider builder for ownership that adds nothing to the provider base.
 */
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_OwnershipReachabilityProvider : MyObjectBuilder_ReachabilityProviderBase
  {
  }
}
