/*
 * Configures a planet's reachability component with the list of reachability provider builders
 * taken from its object builder.
 */
using ObjectBuilders;
using ObjectBuilders.Components;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.GameSystems
{
    [MyDefinitionType(typeof(MyObjectBuilder_PlanetReachabilityComponentDefinition))]
    public class MyPlanetReachabilityComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Refers to the builder's own list rather than a copy, and is null if the builder has
        /// none.
        /// </summary>
        public List<MyObjectBuilder_ReachabilityProviderBase> Providers;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // A direct cast, so a builder of another type throws here instead of producing null.
            var ob = (MyObjectBuilder_PlanetReachabilityComponentDefinition)builder;
            Providers = ob.Providers;
        }
    }
}
