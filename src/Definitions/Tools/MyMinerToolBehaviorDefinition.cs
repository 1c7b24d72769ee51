/*
 * Copies a miner tool's mined definition, yield multiplier, mining distance and mining radius
 * straight from its object builder.
 */
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_MinerToolBehaviorDefinition))]
    public class MyMinerToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        public MyDefinitionId Mining;
        public float YieldMultiplier;
        public float MiningDistance;
        public float MiningRadius;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var toolDefinition = (MyObjectBuilder_MinerToolBehaviorDefinition)builder;

            Mining = toolDefinition.Mining;
            // The three numbers are taken as given, with no defaults or range checks, unlike the
            // digger tool's fallbacks to 1.
            YieldMultiplier = toolDefinition.YieldMultiplier;
            MiningDistance = toolDefinition.MiningDistance;
            MiningRadius = toolDefinition.MiningRadius;
        }
    }
}
