/*
 * Builds a lookup from sub-block dummy names to constraint definitions when a mechanical sub-block
 * component definition loads. Init walks the builder's constraint list in order and resolves each
 * entry's definition id through the definition manager. Any entry that fails a check is logged and
 * skipped rather than ending the loop. The resulting dictionary can therefore be smaller than the
 * builder's list, or even empty.
 */
using Medieval.ObjectBuilders.Definitions.Components.Block;
using System;
using System.Collections.Generic;
using VRage.Components;
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Block
{
    /// <summary>
    /// Baseline mechanical sub-block component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_MechanicalSubBlockComponentDefinition))]
    [MyDependency(typeof(MyConstraintDefinition), Recursive = true)]
    public class MyMechanicalSubBlockComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Collection of sub-block dummy names and constraint definitions.
        /// </summary>
        public Dictionary<string, MyConstraintDefinition> SubBlocks;

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_MechanicalSubBlockComponentDefinition ob = (MyObjectBuilder_MechanicalSubBlockComponentDefinition)builder;

            // Capacity is set from the builder's entry count as an upper bound; entries skipped
            // below just leave that room unused.
            SubBlocks = new Dictionary<string, MyConstraintDefinition>(ob.Constraints.Count);
            foreach (var mapping in ob.Constraints)
            {
                if (string.IsNullOrEmpty(mapping.DummyName))
                {
                    Log.Error("Invalid dummy name in sub-block definition.");
                    continue;
                }

                // An id that reports IsNull is rejected here, before any lookup is attempted.
                if (mapping.ConstraintDefinition.IsNull())
                {
                    Log.Error((FormattableString)$"Constraint associated with dummy {mapping.DummyName} is not valid.");
                    continue;
                }

                // A well-formed id that the manager cannot resolve is logged with both the id and
                // the dummy name, then skipped.
                if (!MyDefinitionManager.TryGet<MyConstraintDefinition>(mapping.ConstraintDefinition, out var definition))
                {
                    Log.Error($"Constraint definition {mapping.ConstraintDefinition}, associated with dummy {mapping.DummyName}, could not be found.");
                    continue;
                }

                // The first mapping for a dummy name wins. For example, if two entries both name
                // dummy "A", only the first is kept, and the error for the second quotes the
                // constraint that was mapped first.
                if (SubBlocks.TryGetValue(mapping.DummyName, out var previous))
                {
                    Log.Error($"Duplicate association of constraint with dummy {mapping.DummyName}," +
                              $"trying to map it to {mapping.ConstraintDefinition} when it was originally mapped to {previous}."
                    );
                    continue;
                }

                // This is reached only after the duplicate check, so Add cannot throw on a
                // repeated key.
                SubBlocks.Add(mapping.DummyName, definition);
            }
        }
    }
}
