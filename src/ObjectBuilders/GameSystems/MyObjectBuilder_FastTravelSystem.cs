/*
 * Session component that saves a list of cooldown entries, each pairing a long Id with a long
 * Cooldown value.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FastTravelSystem : MyObjectBuilder_SessionComponent
  {
    public List<CooldownInfo> Cooldowns;

    public struct CooldownInfo
    {
      public long Id;
      public long Cooldown;
    }
  }
}
