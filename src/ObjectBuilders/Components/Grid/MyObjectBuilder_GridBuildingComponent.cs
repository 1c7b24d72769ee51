using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridBuildingComponent : MyObjectBuilder_EntityComponent
  {
    public List<StoredState> StoredStates;

    public struct StoredState
    {
      public ulong BlockId;
      public uint MaxIntegrity;
      public uint BuildIntegrity;
      public uint ActualIntegrity;
    }
  }
}
