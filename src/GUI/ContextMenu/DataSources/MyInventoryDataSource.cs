/*
 * Exposes one inventory's items to a context-menu grid, filtered by a caller-supplied predicate,
 * and forwards drop, remove, transfer and use actions to that inventory. The constructor
 * subscribes to the inventory's ContentsChanged and fills a cached list of the matching items.
 * Each inventory change rebuilds that cache and then raises this class's own ContentsChanged, so
 * grids read fresh items when they redraw. Close unsubscribes and releases the inventory, after
 * which Length reports 0.
 */
using System;
using Sandbox.Game;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Entities;
using Sandbox.Game.Inventory;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Scene;
using VRage.Utils;
using Sandbox.Game.Components;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyInventoryDataSource : IMyGridDataSource<MyInventoryItem>
    {
        private MyInventory m_inventory;
        /// <summary>
        /// Filtered snapshot of the inventory items, indexed by GetData and rebuilt on every
        /// inventory change.
        /// </summary>
        private List<MyInventoryItem> m_tmpItems = new List<MyInventoryItem>();
        private Func<MyInventoryItem, bool> m_itemFilter;
        private int? m_index;

        /// <summary>
        /// Counts matching items on the live inventory on each call; 0 when no inventory is
        /// attached.
        /// </summary>
        public int Length => m_inventory?.Items.Count(m_itemFilter) ?? 0;

        public int MaxItemCount => m_inventory?.MaxItemCount ?? 0;

        public int? SelectedIndex
        {
            get => m_index;
            set
            {
                if (!value.HasValue)
                    m_index = null;
                if (Length == 0)
                    return;
                // Wraps into range: with 6 items, -1 becomes 5 and 7 becomes 1. A null value stays
                // null because the lifted nullable arithmetic yields null.
                m_index = ((Length + value) % Length);
            }
        }

        public bool IsFull => m_inventory.IsFull;

        public bool IsEmpty => m_inventory.IsEmpty;

        public event Action ContentsChanged;

        public MyInventoryDataSource(MyInventory inventory, Func<MyInventoryItem, bool> filter)
        {
            // With a null inventory nothing is subscribed and the source stays empty.
            if (inventory == null)
                return;
            m_inventory = inventory;
            m_inventory.ContentsChanged += OnContentsChanged;
            m_itemFilter = filter;
            m_tmpItems.Clear();
            m_tmpItems.AddRange(m_inventory.Items.Where(m_itemFilter));
        }

        private void OnContentsChanged(MyInventoryBase inventory)
        {
            m_tmpItems.Clear();
            // The cache is rebuilt before the event is raised, so handlers that call GetData see
            // the new contents.
            m_tmpItems.AddRange(m_inventory.Items.Where(m_itemFilter));
            ContentsChanged?.Invoke();
        }

        public MyInventoryItem GetData(int index)
        {
            // Indices at or past the filtered count return null instead of throwing.
            if (Length == 0 || index >= Length)
                return null;
            return m_tmpItems[index];
        }

        public void SetData(int index, MyInventoryItem value)
        {

        }

        public void Close()
        {
            if (m_inventory != null)
                m_inventory.ContentsChanged -= OnContentsChanged;
            m_inventory = null;
            m_tmpItems.Clear();
            m_itemFilter = null;
        }

        public string GetInventoryDisplayName()
        {
            // Name fallback order: the entity's DisplayName, then DisplayNameText, then Name, and
            // finally the inventory id as text.
            if (m_inventory.Entity != null)
            {
                if (!string.IsNullOrEmpty(m_inventory.Entity.DisplayName))
                {
                    return m_inventory.Entity.DisplayName;
                }

                if (m_inventory.Entity is MyEntity displayNameText && !string.IsNullOrEmpty(displayNameText.DisplayNameText))
                {
                    return displayNameText.DisplayNameText;
                }

                if (!string.IsNullOrEmpty(m_inventory.Entity.Name))
                {
                    return m_inventory.Entity.Name;
                }
            }
            return m_inventory.InventoryId.ToString();
        }

        public void AddItem()
        {
        }

        public void SwapItems(MyInventoryItem item1, MyInventoryItem item2)
        {

        }

        public void DropItem(MyInventoryItem item, int amount)
        {
            m_inventory.DropItemById(item.ItemId, amount);
        }

        public void RemoveItem(MyInventoryItem item, int amount)
        {
            m_inventory.Remove(item, amount);
        }

        public bool TransferTo(MyInventoryDataSource other, uint itemId, int otherIndex = -1, int? amount = null)
        {
            // Returns false with no side effects when either source has no inventory, for example
            // after Close. Otherwise it returns true once MyInventory.Transfer has been called,
            // whatever that transfer did.
            if (m_inventory == null || other?.m_inventory == null)
                return false;
            MyInventory.Transfer(m_inventory, other.m_inventory, itemId, otherIndex, amount);
            return true;
        }

        public void ConsumeItem(MyInventoryItem item, long entityId)
        {
            // If no entity has the given id, the item is not activated.
            if (MyEntities.TryGetEntityById((EntityId)entityId, out MyEntity entity))
                MyItemActivateHelper.ActivateItem(entity, m_inventory, item);
        }

        public MyFixedPoint ComputeAmountThatFits(MyDefinitionId defId)
        {
            return m_inventory.ComputeAmountThatFits(defId);
        }

        public MyEntity GetInventoryOwner()
        {
            return m_inventory.Entity;
        }
    }
}
