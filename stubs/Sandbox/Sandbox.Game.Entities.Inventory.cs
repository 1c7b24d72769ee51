// Stand-in for the engine's Sandbox.Game.Entities.Inventory: the inventory component definition, the inventory aggregate (a group of inventories), the item transfer message, and the interface of components told when their entity is picked up.
using System.Collections.Generic;
using Sandbox.Game.Entities.Inventory.Constraints;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Sandbox.Game.Entities.Inventory
{
    public class MyObjectBuilder_InventoryDefinition : MyObjectBuilder_MultiComponentDefinition
    {
        public int MaxItemCount = int.MaxValue;
        public bool ShownInGUI = true;
        public bool SupportsAreaInventory = true;
        public string OpenEvent;
        public string CloseEvent;
        public SerializableDefinitionId? Constraint;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_InventoryDefinition))]
    public class MyInventoryDefinition : MyMultiComponentDefinition
    {
        public int MaxItemCount;
        public bool ShownInGUI;
        public bool SupportsAreaInventory;
        public string OpenEvent;
        public string CloseEvent;
        public MyDefinitionId? ConstraintId;

        public MyInventoryConstraint Constraint => ConstraintId.HasValue ? MyDefinitionManager.Get<MyInventoryConstraint>(ConstraintId.Value) : null;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_InventoryDefinition)builder;
            MaxItemCount = ob.MaxItemCount;
            ShownInGUI = ob.ShownInGUI;
            SupportsAreaInventory = ob.SupportsAreaInventory;
            OpenEvent = ob.OpenEvent;
            CloseEvent = ob.CloseEvent;
            ConstraintId = ob.Constraint.HasValue ? (MyDefinitionId?)ob.Constraint.Value : null;
        }
    }

    public class MyInventoryAggregate : MyInventoryBase
    {
        private readonly List<MyInventoryBase> m_inventories = new List<MyInventoryBase>();
        private readonly List<MyInventoryItem> m_items = new List<MyInventoryItem>();

        public void AddInventory(MyInventoryBase inventory)
        {
            m_inventories.Add(inventory);
            inventory.ContentsChanged += OnChildChanged;
        }

        public void RemoveInventory(MyInventoryBase inventory)
        {
            if (m_inventories.Remove(inventory))
                inventory.ContentsChanged -= OnChildChanged;
        }

        private void OnChildChanged(MyInventoryBase inventory) => OnContentsChanged();

        public void GetComponentsFlattened<T>(List<T> output) where T : MyEntityComponent
        {
            foreach (var inventory in m_inventories)
            {
                if (inventory is MyInventoryAggregate aggregate)
                    aggregate.GetComponentsFlattened(output);
                else if (inventory is T component)
                    output.Add(component);
            }
        }

        public override ListReader<MyInventoryItem> Items
        {
            get
            {
                m_items.Clear();
                foreach (var inventory in m_inventories)
                    m_items.AddRange(inventory.Items);
                return m_items;
            }
        }

        public override int MaxItemCount
        {
            get
            {
                long count = 0;
                foreach (var inventory in m_inventories)
                    count += inventory.MaxItemCount;
                return (int)System.Math.Min(int.MaxValue, count);
            }
        }

        /// <summary>
        /// Always 0 in this stub, whatever the child inventories hold; the engine's aggregate sums
        /// the mass of its inventories.
        /// </summary>
        public override MyFixedPoint CurrentMass => 0;

        public override int ItemCount
        {
            get
            {
                var count = 0;
                foreach (var inventory in m_inventories)
                    count += inventory.ItemCount;
                return count;
            }
        }

        public override int ComputeAmountThatFits(MyDefinitionId id)
        {
            long fits = 0;
            foreach (var inventory in m_inventories)
                fits += inventory.ComputeAmountThatFits(id);
            return (int)System.Math.Min(int.MaxValue, fits);
        }

        public override int GetItemAmount(MyDefinitionId contentId)
        {
            var amount = 0;
            foreach (var inventory in m_inventories)
                amount += inventory.GetItemAmount(contentId);
            return amount;
        }

        public override int GetItemStackAmount(MyDefinitionId contentId)
        {
            var amount = 0;
            foreach (var inventory in m_inventories)
                amount += inventory.GetItemStackAmount(contentId);
            return amount;
        }

        public override bool CanAddItems(MyDefinitionId item, int amount) => ComputeAmountThatFits(item) >= amount;

        public override bool CanRemoveItems(MyDefinitionId item, int amount) => GetItemAmount(item) >= amount;

        public override MyInventoryItem FindItem(uint itemId)
        {
            foreach (var inventory in m_inventories)
                if (inventory.FindItem(itemId) is MyInventoryItem item)
                    return item;
            return null;
        }

        public override MyInventoryItem FindItem(MyDefinitionId id)
        {
            foreach (var inventory in m_inventories)
                if (inventory.FindItem(id) is MyInventoryItem item)
                    return item;
            return null;
        }

        public override bool Add(MyInventoryItem item, NewItemParams parameters = NewItemParams.Default)
        {
            foreach (var inventory in m_inventories)
                if (inventory.CanAddItems(item.DefinitionId, item.Amount))
                    return inventory.Add(item, parameters);
            return false;
        }

        public override bool Remove(MyInventoryItem item, int? amount = null)
        {
            foreach (var inventory in m_inventories)
                if (inventory.Contains(item))
                    return inventory.Remove(item, amount);
            return false;
        }

        public override bool AddItems(MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.Default)
        {
            foreach (var inventory in m_inventories)
                if (inventory.CanAddItems(id, amount))
                    return inventory.AddItems(id, amount, parameters);
            return false;
        }

        public override bool RemoveItems(MyDefinitionId id, int amount)
        {
            if (GetItemAmount(id) < amount)
                return false;
            foreach (var inventory in m_inventories)
            {
                var removed = System.Math.Min(amount, inventory.GetItemAmount(id));
                if (removed > 0 && inventory.RemoveItems(id, removed))
                    amount -= removed;
            }
            return amount == 0;
        }

        public override bool TransferItemsFrom(MyInventoryBase sourceInventory, MyInventoryItem item, int amount)
        {
            foreach (var inventory in m_inventories)
                if (inventory.CanAddItems(item.DefinitionId, amount))
                    return inventory.TransferItemsFrom(sourceInventory, item, amount);
            return false;
        }

        public override void CountItems(Dictionary<MyDefinitionId, int> itemCounts)
        {
            foreach (var inventory in m_inventories)
                inventory.CountItems(itemCounts);
        }
    }

    public struct MyInventoryTransferEventContent
    {
        public int Amount;
        public uint ItemId;
        public long SourceOwnerId;
        public MyStringHash SourceInventoryId;
        public long DestinationOwnerId;
        public MyStringHash DestinationInventoryId;
    }

    public interface IMyPickupListener
    {
        void OnPickedUp(MyInventoryBase targetInventory);
    }
}
