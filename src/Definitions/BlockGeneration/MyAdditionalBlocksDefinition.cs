/*
 * Reads generated-block entries from its builder and indexes them by a string-id key. An entry
 * whose block definition can't be found is logged as a warning and skipped. An entry is stored
 * only when it has PositionsToCheck; without them it is dropped with no log, and its rotation and
 * replace items are never read. Keys must be unique: a later duplicate is logged as an error, and
 * the first entry is kept. MyGeneratedBlockItem holds each entry's copied data and can report
 * whether any of its replace items matches a tag.
 */
using Medieval.Definitions.Block;
using Medieval.ObjectBuilders.Definitions.BlockGeneration;
using System.Collections.Generic;
using VRage.Components;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.Utils;
using VRageMath;

namespace Medieval.Definitions.BlockGeneration
{
    [MyDefinitionType(typeof(MyObjectBuilder_AdditionalBlocksDefinition))]
    [MyDependency(typeof(MyBlockDefinition))]
    public class MyAdditionalBlocksDefinition : MyDefinitionBase
    {
        public Dictionary<MyStringId, MyGeneratedBlockItem> GeneratedBlockItems;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var additionalBlocksDefBuilder = builder as MyObjectBuilder_AdditionalBlocksDefinition;
            // The capacity equals the input count, but skipped entries can leave the dictionary
            // smaller.
            GeneratedBlockItems = new Dictionary<MyStringId, MyGeneratedBlockItem>(additionalBlocksDefBuilder.GenerateBlockItems.Count);
            foreach (var generateBlock in additionalBlocksDefBuilder.GenerateBlockItems)
            {
                var generatedBlock = generateBlock;
                var definition = MyDefinitionManager.Get<MyBlockDefinition>(generatedBlock.Id);
                if (definition == null)
                {
                    MyLog.Default.Warning("Generated block definition: " + generatedBlock.Id + " does not exist.");
                    continue;
                }
                MyGeneratedBlockItem generatedBlockItem = new MyGeneratedBlockItem()
                {
                    BlockDefintionId = generatedBlock.Id,
                    BlockPosition = generatedBlock.BlockPosition != null ? generatedBlock.BlockPosition.Value : (Vector3I?)null,
                };

                if (generatedBlock.PositionsToCheck != null)
                {
                    // Positions and replace items are copied into new lists rather than sharing
                    // the builder's lists.
                    generatedBlockItem.PositionsToCheck = new List<Vector3I>(generatedBlock.PositionsToCheck.Count);
                    foreach (var position in generatedBlock.PositionsToCheck)
                    {
                        generatedBlockItem.PositionsToCheck.Add(position);
                    }

                    // The builder gives X, Y, Z in degrees as yaw, pitch and roll; they are stored
                    // in radians, so 90 becomes about 1.5708.
                    float yaw = MathHelper.ToRadians(generatedBlock.Rotation.X);
                    float pitch = MathHelper.ToRadians(generatedBlock.Rotation.Y);
                    float roll = MathHelper.ToRadians(generatedBlock.Rotation.Z);
                    generatedBlockItem.Rotation = new Vector3(yaw, pitch, roll);

                    generatedBlockItem.ReplaceItems = new List<ReplaceItem>(generatedBlock.ReplaceItems.Count);
                    foreach (var replaceItem in generatedBlock.ReplaceItems)
                    {
                        generatedBlockItem.ReplaceItems.Add(replaceItem);
                    }

                    MyStringId key = MyStringId.GetOrCompute(generatedBlock.Key);
                    // The key is checked only after the item has been built, so a duplicate wastes
                    // that work but never replaces the first entry.
                    if (GeneratedBlockItems.ContainsKey(key))
                    {
                        MyLog.Default.Error("Key: " + generatedBlock.Key + " for generated block: " + generatedBlock.Id + " already exists and wont be added. It has to be unique. Check definition.");
                        continue;
                    }
                    GeneratedBlockItems.Add(key, generatedBlockItem);
                }
            }
        }
    }
    /// <summary>
    /// Runtime form of one generated-block entry; Rotation is zero radians unless set, and the
    /// lists stay null until Init fills them.
    /// </summary>
    public class MyGeneratedBlockItem
    {
        public MyDefinitionId BlockDefintionId;
        public List<Vector3I> PositionsToCheck;
        public Vector3I? BlockPosition;
        public List<ReplaceItem> ReplaceItems;
        public Vector3 Rotation = Vector3.Zero;

        /// <summary>
        /// Scans replace items and their match items in order, returning true at the first tag
        /// whose string id equals tagToCheck; null or empty ReplaceItems gives false. Each match
        /// tag's id is computed again on every call.
        /// </summary>
        public bool HasItem(MyStringId tagToCheck)
        {
            if (ReplaceItems == null || ReplaceItems.Count == 0)
                return false;

            foreach (var replaceItem in ReplaceItems)
            {
                foreach (var matchItem in replaceItem.MatchItems)
                {
                    if (MyStringId.GetOrCompute(matchItem.Tag) == tagToCheck)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
