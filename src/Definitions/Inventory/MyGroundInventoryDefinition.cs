/*
 * Reads a ground inventory's settings: a radius that defaults to 7 and a flag for spawning in the
 * world that defaults to true when the builder leaves them unset.
 */
using Medieval.ObjectBuilders.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_GroundInventoryDefinition), null)]
    public class MyGroundInventoryDefinition : MyMultiComponentDefinition
    {
        public float Radius { get; private set; }

        public bool AllowSpawnInWorld { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var inventoryDefinition = builder as MyObjectBuilder_GroundInventoryDefinition;
            // Explicit builder values, including a 0 radius or false, replace these defaults.
            Radius = inventoryDefinition.Radius ?? 7;
            AllowSpawnInWorld = inventoryDefinition.AllowSpawnInWorld ?? true;
        }
    }
}
