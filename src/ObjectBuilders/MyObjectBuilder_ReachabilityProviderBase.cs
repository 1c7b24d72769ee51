/*
 * Base builder for reachability providers, with no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ReachabilityProviderBase : MyObjectBuilder_Base
  {
  }
}
