// Stand-in for the engine's Sandbox.Game.Inventory: equipment items (with a durability), hand items (their durability set from the definition), durable items (theirs saved), consumable and schematic items.
using Sandbox.Definitions.Inventory;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Inventory;

namespace Sandbox.Game.Inventory
{
    [MyInventoryItemType(typeof(MyObjectBuilder_EquipmentItem))]
    public class MyEquipmentItem : MyInventoryItem
    {
        public int Durability { get; set; }

        public bool HandlesInput => GetDefinition() is MyHandItemDefinition;

        public new MyEquipmentItemDefinition GetDefinition() => base.GetDefinition() as MyEquipmentItemDefinition;
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_HandItem))]
    public class MyHandItem : MyEquipmentItem
    {
        public new MyHandItemDefinition GetDefinition() => base.GetDefinition() as MyHandItemDefinition;

        public override void Init(VRage.Game.MyDefinitionId id, int amount)
        {
            base.Init(id, amount);
            if (GetDefinition() is MyHandItemDefinition definition)
                Durability = definition.MaxDurability;
        }
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_DurableItem))]
    public class MyDurableItem : MyHandItem
    {
        public new MyDurableItemDefinition GetDefinition() => base.GetDefinition() as MyDurableItemDefinition;

        public override bool CanStack(MyInventoryItem other) => base.CanStack(other) && ((MyDurableItem)other).Durability == Durability;

        public override MyObjectBuilder_InventoryItem Serialize()
        {
            var builder = base.Serialize();
            if (builder is MyObjectBuilder_DurableItem durable)
                durable.Durability = Durability;
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_InventoryItem builder)
        {
            base.Deserialize(builder);
            if (builder is MyObjectBuilder_DurableItem durable)
                Durability = durable.Durability;
        }
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_ConsumableItem))]
    public class MyInventoryConsumableItem : MyInventoryItem
    {
    }

    public class MyInventorySchematicItem : MyInventoryItem
    {
    }
}
