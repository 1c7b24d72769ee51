/*
 * Reads a harvest component's optional cooldown and effect name from its object builder.
 */
using System;
using VRage.Game.Definitions;
using VRage.Game;
using ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_HarvestComponentDefinition))]
    public class MyHarvestComponentDefinition : MyEntityComponentDefinition
    {
        public TimeSpan? HarvestCooldown { get; private set; }
        public string HarvestEffect { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var gatherBuilder = builder as MyObjectBuilder_HarvestComponentDefinition;
            // Cleared first so an unset builder cooldown leaves null rather than a value from an
            // earlier Init.
            HarvestCooldown = null;
            if (gatherBuilder.HarvestCooldown.HasValue)
            {
                HarvestCooldown = gatherBuilder.HarvestCooldown.Value;
            }
            HarvestEffect = gatherBuilder.HarvestEffect;
        }
    }
}
