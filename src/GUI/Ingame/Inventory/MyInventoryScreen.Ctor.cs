using System.Collections.Generic;
using Medieval.Entities.Components.Crafting;
using Sandbox.Game;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage.Game.Entity;

namespace Medieval.GUI.Ingame.Inventory
{
    public partial class MyInventoryScreen
    {
        public MyInventoryScreen(MyCraftingController craftingController)
            : this(craftingController, craftingController.LocalInventory as MyInventory, null)
        {
        }

        public MyInventoryScreen(MyCraftingController craftingController, MyInventory localInventory, MyEntity interactedEntity)
        {
            m_craftingController = craftingController;
            m_localInventory = localInventory;
            m_interactedEntity = interactedEntity;
            m_targetInventories = new List<MyInventoryBase>();
            m_sideInventories = new List<MyInventoryBase>();
            m_controlMapping = new Dictionary<MyInventoryBase, MyInventoryControl>();

            if (craftingController != null)
            {
                AddTargetInventory(craftingController.InputInventory);
                AddTargetInventory(craftingController.OutputInventory);
            }
            else if (interactedEntity != null)
            {
                foreach (MyInventoryBase inventory in interactedEntity.Components.GetComponents<MyInventoryBase>())
                    AddTargetInventory(inventory);
            }

            if (interactedEntity != null)
                interactedEntity.OnClosing += OnInteractedEntityClosing;

            m_invalidToolbarItemNotification = new MyHudNotification(MyMedievalTexts.NotificationInvalidToolbarItem, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);

            RecreateControls(true);
        }

        private void AddTargetInventory(MyInventoryBase inventory)
        {
            if (inventory != null && inventory != m_localInventory && !m_targetInventories.Contains(inventory))
                m_targetInventories.Add(inventory);
        }
    }
}
