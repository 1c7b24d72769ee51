/*
 * Loads seeding offsets, a cooldown and an effect name from the object builder, exposing the
 * offsets as a read-only list.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_SeedingComponentDefinition))]
    public class MySeedingComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Cleared at the start of Init, so running Init again replaces offsets rather than
        /// appending to them.
        /// </summary>
        List<Vector3> m_seedingOffsets = new List<Vector3>();

        public IReadOnlyList<Vector3> SeedingOffsets => m_seedingOffsets;

        public TimeSpan SeedingCooldown { get; private set; }

        public string SeedingEffect { get; private set; }
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var harvestBuilder = builder as MyObjectBuilder_SeedingComponentDefinition;
            m_seedingOffsets.Clear();
            if (harvestBuilder.SeedingOffsets != null)
            {
                // Each SerializableVector3 is converted to a Vector3 as it is added, and order is
                // kept.
                foreach (SerializableVector3 seedingOffest in harvestBuilder.SeedingOffsets)
                {
                    m_seedingOffsets.Add(seedingOffest);
                }
            }
            // Cooldown defaults to 5 seconds when the builder leaves it unset.
            SeedingCooldown = harvestBuilder.SeedingCooldown ?? new TimeSpan(0, 0, 5);
            SeedingEffect = harvestBuilder.SeedingEffect; 
        }
    }
}
