/*
 * Reachability component builder derived from the travel reachability builder, adding no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalReachabilityComponent : MyObjectBuilder_TravelReachabilityComponent
  {
  }
}
