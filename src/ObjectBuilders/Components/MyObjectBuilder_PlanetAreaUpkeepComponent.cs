/*
 * Saved upkeep expiration times for planet areas, stored as pairs of area id and time.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreaUpkeepComponent : MyObjectBuilder_EntityComponent
  {
    /// <summary>
    /// Initialized on construction, so a new instance holds an empty list, not null.
    /// </summary>
    public List<AreaEntry> ExpirationTimes = new List<AreaEntry>();

    public struct AreaEntry
    {
      public long AreaId;
      public long ExpirationTime;
    }
  }
}
