/*
 * Plain value records used by the small-large grid component: a block's list of block and grid id
 * pairs, and reference counts per grid id.
 */
using System.Collections.Generic;
using VRage.Scene;

namespace Medieval.ObjectBuilders.Components.Grid
{
  public struct ObBlockGridPair
  {
    public uint BlockId;
    public long GridId;
  }

  public class ObBlockConnectionData
  {
    public uint ThisBlockId;
    public List<ObBlockGridPair> BlockGridPairs;
  }

  public struct ObConnectionCounter
  {
    public EntityId GridId;
    public int RefCount;
  }
}
