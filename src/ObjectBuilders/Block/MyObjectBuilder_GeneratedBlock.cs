/*
 * Saved state of a generated block: a string key, the parent block id and a byte type.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;

namespace Medieval.ObjectBuilders.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GeneratedBlock : MyObjectBuilder_Block
  {
    public string Key;
    public uint ParentBlockId;
    public byte GenBlockType;
  }
}
