/*
 * Holds the grid database settings and an optional force-load flag for infinite world persistence.
 * The values are read from a builder and written back to one.
 */
using VRage.Game.Definitions;
using VRage.Game;
using Medieval.ObjectBuilders.Definitions.Session;
using VRage.Components.Session;
using VRage.Game.Components.Session;
using Medieval.World.Persistence;

namespace Medieval.Definitions.Session
{
    [MyDefinitionType(typeof(MyObjectBuilder_InfiniteWorldPersistenceDefinition))]
    public class MyInfiniteWorldPersistenceDefinition : MySessionComponentDefinition
    {
        public MyEntityGridDatabase.Settings Settings;
        public bool? ForceLoadAll { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_InfiniteWorldPersistenceDefinition) builder;

            // Defaults when a value is unset: max LOD 3, grid size 32 and LOD size threshold 6.
            Settings = new MyEntityGridDatabase.Settings
            {                
                MaxLod = ob.MaxLod ?? 3,
                GridSize = ob.GridSize ?? 32,
                LodSizeThreshold = ob.LodSizeThreshold ?? 6,
            };

            ForceLoadAll = ob.ForceLoadAll;
        }

        /// <summary>
        /// Writes out the resolved settings rather than the raw builder values. A round trip
        /// therefore turns each missing setting into its explicit default. ForceLoadAll stays
        /// nullable, so a null value survives.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_InfiniteWorldPersistenceDefinition) base.GetObjectBuilder();

            ob.GridSize = Settings.GridSize;
            ob.LodSizeThreshold = Settings.LodSizeThreshold;
            ob.MaxLod = Settings.MaxLod;
            ob.ForceLoadAll = ForceLoadAll;

            return ob;
        }
    }
}
