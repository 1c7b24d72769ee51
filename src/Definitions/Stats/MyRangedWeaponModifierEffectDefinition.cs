/*
 * Holds the reload speed and accuracy multipliers of a ranged weapon modifier effect, read from
 * its object builder. When the builder leaves a multiplier out, a newly constructed
 * MultiplierValue is used instead, so neither property is null after Init.
 */
using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Definitions;
using VRage.Game;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyDefinitionType(typeof(MyObjectBuilder_RangedWeaponModifierEffectDefinition), null)]
    public class MyRangedWeaponModifierEffectDefinition : MyEntityEffectDefinition
    {
        public MultiplierValue ReloadSpeedMultiplier { get; private set; }

        public MultiplierValue AccuracyMultiplier { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var rangedBuilder = builder as MyObjectBuilder_RangedWeaponModifierEffectDefinition;

            // The default is set first and is replaced only when the builder supplies a
            // multiplier, and the accuracy multiplier below follows the same pattern.
            ReloadSpeedMultiplier = new MultiplierValue();
            if (rangedBuilder.ReloadSpeedMultiplier != null)
                ReloadSpeedMultiplier = rangedBuilder.ReloadSpeedMultiplier;

            AccuracyMultiplier = new MultiplierValue();
            if (rangedBuilder.AccuracyMultiplier != null)
                AccuracyMultiplier = rangedBuilder.AccuracyMultiplier;
        }
    }
}
