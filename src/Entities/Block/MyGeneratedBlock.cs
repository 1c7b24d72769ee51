/*
 * Saves and restores the extra state of a block generated from a parent block. Serialize adds the
 * string key, the raw id of the parent block and the generation type (as a byte) to the base
 * object builder. Deserialize reads the same three fields back after the base state has been
 * restored.
 */
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.Localization;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Audio;
using VRage.Components;
using VRage.Entities;
using VRage.Entities.Gravity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Physics;
using VRage.Scene;
using VRage.Serialization;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Block
{
    [MyBlockType(typeof(Medieval.ObjectBuilders.Block.MyObjectBuilder_GeneratedBlock))]
    public class MyGeneratedBlock : MyBlock
    {
        public MyStringId Key { get; set; }
        public BlockId ParentBlock { get; set; }
        public GeneratedBlockType GenBlockType { get; set; }
        public Medieval.Definitions.BlockGeneration.MyGeneratedBlockItem GeneratedBlockItem { get; set; }

        public override VRage.ObjectBuilders.Block.MyObjectBuilder_Block Serialize()
        {
            // The cast throws InvalidCastException if the base serializer returns a builder of any
            // other type.
            var GenBlockBuilder = (Medieval.ObjectBuilders.Block.MyObjectBuilder_GeneratedBlock)base.Serialize();

            GenBlockBuilder.Key = Key.ToString();
            GenBlockBuilder.ParentBlockId = ParentBlock.Value;
            // The narrowing cast keeps only the low 8 bits of the enum value, and Deserialize
            // casts that byte straight back.
            GenBlockBuilder.GenBlockType = (byte)GenBlockType;
            return GenBlockBuilder;
        }

        public override void Deserialize(VRage.ObjectBuilders.Block.MyObjectBuilder_Block builder)
        {
            base.Deserialize(builder);
            var GenBlockBuilder = (Medieval.ObjectBuilders.Block.MyObjectBuilder_GeneratedBlock)builder;

            // The key is stored as text and turned back into a string id here, so it does not
            // depend on a numeric id from an earlier run.
            Key = MyStringId.GetOrCompute(GenBlockBuilder.Key);
            ParentBlock = (BlockId)GenBlockBuilder.ParentBlockId;
            GenBlockType = (GeneratedBlockType)GenBlockBuilder.GenBlockType;
        }
    }
}
