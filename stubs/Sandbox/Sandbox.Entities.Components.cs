// Stand-in for the engine's Sandbox.Entities.Components: the equipment component (made from its builder), which keeps the items an entity has equipped and the entity of each in its hand (from the item's container definition, if any; held at the head, no hand bone), hands them to the hand items component (which makes their behaviours) and raises events when they change.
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
        private readonly List<MyHandItem> m_equipped = new List<MyHandItem>();
        private readonly Dictionary<MyHandItem, MyEntity> m_itemEntities = new Dictionary<MyHandItem, MyEntity>();

        public event Action<MyEquipmentItem> ItemEquipped;
        public event Action<MyEquipmentItem> ItemUnequipped;

        public bool AllowEquipmentChange { get; set; } = true;
        public IReadOnlyList<MyHandItem> EquippedItems => m_equipped;
        public MyInventory Inventory => Entity?.GetInventory() as MyInventory;

        public bool EquipItem(MyHandItem item)
        {
            if (item == null || !AllowEquipmentChange || m_equipped.Contains(item))
                return false;
            m_equipped.Add(item);
            if (Entity?.Scene != null && !m_itemEntities.ContainsKey(item))
            {
                var itemEntity = Entity.Scene.CreateEntity(MyDefinitionManager.Get<MyContainerDefinition>(item.DefinitionId, false)?.Id ?? default);
                Entity.Components.GetOrAdd<MyHierarchyComponent>().AddChild(itemEntity);
                itemEntity.PositionComp.SetWorldMatrix(Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(Entity));
                Entity.Scene.ActivateEntity(itemEntity);
                m_itemEntities[item] = itemEntity;
            }
            var handItems = Entity?.Components.Get<MyCharacterHandItemsComponent>();
            var behaviors = item.GetDefinition()?.Behaviors;
            if (handItems != null && (behaviors == null || behaviors.Count == 0))
                handItems.Equip(item, null);
            else if (handItems != null)
                foreach (var behavior in behaviors)
                    handItems.Equip(item, behavior);
            if (item is MyEquipmentItem equipment)
                ItemEquipped?.Invoke(equipment);
            return true;
        }

        public bool UnequipItem(MyHandItem item, bool force = false)
        {
            if (item == null || (!AllowEquipmentChange && !force) || !m_equipped.Remove(item))
                return false;
            if (m_itemEntities.TryGetValue(item, out var equippedEntity))
                equippedEntity.Close();
            m_itemEntities.Remove(item);
            Entity?.Components.Get<MyCharacterHandItemsComponent>()?.Unequip(item);
            if (item is MyEquipmentItem equipment)
                ItemUnequipped?.Invoke(equipment);
            return true;
        }

        public bool IsEquipped(MyHandItem item) => m_equipped.Contains(item);

        public bool IsEquipped(VRage.Game.MyDefinitionId itemId) => m_equipped.Exists(x => x.DefinitionId == itemId);

        public bool IsEquipped(MyEntity itemEntity) => itemEntity != null && m_itemEntities.ContainsValue(itemEntity);

        public void SetEquippedItemEntity(MyHandItem item, MyEntity entity) => m_itemEntities[item] = entity;

        public MyEntity GetEquippedItemEntity(MyHandItem item) => item != null && m_itemEntities.TryGetValue(item, out var entity) ? entity : null;
    }
}
