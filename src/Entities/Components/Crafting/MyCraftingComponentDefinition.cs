/*
 * Loads a crafting component's settings from its object builder and gives a helper that scales a
 * recipe's crafting time by a speed multiplier. Init copies each optional builder field into a
 * read-only property and falls back to a fixed default when the field is unset. Inventory names
 * become string hashes, and the power provider ids are copied into a private list that is exposed
 * read-only. The crafting speed multiplier is clamped at zero, and CraftDuration treats a zero
 * multiplier as instant rather than dividing by it.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Definitions.Components.Crafting;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Entities.Components.Crafting
{
    public static class CraftingExtensions
    {
        public static TimeSpan Max(TimeSpan timeSpan1, TimeSpan timeSpan2) => timeSpan1 > timeSpan2 ? timeSpan1 : timeSpan2;
        public static TimeSpan Min(TimeSpan timeSpan1, TimeSpan timeSpan2) => timeSpan1 < timeSpan2 ? timeSpan1 : timeSpan2;
        /// <summary>
        /// Divides the recipe's crafting time by the multiplier: a 10 s recipe takes 5 s at 2 and
        /// 20 s at 0.5.
        /// </summary>
        public static TimeSpan CraftDuration(this MyCraftingRecipeDefinition recipe, float craftingSpeedMultiplier)
        {
            // A multiplier of zero, or one within float.Epsilon of it, returns a zero duration
            // instead of dividing by zero.
            if (Math.Abs(craftingSpeedMultiplier) <= float.Epsilon)
                return TimeSpan.FromTicks(0);
            return TimeSpan.FromMilliseconds(recipe.CraftingTime.TotalMilliseconds / craftingSpeedMultiplier);
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_CraftingComponentDefinition))]
    public class MyCraftingComponentDefinition : MyMultiComponentDefinition
    {
        /// <summary>
        /// Init clears and refills this list, so calling Init again replaces the old providers
        /// instead of adding to them.
        /// </summary>
        private List<MyDefinitionId> m_powerProviders = new List<MyDefinitionId>();

        public enum MyPowerProviderRequired
        {
            None,
            Any,
            All,
        }

        /// <summary>
        /// The values are distinct bits (0, 1, 2), and Init uses Continuous when the builder leaves
        /// the style unset.
        /// </summary>
        public enum PowerConsumptionStyles
        {
            AtStart = 0,

            Continuous = 1 << 0,

            ContinuousIntegrated = 1 << 1,
        }

        public MyStringHash InputInventory { get; private set; }
        public MyStringHash OutputInventory { get; private set; }
        public MyStringHash CraftingInventory { get; private set; }
        public MyStringHash ProductInventory { get; private set; }
        public MyPowerProviderRequired PowerRequired { get; private set; }
        /// <summary>
        /// Power sources that can be used to this crafter (an empty list means there are not requirements)
        /// </summary>
        public IReadOnlyList<MyDefinitionId> PowerProviders => m_powerProviders;
        /// <summary>
        /// The way the power consumption is applied depending on the completion time
        /// </summary>
        public PowerConsumptionStyles PowerConsumptionStyle { get; private set; }
        /// <summary>
        /// How fast do we consume power based on the crafting time? (1 is same as the crafting time, 0.5 is half as long, 2 is twice as long)
        /// </summary>
        public float PowerConsumptionMultiplier { get; private set; }
        public bool ShowOutput { get; private set; }
        public float CraftingSpeedMultiplier { get; private set; }
        /// <summary>
        /// Should the prerequisites be returned if the crafting process is cancelled mid-way?
        /// </summary>
        public bool ReturnPrerequisitesOnCancel { get; private set; }
        public bool MergeStacks { get; private set; }
        /// <summary>
        /// The string used to display action "Craft".
        /// </summary>
        public MyStringId CraftString { get; private set; }
        /// <summary>
        /// The string used to display state "Crafting".
        /// </summary>
        public MyStringId CraftingString { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // The builder must be a MyObjectBuilder_CraftingComponentDefinition; any other type
            // leaves definition null, and the next field access throws.
            var definition = builder as MyObjectBuilder_CraftingComponentDefinition;

            PowerRequired = MyPowerProviderRequired.None;
            // The stored number is cast straight to the enum, and an unset value keeps None.
            if (definition.PowerRequired != null)
                PowerRequired = (MyPowerProviderRequired)definition.PowerRequired.Value;

            m_powerProviders.Clear();
            if (definition.PowerProviders != null)
                foreach (SerializableDefinitionId serializableId in definition.PowerProviders)
                    m_powerProviders.Add(serializableId);

            // Style and multiplier default to Continuous and 1, so power use follows the crafting
            // time unless the builder says otherwise.
            PowerConsumptionStyle = PowerConsumptionStyles.Continuous;
            if (definition.PowerConsumptionStyle != null)
                PowerConsumptionStyle = (PowerConsumptionStyles)definition.PowerConsumptionStyle.Value;

            PowerConsumptionMultiplier = definition.PowerConsumptionMultiplier ?? 1f;

            // Null, empty or whitespace-only names all become MyStringHash.NullOrEmpty rather than
            // a hash of the blank text.
            InputInventory = MyStringHash.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(definition.InputInventory))
                InputInventory = MyStringHash.GetOrCompute(definition.InputInventory);
            OutputInventory = MyStringHash.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(definition.OutputInventory))
                OutputInventory = MyStringHash.GetOrCompute(definition.OutputInventory);
            CraftingInventory = MyStringHash.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(definition.CraftingInventory))
                CraftingInventory = MyStringHash.GetOrCompute(definition.CraftingInventory);
            ProductInventory = MyStringHash.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(definition.ProductInventory))
                ProductInventory = MyStringHash.GetOrCompute(definition.ProductInventory);
            ShowOutput = definition.ShowOutput ?? true;
            // Negative multipliers are clamped to 0 (for example -1 becomes 0), and CraftDuration
            // then returns zero time for them.
            CraftingSpeedMultiplier = Math.Max(definition.CraftingSpeedMultiplier ?? 1f, 0);
            // When unset, output is shown, prerequisites are returned on cancel, and stacks are
            // not merged.
            ReturnPrerequisitesOnCancel = definition.ReturnPrerequisitesOnCancel ?? true;
            MergeStacks = definition.MergeStacks ?? false;

            // The builder strings are passed on as they are, with no blank check like the
            // inventory names have.
            CraftString = MyStringId.GetOrCompute(definition.CraftString);
            CraftingString = MyStringId.GetOrCompute(definition.CraftingString);
        }
    }
}
