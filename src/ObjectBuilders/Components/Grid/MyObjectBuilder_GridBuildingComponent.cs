/*
 * Saved per-block integrity figures for a grid, kept as StoredState records that Remap can move to
 * new block ids.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridBuildingComponent : MyObjectBuilder_EntityComponent, VRage.Scene.IMyRemappable
  {
    public List<StoredState> StoredStates;

    public struct StoredState
    {
      public ulong BlockId;
      public uint MaxIntegrity;
      public uint BuildIntegrity;
      public uint ActualIntegrity;
    }

    // The states follow their blocks to the ids that the grid's blocks are given.
    public void Remap(VRage.Scene.MyRemapperEditable remapper)
    {
      // A null StoredStates throws here, and an empty one leaves nothing to do.
      for (int i = 0; i < StoredStates.Count; i++)
      {
        // The list indexer returns a copy of the struct, so the copy is edited and written back at
        // 79; assigning StoredStates[i].BlockId directly would not compile.
        var state = StoredStates[i];
        state.BlockId = remapper.RemapObject(VRage.Entity.Block.MyBlock.SceneType, state.BlockId);
        StoredStates[i] = state;
      }
    }
  }
}
