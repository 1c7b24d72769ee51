// Stand-in for the engine's Sandbox.Game: MyInventory, an inventory of item stacks keyed by definition id, bounded by a stack count and a constraint; it takes in an entity that stands for an item (a picked-up floating object goes from the world; a block, its block item, leaves its grid).
using System;
using System.Collections.Generic;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities.Inventory.Constraints;
using VRage;
using VRage.Collections;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Inventory;
using VRageMath;

namespace Sandbox.Game
{
    [MyComponent(typeof(MyObjectBuilder_Inventory))]
    public class MyInventory : MyInventoryBase
    {
        private readonly List<MyInventoryItem> m_items = new List<MyInventoryItem>();
        private int m_maxItemCount = int.MaxValue;

        public uint NextItemId { get; set; } = 1;
        public bool ShownInGUI { get; set; } = true;
        public bool IsConstrained { get; private set; }
        public MyInventoryConstraint Constraint { get; set; }
        public MyInventoryDefinition Definition { get; private set; }

        public override bool IsSerialized => true;
        public override ListReader<MyInventoryItem> Items => m_items;
        public override int MaxItemCount => m_maxItemCount;
        public override int ItemCount => m_items.Count;
        /// <summary>
        /// Mass is always zero in this stub, whatever is held; the engine's inventory adds up the
        /// masses of its items.
        /// </summary>
        public override MyFixedPoint CurrentMass => 0;
        public bool SupportsAreaInventory => Definition?.SupportsAreaInventory ?? true;
        public event Action<MyInventory> InventoryOpened;
        public event Action<MyInventory> InventoryClosed;

        public void RaiseOpenInventory() => InventoryOpened?.Invoke(this);

        public void RaiseCloseInventory() => InventoryClosed?.Invoke(this);

        public bool IsFull => m_items.Count >= m_maxItemCount;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            Definition = definition as MyInventoryDefinition;
            if (Definition == null)
                return;
            m_maxItemCount = Definition.MaxItemCount;
            ShownInGUI = Definition.ShownInGUI;
            Constraint = Definition.Constraint?.Clone();
        }

        public void SetMaxItemCount(int count) => m_maxItemCount = count;

        public void SetInventoryConstrained(bool constrained) => IsConstrained = constrained;

        public bool CheckConstraint(MyDefinitionId id) => Constraint == null || Constraint.Check(id);

        private int StackSize(MyDefinitionId id) => Math.Max(1, MyInventoryItem.GetDefinition(id)?.MaxStackAmount ?? 1);

        public override int ComputeAmountThatFits(MyDefinitionId id)
        {
            if (!CheckConstraint(id))
                return 0;
            var stack = StackSize(id);
            long fits = (long)Math.Max(0, m_maxItemCount - m_items.Count) * stack;
            foreach (var item in m_items)
                if (item.DefinitionId == id)
                    fits += Math.Max(0, stack - item.Amount);
            return (int)Math.Min(int.MaxValue, fits);
        }

        public override int GetItemAmount(MyDefinitionId contentId)
        {
            var amount = 0;
            foreach (var item in m_items)
                if (item.DefinitionId == contentId)
                    amount += item.Amount;
            return amount;
        }

        public override int GetItemStackAmount(MyDefinitionId contentId)
        {
            var stacks = 0;
            foreach (var item in m_items)
                if (item.DefinitionId == contentId)
                    stacks++;
            return stacks;
        }

        public override bool CanAddItems(MyDefinitionId item, int amount) => amount >= 0 && ComputeAmountThatFits(item) >= amount;

        public override bool CanRemoveItems(MyDefinitionId item, int amount) => GetItemAmount(item) >= amount;

        public override MyInventoryItem FindItem(uint itemId)
        {
            foreach (var item in m_items)
                if (item.ItemId == itemId)
                    return item;
            return null;
        }

        public override MyInventoryItem FindItem(MyDefinitionId id)
        {
            foreach (var item in m_items)
                if (item.DefinitionId == id)
                    return item;
            return null;
        }

