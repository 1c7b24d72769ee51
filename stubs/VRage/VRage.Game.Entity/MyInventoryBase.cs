// Stand-in for the engine's VRage.Game.Entity: MyInventoryBase, the inventory component: stacks of items counted, found (also by tag), added (what doesn't fit put into the world), removed and transferred, dropped into the world as a floating object, filled from a loot table, with a contents-changed event.
using System;
using System.Collections.Generic;
using VRage.Collections;
using VRage.Definitions.Inventory;
using VRage.Game.Components;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Utils;

namespace VRage.Game.Entity
{
    public abstract class MyInventoryBase : MyMultiComponent
    {
        [Flags]
        public enum NewItemParams
        {
            None = 0,
            TryMerge = 1,
            TransferItemIds = 2,
            Default = TryMerge,
        }

        public enum SyncState
        {
            None,
            Replicated,
        }

        public event Action<MyInventoryBase> ContentsChanged;
        public event Action<MyEntityComponent> BeforeRemovedFromContainer;
        public event Action<MyInventoryBase, MyInventoryItem, int> ItemAdded;
        public event Action<MyInventoryBase, MyInventoryItem, int> ItemRemoved;

        private MyStringHash m_inventoryId;

        public override MyStringHash SubtypeId => m_inventoryId != MyStringHash.NullOrEmpty ? m_inventoryId : base.SubtypeId;

        public MyStringHash InventoryId
        {
            get => SubtypeId;
            set => m_inventoryId = value;
        }

        public SyncState SynchronizationState { get; set; } = SyncState.Replicated;
        public MyStringId DisplayName { get; set; } = MyStringId.NullOrEmpty;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            if (definition != null && !string.IsNullOrEmpty(definition.DisplayNameText))
                DisplayName = MyStringId.GetOrCompute(definition.DisplayNameText);
        }

        public abstract ListReader<MyInventoryItem> Items { get; }
        public abstract int MaxItemCount { get; }
        public abstract MyFixedPoint CurrentMass { get; }
        public abstract int ItemCount { get; }

        public abstract int ComputeAmountThatFits(MyDefinitionId id);
        public abstract int GetItemAmount(MyDefinitionId contentId);
        public abstract int GetItemStackAmount(MyDefinitionId contentId);
        public abstract bool CanAddItems(MyDefinitionId item, int amount);
        public abstract bool CanRemoveItems(MyDefinitionId item, int amount);
        public abstract MyInventoryItem FindItem(uint itemId);
        public abstract MyInventoryItem FindItem(MyDefinitionId id);
        public abstract bool Add(MyInventoryItem item, NewItemParams parameters = NewItemParams.Default);
        public abstract bool Remove(MyInventoryItem item, int? amount = null);
        public abstract bool AddItems(MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.Default);
        public abstract bool RemoveItems(MyDefinitionId id, int amount);
        public abstract bool TransferItemsFrom(MyInventoryBase sourceInventory, MyInventoryItem item, int amount);
        public abstract void CountItems(Dictionary<MyDefinitionId, int> itemCounts);

        public override void OnBeforeRemovedFromContainer()
        {
            BeforeRemovedFromContainer?.Invoke(this);
            base.OnBeforeRemovedFromContainer();
        }

        public virtual void OnContentsChanged() => RaiseContentsChanged();

        public void RaiseContentsChanged() => ContentsChanged?.Invoke(this);

        protected void RaiseItemAdded(MyInventoryItem item, int amount) => ItemAdded?.Invoke(this, item, amount);

        protected void RaiseItemRemoved(MyInventoryItem item, int amount) => ItemRemoved?.Invoke(this, item, amount);

        public bool IsEmpty => ItemCount == 0;

        public bool CanAddItems(MyDefinitionId item) => CanAddItems(item, 1);

        public MyInventoryItem FindItem(MyStringHash subtypeId) => FindItem(item => item.DefinitionId.SubtypeId == subtypeId);

        public MyInventoryItem FindItem(Func<MyInventoryItem, bool> predicate)
        {
            foreach (var item in Items)
                if (predicate(item))
                    return item;
            return null;
        }

