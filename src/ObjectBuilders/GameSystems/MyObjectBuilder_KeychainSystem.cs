/*
 * Session component that saves keychains, each with an owner ID, an int Index and a list of long
 * entries.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_KeychainSystem : MyObjectBuilder_SessionComponent
  {
    public List<KeychainData> Keychains = new List<KeychainData>();

    public class KeychainData
    {
      public long OwnerId;
      public int Index;
      public List<long> Entries;
    }
  }
}
