using ObjectBuilders.Components;
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreaOwnershipComponent : MyObjectBuilder_EntityComponent
  {
    public List<AreaData> Areas;

    public enum AreaState
    {
      None,
      Unclaimed,
      UnClaimed = Unclaimed,
      Unowned,
      Empty,
      Claimed,
      Owned,
      Occupied,
      Contested,
      Conquering
    }

    public class AreaData
    {
      public long Id;
      public string Name;
      public AreaState State;
      public long Time;
      public long Owner;
      public MyAccessPermissionHelper_Serialized Permissions;
      public SerializableDefinitionId? PermissionSet;
    }
  }
}
