// Stand-in for the engine's Sandbox.Entities.Components: the equipment component (made from its builder), which keeps the items an entity has equipped and the entity of each in its hand (from the item's container definition, if any; held at the head, no hand bone), hands them to the hand items component (which makes their behaviours), unequips one taken out of the inventory and raises events when they change.
using System;
using System.Collections.Generic;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Sandbox.Entities.Components
{
    public class MyObjectBuilder_EntityEquipmentComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_EntityEquipmentComponent))]
    public class MyEntityEquipmentComponent : MyEntityComponent
    {
        private readonly List<MyEquipmentItem> m_equipped = new List<MyEquipmentItem>();
        private readonly Dictionary<MyEquipmentItem, MyEntity> m_itemEntities = new Dictionary<MyEquipmentItem, MyEntity>();

        public event Action<MyEquipmentItem> ItemEquipped;
        public event Action<MyEquipmentItem> ItemUnequipped;

        public bool AllowEquipmentChange { get; set; } = true;
        public IReadOnlyList<MyEquipmentItem> EquippedItems => m_equipped;
        public MyInventory Inventory => Entity?.GetInventory() as MyInventory;

        public bool EquipItem(MyEquipmentItem item)
        {
            if (item == null || !AllowEquipmentChange || m_equipped.Contains(item))
                return false;
            // A hand item goes into the main hand, taking the place of the one held there.
            if (item is MyHandItem && Entity?.Components.Get<MyCharacterHandItemsComponent>()?.MainHand is MyHandItem held)
                UnequipItem(held);
            m_equipped.Add(item);
            if (Inventory is { } inventory)
            {
                inventory.ItemRemoved -= OnItemRemoved;
                inventory.ItemRemoved += OnItemRemoved;
            }
            if (Entity?.Scene != null && !m_itemEntities.ContainsKey(item))
            {
                var itemEntity = Entity.Scene.CreateEntity(MyDefinitionManager.Get<MyContainerDefinition>(item.DefinitionId, false)?.Id ?? default);
                Entity.Components.GetOrAdd<MyHierarchyComponent>().AddChild(itemEntity);
                itemEntity.PositionComp.SetWorldMatrix(Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity));
                Entity.Scene.ActivateEntity(itemEntity);
                m_itemEntities[item] = itemEntity;
            }
            var handItems = item is MyHandItem ? Entity?.Components.Get<MyCharacterHandItemsComponent>() : null;
            var behaviors = item.GetDefinition()?.Behaviors;
            if (handItems != null && (behaviors == null || behaviors.Count == 0))
                handItems.Equip((MyHandItem)item, null);
            else if (handItems != null)
                foreach (var behavior in behaviors)
                    handItems.Equip((MyHandItem)item, behavior);
            ItemEquipped?.Invoke(item);
            return true;
        }

        public bool UnequipItem(MyEquipmentItem item, bool force = false)
        {
            if (item == null || (!AllowEquipmentChange && !force) || !m_equipped.Remove(item))
                return false;
            if (m_itemEntities.TryGetValue(item, out var equippedEntity))
                equippedEntity.Close();
            m_itemEntities.Remove(item);
            if (item is MyHandItem handItem)
                Entity?.Components.Get<MyCharacterHandItemsComponent>()?.Unequip(handItem);
            ItemUnequipped?.Invoke(item);
            return true;
        }

        // An equipped item taken out of the inventory is unequipped.
        private void OnItemRemoved(MyInventoryBase inventory, MyInventoryItem item, int amount)
        {
            if (item is MyEquipmentItem equipped && !inventory.Contains(item))
                UnequipItem(equipped, true);
        }

        public bool IsEquipped(MyEquipmentItem item) => m_equipped.Contains(item);

        public bool IsEquipped(VRage.Game.MyDefinitionId itemId) => m_equipped.Exists(x => x.DefinitionId == itemId);

        public bool IsEquipped(MyEntity itemEntity) => itemEntity != null && m_itemEntities.ContainsValue(itemEntity);

        public MyEntity GetEquippedItemEntity(MyEquipmentItem item) => item != null && m_itemEntities.TryGetValue(item, out var entity) ? entity : null;
    }
}
