// Stand-in for the engine's Sandbox.Game.Inventory: hand items, durable items, equipment items, consumable and schematic items (item stacks with their own data).
using System;
using Sandbox.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Inventory;

namespace Sandbox.Game.Inventory
{
    [MyInventoryItemType(typeof(MyObjectBuilder_HandItem))]
    public class MyHandItem : MyInventoryItem
    {
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_DurableItem))]
    public class MyDurableItem : MyHandItem
    {
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_EquipmentItem))]
    public class MyEquipmentItem : MyHandItem
    {
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_ConsumableItem))]
    public class MyInventoryConsumableItem : MyInventoryItem
    {
    }

    public class MyInventorySchematicItem : MyInventoryItem
    {
    }
}
