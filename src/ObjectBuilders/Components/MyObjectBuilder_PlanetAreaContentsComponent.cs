/*
 * Saved per-area records for a planet, each pairing an area id with a LastVisit value stored as a
 * long.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreaContentsComponent : MyObjectBuilder_EntityComponent
  {
    public List<AreaInfo> Areas;

    public struct AreaInfo
    {
      public long AreaId;
      public long LastVisit;
    }
  }
}
