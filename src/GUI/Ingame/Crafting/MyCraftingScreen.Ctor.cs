/*
 * Constructs the crafting screen around a crafting controller. It subscribes to the controller's
 * queue, error and recipe change events and prepares the notification for an invalid toolbar item
 * before building the controls.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Crafting;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage.Game.Entity;

namespace Medieval.GUI.Ingame.Crafting
{
    public partial class MyCraftingScreen
    {
        public MyCraftingScreen(MyCraftingController controller)
        {
            m_controller = controller;
            m_otherInventories = new List<MyInventoryBase>();
            m_controlMapping = new Dictionary<MyInventoryBase, MyInventoryControl>();

            m_controller.OnCraftingQueueUpdated += OnCraftingQueueUpdated;
            m_controller.OnCraftError += OncraftError;
            m_controller.OnRecipesChanged += OnRecipesChanged;

            m_invalidToolbarItemNotification = new MyHudNotification(MyMedievalTexts.NotificationInvalidToolbarItem, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);

            RecreateControls(true);
        }
    }
}
