/*
 * Resolves the pairs of dummy names and block definitions for a sub-block component when the
 * definition loads. Init checks each builder entry in order: it needs a non-empty dummy name, a
 * block definition the manager can find, and a dummy name not already used. Failures are logged
 * and skipped. Unlike the mechanical variant, it then demands at least one surviving sub-block and
 * throws otherwise.
 */
using Medieval.ObjectBuilders.Definitions.Components.Block;
using System;
using System.Collections.Generic;
using VRage.Components;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Block
{
    /// <summary>
    /// Baseline sub-block component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_SubBlockComponentDefinition))]
    [MyDependency(typeof(MyBlockDefinition), Recursive = true)]
    public class MySubBlockComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Collection of sub-block dummy names and definitions.
        /// </summary>
        public Dictionary<string, MyBlockDefinition> SubBlocks;

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_SubBlockComponentDefinition ob = (MyObjectBuilder_SubBlockComponentDefinition)builder;

            int numBlocks = ob.SubBlocks.Count;
            SubBlocks = new Dictionary<string, MyBlockDefinition>(numBlocks);
            foreach (var entry in ob.SubBlocks)
            {
                if (string.IsNullOrEmpty(entry.DummyName))
                {
                    Log.Error("Invalid dummy name in sub-block definition.");
                    continue;
                }

                // An unknown block id only drops this entry; whether the whole definition fails is
                // decided after the loop.
                if (!MyDefinitionManager.TryGet<MyBlockDefinition>(entry.Definition, out var definition))
                {
                    Log.Error((FormattableString)$"Cannot find cube block {entry.Definition} associated with dummy {entry.DummyName}.");
                    continue;
                }

                // The first mapping for a dummy name is kept. The error quotes the Id of the
                // earlier block so the two conflicting entries can be compared.
                if (SubBlocks.TryGetValue(entry.DummyName, out var previous))
                {
                    Log.Error(
                        $"Duplicate association of cube block with dummy {entry.DummyName}," +
                        $" trying to map it to {entry.Definition} when it was originally mapped to {previous.Id}."
                    );
                    continue;
                }

                SubBlocks.Add(entry.DummyName, definition);
            }

            // This check runs after filtering, so a builder whose entries are all invalid fails
            // just like an empty one. For example, two entries with unknown block ids yield zero
            // mappings and an InitializationException.
            if (SubBlocks.Count == 0)
                throw new InitializationException("Cannot define sub-block component with no sub-blocks.");
        }
    }
}
