/*
 * Saved cube block state for a mechanical transfer block, plus its array of sub-block ids.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Blocks
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalTransferBlock : MyObjectBuilder_CubeBlock
  {
    public MyObjectBuilder_CubeBlock.MySubBlockId[] SubBlocks;
  }
}
