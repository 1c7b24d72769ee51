/*
 * Definition data holding a list of reachability provider builders, which is null unless set.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetReachabilityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public List<MyObjectBuilder_ReachabilityProviderBase> Providers;
  }
}
