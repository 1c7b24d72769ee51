/*
 * Reads how much durability damage to apply per tick, with a default of 1, and how often a tick
 * happens, with a default of one second. GetObjectBuilder writes both back, so a save-and-reload
 * round trip keeps them.
 */
using System;
using Medieval.ObjectBuilders.Combat;
using Medieval.ObjectBuilders.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Components;
using Sandbox.Definitions.Equipment;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_TimedDurabilityBehaviorDefinition))]
    public class MyTimedDurabilityBehaviorDefinition : MyHandItemBehaviorDefinition
    {
        public TimeSpan TickInterval { get; private set; }
        public int DamagePerTick { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_TimedDurabilityBehaviorDefinition)builder;
            DamagePerTick = ob.DamagePerTick ?? 1;
            // The builder field is TickTime; here it is exposed as TickInterval.
            TickInterval = ob.TickTime ?? new TimeSpan(0, 0, 1);
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var retvalOb = (MyObjectBuilder_TimedDurabilityBehaviorDefinition)base.GetObjectBuilder();
            // Both values are always written, including defaults that were absent from the
            // original builder.
            retvalOb.DamagePerTick = DamagePerTick;
            retvalOb.TickTime = TickInterval;
            return retvalOb;
        }
    }
}
