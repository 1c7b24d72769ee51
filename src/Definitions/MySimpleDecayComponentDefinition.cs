/*
 * Reads decay timing and flags from its object builder, applying defaults for anything unset. The
 * defaults are 30 seconds of decay time, 5 seconds of decay duration, no serialization, and
 * closing on decay.
 */
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using ObjectBuilders.Definitions;
using VRage;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_SimpleDecayComponentDefinition))]
    public class MySimpleDecayComponentDefinition : MyDecayComponentDefinitionBase
    {
        public TimeSpan DecayTime { get; private set; }

        public TimeSpan DecayDuration { get; private set; }

        public bool Serialize { get; private set; }

        public bool CloseOnDecay { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var decayDef = builder as MyObjectBuilder_SimpleDecayComponentDefinition;

            // Each field defaults on its own, so a builder that sets only DecayTime to 60 seconds
            // still gets the 5-second DecayDuration.
            DecayTime = decayDef.DecayTime ?? TimeSpan.FromSeconds(30);
            DecayDuration = decayDef.DecayDuration ?? TimeSpan.FromSeconds(5);
            Serialize = decayDef.Serialize ?? false;
            CloseOnDecay = decayDef.CloseOnDecay ?? true;
        }
    }
}
