/*
 * Reads terrain reachability thresholds and six per-direction override names from the object
 * builder.
 */
using ObjectBuilders;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.GameSystems
{
    [MyDefinitionType(typeof(MyObjectBuilder_TerrainReachabilityProviderDefinition))]
    public class MyTerrainReachabilityProviderDefinition : MyDefinitionBase
    {
        public float RiseThreshold = 0.1f;

        public float HeightThreshold = 0.7f;

        /// <summary>
        /// Indexed by direction as filled in Init: 0 forward, 1 backward, 2 left, 3 right, 4 up, 5
        /// down.
        /// </summary>
        public string[] Overrides = new string[6];

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_TerrainReachabilityProviderDefinition)builder;
            // The field defaults of 0.1 and 0.7 hold only until Init, which replaces them with the
            // builder's values.
            RiseThreshold = ob.RiseThreshold;
            HeightThreshold = ob.HeightThreshold;

            Overrides[0] = ob.OverrideForward;
            Overrides[1] = ob.OverrideBackward;
            Overrides[2] = ob.OverrideLeft;
            Overrides[3] = ob.OverrideRight;
            Overrides[4] = ob.OverrideUp;
            Overrides[5] = ob.OverrideDown;
        }
    }
}
