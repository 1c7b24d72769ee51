/*
 * Reads a crafting scheduler definition from its object builder and gives every optional field a
 * default: an empty crafting component id, no recipe providers, manual recipe selection,
 * unconstrained inventories and a queue size of zero.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Entities.Components.Crafting
{
    [MyDefinitionType(typeof(MyObjectBuilder_CraftingSchedulerDefinition))]
    public class MyCraftingSchedulerDefinition : MyMultiComponentDefinition
    {
        public enum RecipeSelectionOptions
        {
            Manual,
            Automatic
        }

        public MyDefinitionId CraftingComponent { get; private set; }
        public List<MyDefinitionId> RecipeProviders { get; } = new List<MyDefinitionId>();
        public RecipeSelectionOptions RecipeSelection { get; private set; }
        public bool ConstrainInventories { get; private set; }
        public uint QueueSize { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_CraftingSchedulerDefinition)builder;
            CraftingComponent = ob.CraftingComponent ?? default(MyDefinitionId);
            // The list is cleared before copying, so running Init again on the same definition
            // does not pile up duplicate providers.
            RecipeProviders.Clear();
            if (ob.RecipeProviders != null)
                foreach (var id in ob.RecipeProviders)
                    RecipeProviders.Add(id);
            // The builder's selection enum is cast onto this class's own enum by its underlying
            // value, so both enums must list their members in the same order.
            RecipeSelection = (RecipeSelectionOptions)(ob.RecipeSelection ?? MyObjectBuilder_CraftingSchedulerDefinition.RecipeSelectionOptions.Manual);
            ConstrainInventories = ob.ConstrainInventories ?? false;
            QueueSize = ob.QueueSize ?? 0;
        }
    }
}