        public bool Contains(MyInventoryItem item) => item != null && Items.Contains(item);

        public virtual void ClearItems()
        {
            foreach (var item in new List<MyInventoryItem>(Items))
                Remove(item);
        }

        public static bool IsTag(MyDefinitionId id) => id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition);

        public static bool Matches(MyDefinitionId itemOrTag, MyDefinitionId itemId)
        {
            if (itemId == itemOrTag)
                return true;
            if (!IsTag(itemOrTag))
                return false;
            var definition = MyDefinitionManager.Get<MyInventoryItemDefinition>(itemId);
            return definition != null && definition.Tags.Contains(itemOrTag.SubtypeId);
        }

        public int GetItemAmountFuzzy(MyDefinitionId id)
        {
            if (!IsTag(id))
                return GetItemAmount(id);
            var amount = 0;
            foreach (var item in Items)
                if (Matches(id, item.DefinitionId))
                    amount += item.Amount;
            return amount;
        }

        public MyInventoryItem FindItemFuzzy(MyDefinitionId id)
        {
            if (!IsTag(id))
                return FindItem(id);
            foreach (var item in Items)
                if (Matches(id, item.DefinitionId))
                    return item;
            return null;
        }

        public bool RemoveItemsFuzzy(MyDefinitionId id, int amount)
        {
            if (!IsTag(id))
                return RemoveItems(id, amount);
            if (GetItemAmountFuzzy(id) < amount)
                return false;
            while (amount > 0)
            {
                var item = FindItemFuzzy(id);
                var removed = Math.Min(item.Amount, amount);
                if (!RemoveItems(item.DefinitionId, removed))
                    return false;
                amount -= removed;
            }
            return true;
        }

        public bool AddItemsFuzzy(MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.Default)
        {
            if (!IsTag(id))
                return AddItems(id, amount, parameters);
            var tag = MyDefinitionManager.Get<MyItemTagDefinition>(id);
            if (tag == null)
                return false;
            foreach (var item in tag.Items)
                return AddItems(item.Id, amount, parameters);
            return false;
        }

        public bool TransferItemsFuzzy(MyInventoryBase source, MyDefinitionId id, int amount)
        {
            if (source == null || source.GetItemAmountFuzzy(id) < amount)
                return false;
            while (amount > 0)
            {
                var item = source.FindItemFuzzy(id);
                var moved = Math.Min(item.Amount, amount);
                if (!TransferItemsFrom(source, item, moved))
                    return false;
                amount -= moved;
            }
            return true;
        }

        // What fits is added; the rest is put into the world before the inventory's entity.
        public bool AddOrSpawnItem(MyDefinitionId id, int amount)
        {
            var fits = Math.Min(amount, ComputeAmountThatFits(id));
            MyEntity spawned = null;
            if (amount > fits)
                MyInventoryItem.Create(id, amount - fits).SpawnInWorldOrLootBag(Entity, ref spawned);
            return AddItems(id, fits);
        }

        // The amount taken out is let go as a floating object a metre before and above the inventory's entity, and falls to the ground.
        public bool SpawnItem(uint itemId, int amount)
        {
            if (!(FindItem(itemId) is MyInventoryItem item) || !Remove(item, amount))
                return false;
            var at = Entity.WorldMatrix;
            ((Sandbox.Engine.Physics.MyPhysicsBody)Sandbox.Game.Entities.MyFloatingObjects.Instance.Spawn(item.Clone(amount), at.Translation + at.Forward + at.Up, at.Forward, at.Up, null).Physics).Release();
            return true;
        }

        /// <summary>
        /// The random argument is ignored in this stub, and each loot table entry is added at its
        /// listed amount with no roll, unlike the engine, where filling from a loot table draws its
        /// items at random.
        /// </summary>
        public virtual void GenerateContent(MyLootTableDefinition lootTable, Random random = null)
        {
            foreach (var item in lootTable.Items)
                AddItems(item.Key, item.Value);
        }
    }
}
