/*
 * Reads an area inventory's settings: a radius that defaults to 12 and an output flag that
 * defaults to false when the builder leaves them unset.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Inventory;

namespace Medieval.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_AreaInventoryDefinition), null)]
    public class MyAreaInventoryDefinition : MyMultiComponentDefinition
    {
        public float Radius { get; private set; }

        public bool AllowOutput { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var inventoryDefinition = builder as MyObjectBuilder_AreaInventoryDefinition;
            // The ?? operator applies a default only when the builder value is null, so an
            // explicit 0 radius is kept.
            Radius = inventoryDefinition.Radius ?? 12;
            AllowOutput = inventoryDefinition.AllowOutput ?? false;
        }
    }
}
