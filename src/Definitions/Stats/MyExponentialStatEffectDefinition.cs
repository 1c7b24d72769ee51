/*
 * Reads the exponential stat effect's cost increase from its object builder, defaulting to zero
 * when the builder leaves it unset.
 */
using Medieval.ObjectBuilders.Definitions.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyDefinitionType(typeof(MyObjectBuilder_ExponentialStatEffectDefinition))]
    public class MyExponentialStatEffectDefinition : MyEntityStatEffectDefinition
    {
        public float CostIncrease { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var exponentialStatEffectDefinition = builder as MyObjectBuilder_ExponentialStatEffectDefinition;

            // Resetting before the check keeps a repeated Init from carrying over an earlier value
            // when the new builder has none.
            CostIncrease = 0f;
            if (exponentialStatEffectDefinition.CostIncrease.HasValue)
            {
                CostIncrease = exponentialStatEffectDefinition.CostIncrease.Value;
            }
        }
    }
}
