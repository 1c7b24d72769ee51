using Medieval.ObjectBuilders.Definitions.Components.Planet;
using System.Collections.Generic;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Components.Planet
{
    /// <summary>
    /// Baseline janitor component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_PlanetJanitorComponentDefinition))]
    public class MyPlanetJanitorComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Whether management of entity removal will occur when inside planet.
        /// </summary>
        public bool HandleInsidePlanet { get; private set; }
        /// <summary>
        /// Whether management of entity removal will occur when outside the atmosphere.
        /// </summary>
        public bool HandleOutsideAtmosphere { get; private set; }

        /// <summary>
        /// Collection of blacklisted entity tags.
        /// </summary>
        public HashSetReader<MyStringHash> BlacklistTags { get; }
        /// <summary>
        /// Backing set exposed read-only through BlacklistTags, which is bound to it once in the
        /// constructor.
        /// </summary>
        private readonly HashSet<MyStringHash> m_blacklist = new HashSet<MyStringHash>();

        public MyPlanetJanitorComponentDefinition()
        {
            // Binding here lets Init fill the set later while BlacklistTags stays the same reader.
            BlacklistTags = m_blacklist;
        }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_PlanetJanitorComponentDefinition)builder;

            // An unset value means the janitor handles entities inside the planet.
            HandleInsidePlanet = ob.HandleInsidePlanet ?? true;
            // An unset value means the janitor handles entities outside the atmosphere.
            HandleOutsideAtmosphere = ob.HandleOutsideAtmosphere ?? true;
            // Duplicate tags collapse into one hash; a null Blacklist makes this loop throw.
            foreach (string entry in ob.Blacklist)
                m_blacklist.Add(MyStringHash.GetOrCompute(entry));
        }
    }
}
