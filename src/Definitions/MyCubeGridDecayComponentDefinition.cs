/*
 * Supplies cube grid decay timing and explosion settings from the object builder, filling in
 * defaults for any value left unset.
 */
using ObjectBuilders.Definitions;
using System;
using VRage.Game.Definitions;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_CubeGridDecayComponentDefinition))]
    public class MyCubeGridDecayComponentDefinition : MyDecayComponentDefinitionBase
    {
        public TimeSpan DecayTime { get; private set; }
        public TimeSpan ExplosionDelay { get; private set; }
        public float ExplosionForce { get; private set; }
        public float ExplosionRadius { get; private set; }
        public float GridSize { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_CubeGridDecayComponentDefinition decayDefinition = builder as MyObjectBuilder_CubeGridDecayComponentDefinition;
            // Defaults: 15 s decay time, 60 s explosion delay, force 2.5, radius 5000 and grid
            // size 2.5.
            DecayTime = decayDefinition.DecayTime ?? TimeSpan.FromSeconds(15);
            ExplosionDelay = decayDefinition.ExplosionDelay ?? TimeSpan.FromSeconds(60);
            ExplosionForce = decayDefinition.ExplosionForce ?? 2.5f;
            ExplosionRadius = decayDefinition.ExplosionRadius ?? 5000f;
            GridSize = decayDefinition.GridSize ?? 2.5f;

        }
    }
}
