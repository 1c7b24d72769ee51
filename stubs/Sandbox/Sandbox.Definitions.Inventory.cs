// Stand-in for the engine's Sandbox.Definitions.Inventory: equipment, hand item and durable item definitions.
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Inventory
{
    public class MyEquipmentItemDefinition : MyInventoryItemDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyEquipmentItemDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_DurableItemDefinition))]
    public class MyDurableItemDefinition : MyHandItemDefinition
    {
        public int MaxDurability;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MaxDurability = ((MyObjectBuilder_DurableItemDefinition)builder).MaxDurability;
        }
    }
}
