/*
 * Saved ownership data for planet areas: for each area an id, name, state, time, owner,
 * permissions and an optional permission set id.
 */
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
      /// <summary>
      /// Aliases share values: None, Unclaimed, UnClaimed, Unowned and Empty are 0, Claimed, Owned
      /// and Occupied are 1, and Contested and Conquering are 2.
      /// </summary>
      None,
      Unclaimed = None,
      UnClaimed = Unclaimed,
      Unowned = None,
      Empty = None,
      Claimed,
      Owned = Claimed,
      Occupied = Claimed,
      Contested,
      Conquering = Contested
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