        public MyInventoryItem GetItemAt(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

        public override bool Add(MyInventoryItem item, NewItemParams parameters = NewItemParams.Default)
        {
            if (item == null || item.Amount <= 0 || !CanAddItems(item.DefinitionId, item.Amount))
                return false;
            var amount = item.Amount;
            var stack = StackSize(item.DefinitionId);
            var left = amount;
            if ((parameters & NewItemParams.TryMerge) != 0)
                foreach (var existing in m_items)
                {
                    if (left == 0)
                        break;
                    if (!existing.CanStack(item) || existing.Amount >= stack)
                        continue;
                    var moved = Math.Min(stack - existing.Amount, left);
                    existing.Amount += moved;
                    left -= moved;
                }
            var first = true;
            while (left > 0)
            {
                var part = Math.Min(stack, left);
                var added = first && part == item.Amount ? item : item.Clone(part);
                added.Amount = part;
                if (!first || (parameters & NewItemParams.TransferItemIds) == 0 || added.ItemId == 0 || FindItem(added.ItemId) != null)
                    added.ItemId = NextItemId++;
                else
                    NextItemId = Math.Max(NextItemId, added.ItemId + 1);
                m_items.Add(added);
                left -= part;
                first = false;
            }
            RaiseItemAdded(item, amount);
            OnContentsChanged();
            return true;
        }

        public override bool AddItems(MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.Default)
            => amount > 0 && Add(MyInventoryItem.Create(id, amount), parameters);

        public override bool Remove(MyInventoryItem item, int? amount = null)
        {
            var index = m_items.IndexOf(item);
            if (index < 0)
            {
                var held = item == null ? null : FindItem(item.ItemId);
                if (held == null || held.DefinitionId != item.DefinitionId)
                    return false;
                index = m_items.IndexOf(held);
                item = held;
            }
            var removed = Math.Min(amount ?? item.Amount, item.Amount);
            if (removed <= 0)
                return false;
            if (removed == item.Amount)
                m_items.RemoveAt(index);
            else
                item.Amount -= removed;
            RaiseItemRemoved(item, removed);
            OnContentsChanged();
            return true;
        }

        public override bool RemoveItems(MyDefinitionId id, int amount)
        {
            if (amount < 0 || GetItemAmount(id) < amount)
                return false;
            var left = amount;
            for (var i = m_items.Count - 1; i >= 0 && left > 0; i--)
            {
                var item = m_items[i];
                if (item.DefinitionId != id)
                    continue;
                var removed = Math.Min(item.Amount, left);
                if (removed == item.Amount)
                    m_items.RemoveAt(i);
                else
                    item.Amount -= removed;
                left -= removed;
                RaiseItemRemoved(item, removed);
            }
            OnContentsChanged();
            return true;
        }

        public bool RemoveItemsAt(int index, int amount) => GetItemAt(index) is MyInventoryItem item && Remove(item, amount);

        public bool DropItemById(uint itemId, int amount) => FindItem(itemId) is MyInventoryItem item && Remove(item, amount);

        public override bool TransferItemsFrom(MyInventoryBase sourceInventory, MyInventoryItem item, int amount)
        {
            if (sourceInventory == null || item == null || amount <= 0 || amount > item.Amount || !sourceInventory.Contains(item))
                return false;
            if (!CanAddItems(item.DefinitionId, amount))
                return false;
            var moved = item.Clone(amount);
            if (!sourceInventory.Remove(item, amount))
                return false;
            return Add(moved, NewItemParams.TryMerge | NewItemParams.TransferItemIds);
        }

        /// <summary>
        /// destinationIndex is ignored here, and the moved items go wherever Add places them; the
        /// engine's transfer can put them at that slot.
        /// </summary>
        public static bool Transfer(MyInventoryBase source, MyInventoryBase destination, MyInventoryItem item, int destinationIndex = -1, int? amount = null)
            => destination != null && item != null && destination.TransferItemsFrom(source, item, amount ?? item.Amount);

        public static bool Transfer(MyInventoryBase source, MyInventoryBase destination, uint itemId, int destinationIndex = -1, int? amount = null)
            => source?.FindItem(itemId) is MyInventoryItem item && Transfer(source, destination, item, destinationIndex, amount);

        // An entity that stands for an item (a floating object, an item component, a block) can be picked up when its item fits.
        public MyEntity TestEntityForPickup(MyEntity entity, Vector3D? hitPosition, out MyDefinitionId itemDefinition, bool blockManipulatedEntity = true, bool checkTreasures = false, bool checkAmount = true)
        {
            var item = ItemOf(entity, hitPosition, out _, out _);
            itemDefinition = item?.DefinitionId ?? default;
            return item != null && (!checkAmount || CanAddItems(item.DefinitionId, item.Amount)) ? entity : null;
        }

        // The entity's item goes in (stacking with what is there); a floating object is then gone from the world, a block from its
        // grid (the grid with it when it was its last; of a grid, the block its owner's detector hits).
        public bool AddEntity(MyEntity entity)
        {
            var item = ItemOf(entity, Entity?.Components.Get<Sandbox.Game.Entities.Character.Components.MyCharacterDetectorComponent>()?.HitPosition, out var grid, out var block);
            if (item == null || !Add(item.Clone(item.Amount)))
                return false;
            if (entity is Sandbox.Game.Entities.MyFloatingObject floating)
                Sandbox.Game.Entities.MyFloatingObjects.Instance.RemoveFloatingObject(floating);
            grid?.RemoveBlock(block, close: true);
            return true;
        }

        // A block (a block's entity, or a grid's block at the hit position, its only one without) stands for its block item, the one
        // the game makes for it (small blocks).
        private static MyInventoryItem ItemOf(MyEntity entity, Vector3D? hit, out MyGridDataComponent grid, out MyBlock block)
        {
            var component = entity?.Components.Get<VRage.Components.Block.MyBlockComponent>();
            grid = component?.GridData ?? entity?.Components.Get<MyGridDataComponent>();
            block = component?.Block;
            if (block == null && grid != null)
                Sandbox.Game.Entities.MyItemsCollector.TryGetAsComponent(grid, out block, false, hit);
            if (block == null || !(MyInventoryItem.GetDefinition(block.DefinitionId) is MyBlockItemDefinition))
                grid = null;
            return (entity as Sandbox.Game.Entities.MyFloatingObject)?.Item ?? entity?.Components?.Get<VRage.Components.MyInventoryItemComponent>()?.Item
                ?? (grid != null ? MyInventoryItem.Create(block.DefinitionId) : null);
        }

        /// <summary>
        /// sync is ignored here, and the items are cleared only locally, while the engine also
        /// sends the clear to other peers when sync is set.
        /// </summary>
        public void Clear(bool sync = true)
        {
            if (m_items.Count == 0)
                return;
            m_items.Clear();
            OnContentsChanged();
        }

        public override void CountItems(Dictionary<MyDefinitionId, int> itemCounts)
        {
            foreach (var item in m_items)
            {
                itemCounts.TryGetValue(item.DefinitionId, out var count);
                itemCounts[item.DefinitionId] = count + item.Amount;
            }
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = new MyObjectBuilder_Inventory { SubtypeId = SubtypeId, NextItemId = NextItemId, MaxItemCount = m_maxItemCount };
            foreach (var item in m_items)
                builder.Items.Add(item.Serialize());
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            if (!(builder is MyObjectBuilder_Inventory ob))
                return;
            if (ob.SubtypeId != VRage.Utils.MyStringHash.NullOrEmpty)
                InventoryId = ob.SubtypeId;
            m_items.Clear();
            if (ob.MaxItemCount.HasValue)
                m_maxItemCount = ob.MaxItemCount.Value;
            foreach (var itemBuilder in ob.Items)
                m_items.Add(MyInventoryItem.Create(itemBuilder));
            NextItemId = ob.NextItemId;
        }
    }
}
