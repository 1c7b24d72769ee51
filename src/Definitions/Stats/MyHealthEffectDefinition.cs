/*
 * Reads a health stat effect's health-to-food ratio and regeneration cooldown from its object
 * builder, each defaulting to zero when unset.
 */
using System;
using Medieval.ObjectBuilders.Definitions.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyDefinitionType(typeof(MyObjectBuilder_HealthEffectDefinition))]
    public class MyHealthEffectDefinition : MyEntityStatEffectDefinition
    {
        public float HealthToFoodRatio { get; private set; }

        public TimeSpan RegenCooldown { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var healthEffectDefinition = builder as MyObjectBuilder_HealthEffectDefinition;

            // Both values are reset before their checks, so an unset builder field yields zero
            // instead of a value left by an earlier Init.
            HealthToFoodRatio = 0f;
            if (healthEffectDefinition.HealthToFoodRatio.HasValue)
            {
                HealthToFoodRatio = healthEffectDefinition.HealthToFoodRatio.Value;
            }

            RegenCooldown = new TimeSpan();
            if (healthEffectDefinition.RegenCooldown.HasValue)
            {
                // The builder's stored value is converted with an explicit TimeSpan cast; without
                // a value the cooldown stays at zero length.
                RegenCooldown = (TimeSpan)healthEffectDefinition.RegenCooldown.Value;
            }
        }
    }
}
