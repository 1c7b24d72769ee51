/*
 * Constructs the inventory screen by sorting inventories into two lists. Side inventories come
 * from the controlled entity and are added first. Target inventories are the crafting controller's
 * input and output, or else every inventory on the interacted entity. The target helper keeps the
 * local inventory and side inventories out of the target list, and CreateSidePanels turns each
 * side inventory into a control wired to the shared drag, release and click handlers.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Inventory;
using Sandbox.Game;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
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

            // The ground and the area around the controlled entity stand beside its own inventory.
            AddSideInventory(MySession.Static.ControlledEntity.Get<MyGroundInventory>());
            AddSideInventory(MySession.Static.ControlledEntity.Get<MyAreaInventory>());

            // A crafting controller takes precedence; the interacted entity's own inventories are
            // listed only when no controller is given.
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

        /// <summary>
        /// Side inventories are added before targets, so an inventory that is both stays on the
        /// side. The local inventory and repeats are dropped.
        /// </summary>
        private void AddTargetInventory(MyInventoryBase inventory)
        {
            if (inventory != null && inventory != m_localInventory && !m_targetInventories.Contains(inventory) && !m_sideInventories.Contains(inventory))
                m_targetInventories.Add(inventory);
        }

        private void AddSideInventory(MyInventoryBase inventory)
        {
            // Side inventories are not checked for repeats.
            if (inventory != null)
                m_sideInventories.Add(inventory);
        }

        /// <summary>
        /// Create the side inventories' controls in the left panel.
        /// </summary>
        private void CreateSidePanels()
        {
            foreach (MyInventoryBase sideInventory in m_sideInventories)
            {
                // The width is 400 divided by the optimal GUI width, giving 400 optimal-size
                // pixels as a normalized width.
                MyInventoryControl invControl = new MyInventoryControl(sideInventory, 400.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

                invControl.InventoryGrid.ItemDragged += OnItemDragged;
                invControl.InventoryGrid.ItemReleased += OnItemReleased;
                invControl.InventoryGrid.ItemClicked += OnItemClicked;
                invControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

                m_leftPanel.Controls.Add(invControl);
                // The mapping lets the handlers find the control for an inventory. If an inventory
                // appears twice in the side list, it maps to the last control created for it.
                m_controlMapping[sideInventory] = invControl;
            }
        }
    }
}
