// Stand-in for the engine's Sandbox.Game.Inventory: MyItemActivateHelper, which activates an item for an entity: the entity's components that handle it first, else a consumable is eaten (one taken, its stats, over their time, and its effects applied, its consumption raised) or a hand item equipped.
using System;
using System.Linq;
using Sandbox.Definitions;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Entity.Stats;
using VRage.Components;
using VRage.Game.Entity;
using VRage.Inventory;
using VRage.Utils;

namespace Sandbox.Game.Inventory
{
    public static class MyItemActivateHelper
    {
        public static bool CanActivateItem(MyEntity entity, MyInventoryItem item) =>
            entity.Components.OfType<IMyItemActivateHandler>().Any(h => h.CanHandle(item)) || item.GetDefinition() is MyConsumableItemDefinition || item is MyHandItem;

        public static void ActivateItem(MyEntity entity, MyInventoryBase inventory, MyInventoryItem item, bool closeScreen = false)
        {
            foreach (var handler in entity.Components.OfType<IMyItemActivateHandler>().ToList())
                if (handler.CanHandle(item) && handler.Activate(entity, inventory, item, true))
                    return;
            if (item is MyHandItem handItem)
                entity.Components.Get<MyEntityEquipmentComponent>().EquipItem(handItem);
            if (!(item.GetDefinition() is MyConsumableItemDefinition consumable))
                return;
            var stats = entity.Components.Get<MyEntityStatComponent>();
            inventory.Remove(item, 1);
            foreach (var value in consumable.Stats)
            {
                if (!stats.TryGetStat(MyStringHash.GetOrCompute(value.Name), out var stat))
                    continue;
                if (value.Time <= 0)
                {
                    stat.Current += value.Value;
                    continue;
                }
                // Added each second for its share of the time, until the time is over.
                long left = (long)(value.Time * 1000);
                MyTimedUpdate add = null;
                add = delta =>
                {
                    delta = Math.Min(delta, left);
                    left -= delta;
                    stat.Current += value.Value * delta / (value.Time * 1000);
                    if (left <= 0)
                        stats.RemoveScheduledUpdate(add);
                };
                stats.AddScheduledUpdate(add, 1000);
            }
            foreach (var effect in consumable.Effects)
                stats.AddOperation(effect, entity.EntityId);
            stats.RaiseItemConsumed(item.DefinitionId);
        }
    }
}
