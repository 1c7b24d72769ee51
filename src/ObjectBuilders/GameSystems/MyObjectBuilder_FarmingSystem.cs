/*
 * Session component builder for the farming system, with no saved fields.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FarmingSystem : MyObjectBuilder_SessionComponent
  {
  }
}
