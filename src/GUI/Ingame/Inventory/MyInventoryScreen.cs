/*
 * Builds and runs the in-game inventory screen: the local player's inventory in the center, the
 * inventories of the interacted entity above it, and optional crafting power providers and extra
 * inventories on the right. Each inventory grid the screen creates sends its drag, release, click
 * and double-click events to the same handlers. Those handlers store a source and destination
 * inventory in shared fields and then call Transfer, TransferAll or the drop and delete helpers.
 * Moving every item of one type is sent to the server as an event, and the server reports a
 * failure back to the requesting client as a HUD notification. Starting a drag marks grids that
 * cannot take the item and may disable the toolbar, and the drop handler undoes both. The close
 * handlers close the crafting controller before the screen, while switching to the crafting screen
 * passes the controller on instead.
 */
using Sandbox;
using Sandbox.Definitions.Components;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.GameSystems;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Localization;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Block;
using VRage.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Utils;
using VRageMath;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Controls;
using VRage.Game.ObjectBuilders;
using Sandbox.Gui.Styles;
using Medieval.Entities.Components.Crafting;
using Medieval.GUI.Controls;
using Medieval.GUI.Ingame.Crafting;
using Medieval.Entities.Inventory;
using Medieval.Constants;

namespace Medieval.GUI.Ingame.Inventory
{
    [StaticEventOwner]
    public partial class MyInventoryScreen : MyGuiScreenBase, IMyEventProxy
    {
        /// <summary>
        /// Player-side inventory shown in the center panel. Clicks in any other grid send items
        /// here, and its content changes are watched while the screen is shown.
        /// </summary>
        private MyInventory m_localInventory;
        private MyEntity m_interactedEntity;

        /// <summary>
        /// Inventories of the interacted entity. Each one is a candidate destination for items
        /// clicked in the local inventory, and they are checked before m_sideInventories.
        /// </summary>
        private List<MyInventoryBase> m_targetInventories;
        /// <summary>
        /// Second-choice destinations, searched by GetOtherInventory only after every target
        /// inventory has refused the item.
        /// </summary>
        private List<MyInventoryBase> m_sideInventories;

        /// <summary>
        /// Links each target, power-provider and additional inventory to the grid control that
        /// shows it. The local inventory control is kept separately in m_inventoryControl. This
        /// mapping builds the target list and is used to set or clear drag constraints.
        /// </summary>
        private Dictionary<MyInventoryBase, MyInventoryControl> m_controlMapping;
        /// <summary>
        /// Null when the screen has no crafting; then no gear button, power providers or additional
        /// inventories are created. The close handlers close it and set it to null.
        /// </summary>
        private MyCraftingController m_craftingController;

        // Visual
        private MyGuiControlParent m_mainPanel;
        
        private MyGuiControlParent m_leftPanel;
        private MyGuiControlParent m_centerPanel;
        private MyGuiControlParent m_rightPanel;

        private MyDecoratedPanel m_mainInventoriesPanel;
        private MyList m_mainInventoriesList;

        private MyDecoratedPanel m_inventoryPanel;
        private MyInventoryControl m_inventoryControl;
        private MyList m_inventoryList;

        private MyGuiControlToolbar m_toolbarControl;
        /// <summary>
        /// Set when a drag starts and cleared after every drop. The branch for drops outside the
        /// GUI reads the source grid and slot from it.
        /// </summary>
        private MyDragAndDropInfo m_dragAndDropInfo;
        private MyGuiControlGridDragAndDrop m_dragAndDrop;
        /// <summary>
        /// Shown when an inventory item dropped on the toolbar cannot be turned into a toolbar
        /// item.
        /// </summary>
        protected MyHudNotification m_invalidToolbarItemNotification;
        /// <summary>
        /// Scratch state shared by the click, drop and delete handlers and by the dialog callbacks.
        /// The callbacks read these fields when the dialog is confirmed, not when it was opened.
        /// </summary>
        private MyInventoryBase m_sourceInv;
        private MyInventoryBase m_destinationInv;
        private MyInventoryItem m_transferItem;

        /// <summary>
        /// Chains to a three-argument constructor, passing null as its first argument.
        /// </summary>
        public MyInventoryScreen(MyInventory localInventory, MyEntity interactedEntity = null)
            : this(null, localInventory, interactedEntity)
        { 
        }

        public override string GetFriendlyName()
        {
            return "MyInventoryScreen";
        }


        /// <summary>
        /// Registers input for this screen.
        /// </summary>
        protected override void SetupInput()
        {
            base.SetupInput();

            // Both the inventory key and the use key go through HandleCloseScreen, so the crafting
            // controller is closed along with the screen.
            m_inputContext.RegisterAction(MyInputActionConstants.InventoryScreen, (ref MyInputContext.ActionEvent evt) => HandleCloseScreen());
            m_inputContext.RegisterAction(MyInputActionConstants.Use, (ref MyInputContext.ActionEvent evt) => HandleCloseScreen());
            m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, OpenHelpScreen);
        }

        /// <summary>
        /// Closes the crafting controller before the screen and drops the reference, so no later
        /// handler reaches a closed controller.
        /// </summary>
        private void HandleCloseScreen()
        {
            m_craftingController?.Close();
            m_craftingController = null;

            CloseScreen();
        }

        /// <summary>
        /// Builds a horizontal row of three vertical columns (left, center, right) inside one main
        /// panel and fills them. It then removes any column that stayed empty and sets the main
        /// panel to the layout's computed size. Sizes are written in pixels and divided by
        /// GUI_OPTIMAL_SIZE to get normalized units.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_mainPanel = new MyGuiControlParent();
            m_mainPanel.Size = new Vector2(1600, 1000) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_mainPanel.Position = new Vector2(0f, -0.05f);
            // Children are centered vertically and spaced 35 pixels apart horizontally; the
            // spacing is converted with the X axis of the optimal size.
            m_mainPanel.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, null, 35.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

            Controls.Add(m_mainPanel);

            // Create left panel
            m_leftPanel = new MyGuiControlParent();
            m_leftPanel.Size = new Vector2(470f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_leftPanel.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
            m_leftPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            m_mainPanel.Controls.Add(m_leftPanel);

            // Create center panel
            m_centerPanel = new MyGuiControlParent();
            m_centerPanel.Size = new Vector2(730f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_centerPanel.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
            m_centerPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            m_mainPanel.Controls.Add(m_centerPanel);

            // Create right panel
            m_rightPanel = new MyGuiControlParent();
            m_rightPanel.Size = new Vector2(330f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_rightPanel.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
            m_rightPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            m_mainPanel.Controls.Add(m_rightPanel);

            // These calls must run after all three columns exist, because they add controls into
            // them, and before the empty-column checks below.
            CreateInventoryPanel();
            CreateAdditionalPanels();
            CreateSidePanels();

            // An empty column is removed from the row before the main panel's size is computed,
            // and its field becomes null, so code after this point must check the field before
            // using it.
            if (m_leftPanel.Controls.Count == 0)
            {
                m_mainPanel.Controls.Remove(m_leftPanel);
                m_leftPanel = null;
            }
            if (m_rightPanel.Controls.Count == 0) 
            { 
                m_mainPanel.Controls.Remove(m_rightPanel);
                m_rightPanel = null;
            }

            // Computed after the column removals so the size reflects only the columns that
            // remain.
            m_mainPanel.Size = m_mainPanel.Layout.ComputedSize;

            // Create toolbar
            m_toolbarControl = new MyGuiControlToolbar();
            
            // Subtracting the screen position turns the screen-space point (0.5, 0.99), near the
            // bottom center, into a position relative to this screen.
            m_toolbarControl.Position = new Vector2(0.5f, 0.99f) - m_position;
            m_toolbarControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            m_toolbarControl.IsActiveControl = true;
            // Toolbar items can also start drags. Only ItemDragged is wired here, so release,
            // click and double-click actions apply to inventory grids alone.
            m_toolbarControl.ToolbarGrid.ItemDragged += OnItemDragged;
            m_toolbarControl.ShowToolbar(MyLocalToolbar.Current);

            Controls.Add(m_toolbarControl);

            // One shared drag-and-drop control carries the dragged item for every grid, and its
            // ItemDropped event is the single place where drops are resolved.
            m_dragAndDrop = new MyGuiControlGridDragAndDrop(MyGuiConstants.DRAG_AND_DROP_BACKGROUND_COLOR, MyGuiConstants.DRAG_AND_DROP_TEXT_OFFSET, true);
            m_dragAndDrop.FontStyle = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
            m_dragAndDrop.DrawBackgroundTexture = false;
            m_dragAndDrop.ItemDropped += OnItemDropped;

            Controls.Add(m_dragAndDrop);
        }

        /// <summary>
        /// Create the inventory panel.
        /// </summary>
        private void CreateInventoryPanel()
        {
            // Default title, replaced by the block definition's display name when the interacted
            // entity has a block component.
            string targetInvName = "Target Inventory";

            MyBlockComponent blockComponent = m_interactedEntity?.Get<MyBlockComponent>();
            if (blockComponent != null)
            {
                targetInvName = blockComponent.Block.Definition.DisplayNameText;
            }

            // Create target inventory panel
            m_mainInventoriesPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.FullPanel);
            m_mainInventoriesPanel.LayoutStyle = MyGuiControlLayoutStyle.Row;
            m_mainInventoriesPanel.Title = targetInvName;
            m_mainInventoriesPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_mainInventoriesPanel.Padding);

            m_mainInventoriesPanel.OnTopRightButtonClicked += HandleCloseClicked;
            m_mainInventoriesPanel.OnTopLeftButtonClicked += HandleHelpClicked;
            m_mainInventoriesPanel.SetTopLeftButtonTooltip(MyMedievalTexts.Inventory_ContextualHelp_Tooltip);

            m_centerPanel.Controls.Add(m_mainInventoriesPanel);

            // Set after the panel is added to the center column; the title may use 70% of the
            // panel's width.
            m_mainInventoriesPanel.TitleFixedWidth = m_mainInventoriesPanel.Size.X * 0.7f;

            // Create target inventory list
            m_mainInventoriesList = new MyList();
            m_mainInventoriesList.LayoutStyle = MyGuiControlLayoutStyle.Row;
            // The datasource holds the same list and dictionary objects, so controls added to
            // m_controlMapping below are visible to it.
            m_mainInventoriesList.Datasource = new TargetInventoryListDatasource(m_targetInventories, m_controlMapping);

            m_mainInventoriesPanel.Insert(m_mainInventoriesList);

            // Create the actual controls
            foreach (MyInventoryBase targetInventory in m_targetInventories)
            {
                MyInventory inv = targetInventory as MyInventory;
                // Only MyInventory instances whose definition is shown in the GUI get a grid
                // control. Other inventories stay in m_targetInventories without a mapping, so the
                // list datasource returns null for their index.
                if( inv != null && MyDefinitionManager.Get<MyInventoryDefinition>( inv.DefinitionId ).ShownInGUI )
                {
                    MyInventoryControl invControl = new MyInventoryControl(targetInventory, 630.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
                    
                    invControl.InventoryGrid.ItemDragged += OnItemDragged;
                    invControl.InventoryGrid.ItemReleased += OnItemReleased;
                    invControl.InventoryGrid.ItemClicked += OnItemClicked;
                    invControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

                    // Keyed by inventory, so a duplicate entry in m_targetInventories replaces the
                    // earlier control for that inventory.
                    m_controlMapping[targetInventory] = invControl;
                }
            }

            // Create local inventory grid
            MyDecoratedPanel.PanelStyle invPanelStyle = MyDecoratedPanel.PanelStyle.Inventory 
                                                            | MyDecoratedPanel.PanelStyle.ShowCloseButton;
            // The config flag, and later the gear button, are added only when crafting is
            // available.
            if( m_craftingController != null )
            {
                invPanelStyle |= MyDecoratedPanel.PanelStyle.ShowConfigButton;
            }

            m_inventoryPanel = new MyDecoratedPanel(invPanelStyle);
            m_inventoryPanel.LayoutStyle = MyGuiControlLayoutStyle.Backpack;
            m_inventoryPanel.Size = new Vector2(0.0f, 390.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            m_inventoryPanel.Title = MyTexts.GetString(MyMedievalTexts.ControlName_Inventory);
            m_inventoryPanel.TitleColor = new Color(255, 109, 107);
            m_inventoryPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_inventoryPanel.Padding);

            if (m_craftingController != null)
            {
                m_inventoryPanel.ApplyTopRightButtonStyle("DecoratedPanel_GearButton");
                m_inventoryPanel.SetTopRightButtonTooltip(MyMedievalTexts.InventoryScreen_OpenCrafting);
                // With a crafting controller, the top-right button of the local panel opens the
                // crafting screen.
                m_inventoryPanel.OnTopRightButtonClicked += ShowCraftingScreenClicked;
            }

            m_centerPanel.Controls.Add(m_inventoryPanel);

            m_inventoryPanel.TitleFixedWidth = m_inventoryPanel.Size.X * 0.7f;

            Vector2 gridSize = new Vector2(630.0f, 120.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            // The local grid uses the same 630-pixel width as the target grids.
            m_inventoryControl = new MyInventoryControl(m_localInventory, gridSize.X);
            m_inventoryControl.ShowLabels = false;

            m_inventoryControl.InventoryGrid.ItemDragged += OnItemDragged;
            m_inventoryControl.InventoryGrid.ItemReleased += OnItemReleased;
            m_inventoryControl.InventoryGrid.ItemClicked += OnItemClicked;
            m_inventoryControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

            m_inventoryList = new MyList();
            m_inventoryList.LayoutStyle = MyGuiControlLayoutStyle.Backpack;

            m_inventoryList.Datasource = new PlayerInventoryListDatasource(m_inventoryControl);

            m_inventoryPanel.Insert(m_inventoryList);
        }

        private void HandleHelpClicked(MyDecoratedPanel obj)
        {
            ShowHelp();
        }

        /// <summary>
        /// Adds crafting-related controls to the right column: first one control for each power
        /// provider the factory can build, then one for each additional inventory. Any inner
        /// control named "Inventory" gets the same four grid handlers as the other grids and is
        /// registered in m_controlMapping, so drag constraints reach it. Nothing is added when
        /// there is no crafting controller.
        /// </summary>
        private void CreateAdditionalPanels()
        {
            if( m_craftingController == null )
            {
                return;
            }

            // Add power-providers
            foreach( MyCraftingController.PowerProvider provider in m_craftingController.PowerProviders )
            {
                // Split logic and visual implementation.
                if( MyPowerProviderControlFactory.TryCreateControl(provider, out MyPowerProviderControl control) )
                {
                    m_rightPanel.Controls.Add(control);
                    if (control.Controls.GetControlByName("Inventory") is MyInventoryControl providerControl )
                    {
                        providerControl.InventoryGrid.ItemDragged += OnItemDragged;
                        providerControl.InventoryGrid.ItemReleased += OnItemReleased;
                        providerControl.InventoryGrid.ItemClicked += OnItemClicked;
                        providerControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

                        m_controlMapping[providerControl.Inventory] = providerControl;
                    }
                }
            }

            // Add additional grids
            foreach( MyInventoryBase additionalInventory in m_craftingController.AdditionalInventories )
            {
                var additionalInv = additionalInventory as MyInventory;
                // Entries that are not MyInventory are always shown; MyInventory entries are shown
                // only when ShownInGUI is set.
                if (additionalInv == null || additionalInv.ShownInGUI)
                {
                    MyAdditionalInventoryControl additionalInventoryControl = new MyAdditionalInventoryControl(additionalInventory);
                    m_rightPanel.Controls.Add(additionalInventoryControl);

                    if (additionalInventoryControl.Controls.GetControlByName("Inventory") is MyInventoryControl invControl)
                    {
                        invControl.InventoryGrid.ItemDragged += OnItemDragged;
                        invControl.InventoryGrid.ItemReleased += OnItemReleased;
                        invControl.InventoryGrid.ItemClicked += OnItemClicked;
                        invControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

                        m_controlMapping[invControl.Inventory] = invControl;
                    }
                }   
            }
        }

        /// <summary>
        /// Subscribes to local inventory changes and raises the open event on the first target
        /// inventory whose definition names one. The break means that at most one inventory is
        /// raised.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            // Paired with the unsubscription in OnClosed.
            m_localInventory.ContentsChanged += OnLocalInventoryChanged;

            // Refresh toolbar input (not active in the inventory screen)
            MyLocalToolbar.Static.InputContext.Pop();
            MyLocalToolbar.Static.InputContext.Push();

            foreach (MyInventoryBase targetInventory in m_targetInventories)
            {
                MyInventoryDefinition targetInvDef = MyDefinitionManager.Get<MyInventoryDefinition>(targetInventory.DefinitionId);
                if( !string.IsNullOrWhiteSpace( targetInvDef?.OpenEvent ) )
                {
                    (targetInventory as MyInventory).RaiseOpenInventory();
                    break;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers attached by OnShow and RecreateControls. It then raises the close
        /// event on the first target inventory whose definition names one, mirroring OnShow.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();

            if( m_interactedEntity != null )
            {
                m_interactedEntity.OnClosing -= OnInteractedEntityClosing;
            }
            m_dragAndDrop.ItemDropped -= OnItemDropped;
            m_localInventory.ContentsChanged -= OnLocalInventoryChanged;

            foreach (MyInventoryBase targetInventory in m_targetInventories)
            {
                MyInventoryDefinition targetInvDef = MyDefinitionManager.Get<MyInventoryDefinition>(targetInventory.DefinitionId);
                if (!string.IsNullOrWhiteSpace(targetInvDef?.CloseEvent))
                {
                    (targetInventory as MyInventory).RaiseCloseInventory();
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the actual crafting screen.
        /// </summary>
        private void ShowCraftingScreen()
        {
            // Unlike the close handlers, this does not close the controller; the controller is
            // passed to the new crafting screen instead.
            if( m_craftingController != null )
            {
                CloseScreen();

                MyGuiSandbox.AddScreen(new MyCraftingScreen(m_craftingController));
            }
        }

        /// <summary>
        /// Works out where a clicked item should go and stores the result in m_sourceInv and
        /// m_destinationInv. Both fields are reset first, so any early return leaves the
        /// destination null and the callers stop. An item in the local inventory goes to the first
        /// target or side inventory that accepts one unit, and an item in any other grid goes to
        /// the local inventory.
        /// </summary>
        private void GetSourceAndDestinationInventories(MyGrid grid, MyDefinitionId itemId)
        {
            m_sourceInv = null;
            m_destinationInv = null;

            // Each inventory grid's UserData is expected to be its MyInventoryControl; any other
            // grid gives no source.
            MyInventoryControl control = grid.UserData as MyInventoryControl;
            if (control == null)
            {
                return;
            }

            m_sourceInv = control.Inventory;
            if( m_sourceInv == null )
            {
                return;
            }

            MyInventory localInv = m_localInventory;
            if (localInv == null)
            {
                return;
            }

            m_destinationInv = (localInv == m_sourceInv) ? GetOtherInventory(itemId) : localInv;
        }

        /// <summary>
        /// Searches target inventories before side inventories and returns the first one that can
        /// take a single unit of the item, or null if none can. Only one unit is checked, so the
        /// chosen inventory may still refuse a larger amount later in Transfer.
        /// </summary>
        private MyInventoryBase GetOtherInventory(MyDefinitionId itemId)
        {
            foreach (MyInventoryBase targetInv in m_targetInventories)
            {
                if (targetInv.CanAddItems(itemId, 1))
                {
                    return targetInv;
                }
            }

            foreach (MyInventoryBase sideInv in m_sideInventories)
            {
                if (sideInv.CanAddItems(itemId, 1))
                {
                    return sideInv;
                }
            }

            return null;
        }

        private void ShowHelp()
        {
            MyMedievalMessageBox msgBox = MyMessageBox.Show(MyMedievalTexts.Inventory_ContextualHelp, MyCommonTexts.ControlName_Help, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning, MyMessageBoxDefaultButton.Button1, null) as MyMedievalMessageBox;
            // SetupCloseOnHelp is called only when the returned box really is a
            // MyMedievalMessageBox.
            msgBox?.SetupCloseOnHelp();
        }

        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            // Same order as HandleCloseScreen: the crafting controller first, then the screen.
            m_craftingController?.Close();
            m_craftingController = null;
            CloseScreen();
        }

        private void HandleCraftingKey(ref MyInputContext.ActionEvent action)
        {
            // Without crafting, the key just closes the screen; with crafting, the screen is
            // replaced by the crafting screen.
            if (m_craftingController == null)
            {
                CloseScreen();
                return;
            }

            ShowCraftingScreen();
        }

        private void OpenHelpScreen(ref MyInputContext.ActionEvent action)
        {
            ShowHelp();
        }

        private void ShowCraftingScreenClicked(MyDecoratedPanel obj)
        {
            ShowCraftingScreen();
        }

        private void OnItemReleased(MyGrid grid, MyGrid.EventArgs args)
        {
            // Acts only on a secondary-click release. Consumable items are activated for the local
            // character, and any other item is added to the current toolbar.
            if (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK)
            {
                MyInventoryControl control = grid.UserData as MyInventoryControl;
                if (control == null)
                {
                    return;
                }

                m_sourceInv = control.Inventory;
                // Guards against an index past the end of the item list, for example a release on
                // slot 5 of an inventory holding 3 items.
                if (m_sourceInv == null || m_sourceInv.Items.Count <= args.ItemIndex)
                {
                    return;
                }

                var item = m_sourceInv.Items[args.ItemIndex];
                if (item != null)
                {
                    if( item is MyInventoryConsumableItem )
                    {
                        MyItemActivateHelper.ActivateItem(MySession.Static.LocalCharacter, m_sourceInv, item);
                    }
                    else
                    {
                        MyToolbarHelper.AddItemToToolbar(MyLocalToolbar.Current, item);
                    }
                }
            }
        }

        private void OnItemClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            // A plain primary click does nothing; a modifier key chooses the amount. Keys are
            // checked in the order Shift, Ctrl, Alt, so Shift wins when several are held. Shift
            // sends every item of that definition through the server, Ctrl moves half the clicked
            // stack rounded up, and Alt moves one.
            if (args.Action == MyGuiConstants.ACTION_PRIMARY_CLICK)
            {
                MyGrid.Item item = grid.TryGetItemAt(args.ItemIndex);
                if (item == null)
                {
                    return;
                }

                if( !( item.UserData is MyInventoryItem itemData ) )
                {
                    return;
                }

                GetSourceAndDestinationInventories(grid, itemData.DefinitionId);

                if (m_sourceInv == null || m_destinationInv == null)
                {
                    return;
                }
                // A transfer onto the same inventory is skipped.
                if( m_destinationInv == m_sourceInv )
                {
                    return;
                }

                if ( MyInput.Static.IsAnyShiftKeyDown() )
                {
                    TransferAll(m_sourceInv, m_destinationInv, itemData.DefinitionId);
                }
                else if( MyInput.Static.IsAnyCtrlKeyDown() )
                {
                    // Half rounded up: a stack of 5 gives Ceiling(2.5) = 3, and a stack of 1 gives
                    // 1.
                    int amountToTransfer = (int)Math.Ceiling(itemData.Amount * 0.5f);
                    Transfer(m_sourceInv, m_destinationInv, itemData, amountToTransfer);
                }
                else if( MyInput.Static.IsAnyAltKeyDown() )
                {
                    Transfer(m_sourceInv, m_destinationInv, itemData, 1);
                }
            }
        }

        private void OnItemDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            // Only an unmodified double click acts. It moves the whole stack to the destination
            // chosen by GetSourceAndDestinationInventories.
            if (MyInput.Static.IsAnyShiftKeyDown() || MyInput.Static.IsAnyCtrlKeyDown() || MyInput.Static.IsAnyAltKeyDown())
            {
                return;
            }

            MyGrid.Item item = grid.TryGetItemAt(args.ItemIndex);
            if (item == null)
            {
                return;
            }

            MyInventoryItem invItem = item.UserData as MyInventoryItem;
            if (invItem == null)
            {
                return;
            }

            GetSourceAndDestinationInventories(grid, invItem.DefinitionId);

            if (m_sourceInv == null || m_destinationInv == null)
            {
                return;
            }
            if (m_sourceInv == m_destinationInv)
            {
                return;
            }

            // An amount of 0 tells Transfer to use the full stack amount.
            Transfer(m_sourceInv, m_destinationInv, invItem, 0);
        }

        private void OnLocalInventoryChanged(MyInventoryBase obj)
        {
            ( m_inventoryControl.Owner as MyGuiControlParent).Controls.Remove(m_inventoryControl, false);
            m_inventoryList.RefreshList(true);
        }

        /// <summary>
        /// Called when <see cref="m_interactedEntity"/> closes.
        /// </summary>
        /// <param name="obj">The closed entity.</param>
        private void OnInteractedEntityClosing(MyEntity obj)
        {
            // Closes crafting and then the screen when the entity closes, in the same order as the
            // other close handlers.
            m_craftingController?.Close();
            m_craftingController = null;
            CloseScreen();
        }

        private void OnItemDragged(MyGrid gridControl, MyGrid.EventArgs args)
        {
            // Starts a drag from any grid and prepares the other grids for it. Every other grid
            // that cannot take one unit of the item is marked constrained, and OnItemDropped
            // clears every mark. The floating label shows the full amount, or half rounded up for
            // a secondary-button drag, or "?x" when Ctrl is also held, because the amount is then
            // chosen in a dialog on drop.
            m_dragAndDropInfo = new MyDragAndDropInfo
            {
                Grid = gridControl,
                ItemIndex = args.ItemIndex,
            };

            // GetItemAt is used without a null check, so the dragged index must hold an item.
            MyGrid.Item item = m_dragAndDropInfo.Grid.GetItemAt(m_dragAndDropInfo.ItemIndex.Value);
            m_dragAndDrop.StartDragging(MyDropHandleType.MouseRelease, args.Action, item, m_dragAndDropInfo);

            // Items whose UserData is not an inventory item still drag, but get no constraints,
            // label or toolbar change.
            if (!(item.UserData is MyInventoryItem))
            {
                return;
            }

            // Constrain inventories that can't contain the given item
            MyInventoryItem invItem = (MyInventoryItem)item.UserData;

            // The local control is not in m_controlMapping, so it is checked on its own.
            if (m_inventoryControl.InventoryGrid != gridControl
                && !m_inventoryControl.Inventory.CanAddItems(invItem.DefinitionId, 1))
            {
                m_inventoryControl.SetInventoryConstrained(true);
            }

            foreach(KeyValuePair<MyInventoryBase, MyInventoryControl> kv in m_controlMapping)
            {
                if( kv.Value.InventoryGrid != gridControl 
                    && !kv.Value.Inventory.CanAddItems(invItem.DefinitionId, 1) )
                {
                    kv.Value.SetInventoryConstrained(true);
                }
            }

            m_dragAndDrop.Text = $"{invItem.Amount}x";
            if (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK)
            {
                // For example, a stack of 7 dragged with the secondary button shows 4x.
                m_dragAndDrop.Text = (!MyInput.Static.IsAnyCtrlKeyDown()) ? $"{(int)(Math.Ceiling(invItem.Amount * 0.5))}x" : "?x";
            }

            // The toolbar is disabled for items the local character cannot activate, and
            // OnItemDropped enables it again.
            if (!(MyItemActivateHelper.CanActivateItem(MySession.Static.LocalCharacter, invItem)))
            {
                m_toolbarControl.Enabled = false;
            }
        }

        /// <summary>
        /// Executed when an item is dropped into a grid position.
        /// </summary>
        /// <param name="sender"><see cref="MyGuiControlGridDragAndDrop"/></param>
        /// <param name="eventArgs">The passed arguments for the drop event.</param>
        private void OnItemDropped(object sender, MyDragAndDropEventArgs eventArgs)
        {
            // Remove constrain from inventories that can't contain the given item
            if (eventArgs.Item.UserData is MyInventoryItem)
            {
                // Every constraint set by OnItemDragged is cleared, whether or not it was set on
                // that grid.
                if( m_inventoryControl != null )
                {
                    m_inventoryControl.SetInventoryConstrained(false);
                }

                foreach( KeyValuePair<MyInventoryBase, MyInventoryControl> kv in m_controlMapping )
                {
                    kv.Value.SetInventoryConstrained(false);
                }
            }

            // Grid = null if dropped outside a grid
            if (eventArgs.DropTo.Grid != null)
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudItem);

                MyInventoryItem item = eventArgs.Item.UserData as MyInventoryItem;
                if (item != null && eventArgs.DropTo.ItemIndex != null)
                {
                    MyGrid dragFrom = eventArgs.DragFrom.Grid;
                    MyGrid dropTo = eventArgs.DropTo.Grid;

                    MyInventoryControl invControlFrom = dragFrom.Owner as MyInventoryControl;
                    if (dropTo.Owner == m_toolbarControl)
                    {
                        var tbItem = MyToolbarItemFactory.CreateToolbarItemFromInventoryItem(item);
                        if (tbItem != null)
                        {
                            // An item dragged from an inventory that the local character does not
                            // own is first moved into the player's main inventory, at the index
                            // equal to its current item count. The toolbar entry is placed only if
                            // that move succeeds.
                            bool canDrop = true;
                            if (invControlFrom != null && invControlFrom.Inventory != null 
                                && invControlFrom.InventoryOwner != MySession.Static.LocalCharacter)
                            {
                                var playerInventory = MySession.Static.LocalCharacter.GetInventory(MyCharacterConstants.MainInventory);

                                m_sourceInv = invControlFrom.Inventory;
                                m_destinationInv = playerInventory;
                                m_transferItem = item;

                                int amount = m_transferItem.Amount;

                                if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                                { 
                                    // A secondary-button drag moves half, rounded up: 9 becomes 5.
                                    amount = (int)Math.Ceiling(amount * 0.5f);
                                }

                                canDrop = Transfer(m_sourceInv, m_destinationInv, m_transferItem, amount, playerInventory.ItemCount);
                                var objBuilder = tbItem.GetObjectBuilder() as MyObjectBuilder_ToolbarItemInventoryItem;
                                if (objBuilder != null)
                                {
                                    // After the move, the toolbar entry is initialised again with
                                    // its ItemId cleared.
                                    objBuilder.ItemId = null;
                                    tbItem.Init(objBuilder);
                                }
                            }

                            if( canDrop)
                            {
                                // canDrop stays true for items that come from the local
                                // character's own inventory, so they are placed directly.
                                MyToolbarHelper.DropItemToToolbar(tbItem, eventArgs.DropTo.ItemIndex.Value);
                            }
                        }
                        else
                        {
                            MyHud.Notifications.Add(m_invalidToolbarItemNotification);
                        }
                    }
                    else if(dropTo.Owner is MyInventoryControl)
                    {
                        MyInventoryControl invControlTo = dropTo.Owner as MyInventoryControl;
                        if (invControlFrom != null && invControlTo != null)
                        {
                            MyInventoryBase from = invControlFrom.Inventory;
                            MyInventoryBase to = invControlTo.Inventory;
                            if (from != null || to != null)
                            {
                                m_sourceInv = from;
                                m_destinationInv = to;
                                m_transferItem = item;

                                // Between different inventories the item is moved; within one
                                // inventory it moves to another slot, and a drop onto its own slot
                                // is skipped.
                                if (from != to)
                                {
                                    ItemDroppedDifferentInventories(eventArgs);
                                }
                                else
                                {
                                    ItemDroppedSameInventory(eventArgs);
                                }
                            }
                        }                        
                    }
                }
            }
            else  // Dropped outside of GUI
            {
                // A drop outside every grid drops the item into the world after confirmation. The
                // source grid comes from the stored drag info rather than from the event.
                MyInventoryControl invControlFrom = m_dragAndDropInfo.Grid.UserData as MyInventoryControl;
                if (invControlFrom != null)
                {
                    var invItem = m_dragAndDropInfo.Grid.TryGetItemAt(m_dragAndDropInfo.ItemIndex.Value);
                    if (invItem != null)
                    {
                        MyInventoryItem item = invItem.UserData as MyInventoryItem;
                        if (item != null)
                        {
                            DropItem(invControlFrom, item);
                        }
                    }
                }
            }

            // The toolbar also sees every drop, and the state set up by OnItemDragged is reset
            // last, wherever the item landed.
            m_toolbarControl.HandleDragAndDrop(sender, eventArgs);

            m_dragAndDropInfo = null;
            m_toolbarControl.Enabled = true;
        }

        /// <summary>
        /// Executed when an item is dropped into a grid position in a different inventory.
        /// </summary>
        /// <param name="eventArgs">The passed arguments for the drop event.</param>
        private void ItemDroppedDifferentInventories(MyDragAndDropEventArgs eventArgs)
        {
            // With Ctrl, a dialog asks for an amount from 0 to the stack size. Otherwise the full
            // stack moves, or half rounded up for a secondary-button drag. The item goes to the
            // drop index.
            if (MyInput.Static.IsAnyCtrlKeyDown())
            {
                ShowAmountTransferDialog(MyCommonTexts.DialogAmount_AddAmountCaption, m_transferItem.Amount, 
                            delegate (int manualInput) { Transfer(m_sourceInv, m_destinationInv, m_transferItem, manualInput, eventArgs.DropTo.ItemIndex.Value); });
            }
            else
            {
                int amountToTransfer = m_transferItem.Amount;
                if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                {
                    amountToTransfer = (int)Math.Ceiling(amountToTransfer * 0.5f);
                }

                Transfer(m_sourceInv, m_destinationInv, m_transferItem, amountToTransfer, eventArgs.DropTo.ItemIndex.Value);
            }
        }

        /// <summary>
        /// Executed when an item is dropped into a grid position in the same inventory.
        /// </summary>
        /// <param name="eventArgs">The passed arguments for the drop event</param>
        private void ItemDroppedSameInventory(MyDragAndDropEventArgs eventArgs)
        {
            // Captured in a local so the dialog callback uses this index.
            int index = eventArgs.DropTo.ItemIndex.Value;

            if (MyInput.Static.IsAnyCtrlKeyDown())
            {
                ShowAmountTransferDialog(MyCommonTexts.DialogAmount_AddAmountCaption, m_transferItem.Amount,
                            delegate (int manualInput) { Transfer(m_sourceInv, m_destinationInv, m_transferItem, manualInput, index); });
            }
            else
            {
                int amountToTransfer = m_transferItem.Amount;
                if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                {
                    amountToTransfer = (int)Math.Ceiling(amountToTransfer * 0.5f);
                }

                var from = m_sourceInv;

                // Skips a negative index and a drop back onto the slot the item came from, for
                // example dragging slot 2 onto slot 2 of the same grid.
                if (index >= 0 && from != null && !(eventArgs.DragFrom.Grid == eventArgs.DropTo.Grid && eventArgs.DragFrom.ItemIndex == index))
                {
                    Transfer(m_sourceInv, m_destinationInv, m_transferItem, amountToTransfer, index);
                }
            }
        }

        /// <summary>
        /// Splits stack <see cref="amount"/> at index <see cref="dropIndex"/>.
        /// </summary>
        /// <param name="amount">The amount to split.</param>
        /// <param name="dropIndex">The drop index to split at.</param>
        private void SplitAmount(int amount, int dropIndex)
        {
            // Source and destination are both m_sourceInv, so Transfer skips its capacity check
            // and only moves the amount to dropIndex.
            if (amount > 0)
            {
                Transfer(m_sourceInv, m_sourceInv, m_transferItem, amount, dropIndex);
            }
        }

        /// <summary>
        /// Gets the inventory display name.
        ///  - The entity name when the inventory is offered by an <see cref="MyEntity"/>
        ///  - The inventory Id name
        /// </summary>
        /// <param name="inventory">The inventory.</param>
        /// <returns>The inventory display name <see cref="MyStringHash"/>.</returns>
        public static MyStringHash GetInventoryGuiName(MyInventoryBase inventory)
        {
            // Area inventories and inventories without a container entity use their InventoryId.
            // Other inventories take the entity's DisplayName, then DisplayNameText, then Name, in
            // that order of preference.
            if (!(inventory is MyAreaInventory) && inventory.Container != null && inventory.Container.Entity != null)
            {
                MyEntity entity = inventory.Container.Entity;
                if( entity.DisplayName != null)
                {
                    return MyStringHash.GetOrCompute(entity.DisplayName);
                }
                else if( entity.DisplayNameText != null )
                {
                    return MyStringHash.GetOrCompute(entity.DisplayNameText);
                }
                
                return MyStringHash.GetOrCompute(inventory.Container.Entity.Name);
            }
            return inventory.InventoryId;
        }

        /// <summary>
        /// Gets the distance to the given inventory from the player.
        /// </summary>
        /// <param name="inventory">The inventory.</param>
        public static float? GetDistanceToInventory(MyInventoryBase inventory)
        {
            // Null means no distance applies: there is no local character, or the inventory is an
            // area inventory, belongs to the character itself, or has no container.
            float? result = null;
            
            if (inventory != null 
                && MySession.Static.LocalCharacter != null 
                && !(inventory is MyAreaInventory) 
                && inventory.Entity != MySession.Static.LocalCharacter 
                && inventory.Container != null)
            {
                Vector3D position = inventory.Container.Entity.GetPosition();
                Vector3D centerOfMass = MySession.Static.LocalCharacter.PositionComp.GetPosition();

                result = (float)Vector3D.Distance(position, centerOfMass);
                // Truncated toward zero to two decimals: 3.14159 becomes 314.159, then 314, then
                // 3.14.
                result = (int)(result.Value * 100) / 100.0f;
            }

            return result;
        }

        /// <summary>
        /// Runs on the client that asked for a transfer-all and turns the server's result into a
        /// HUD notification. If the item definition, entity or inventory cannot be found locally, a
        /// generic full or constraint message is shown. Otherwise the message names the item and
        /// the entity, with " - " and the inventory display name appended when the inventory has
        /// one. Results other than Full and ConstraintFailed show nothing.
        /// </summary>
        [Event, Reliable, Client]
        private static void TransferAll_Notify(MyInventoryTransferResult result, SerializableDefinitionId itemDefitionId,
                long targetEntityId, MyStringHash targetInventoryId)
        {
            MyHudNotification notification = null;
            MyInventoryItemDefinition itemDef;
            // Get the item display name
            MyDefinitionManager.TryGet(itemDefitionId, out itemDef);

            MyEntity targetEntity;
            MyEntities.TryGetEntityById(targetEntityId, out targetEntity);
            MyInventoryBase targetInventory = null;
            if( targetEntity != null )
            {
                targetInventory = targetEntity.GetInventory(targetInventoryId);
            }

            if (itemDef == null || targetEntity == null || targetInventory == null)
            {
                if (result == MyInventoryTransferResult.Full)
                {
                    MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);
                }
                else if (result == MyInventoryTransferResult.ConstraintFailed)
                {
                    MyHud.Notifications.Add(MyNotificationSingletons.InventoryConstraintFailed);
                }
                return;
            }

            string entityName = targetEntity.DisplayNameText;
            if( targetInventory.DisplayName != MyStringId.NullOrEmpty )
            {
                entityName += " - " + MyTexts.GetString(targetInventory.DisplayName);
            }

            if (result == MyInventoryTransferResult.Full)
            {
                notification = new MyHudNotification(MyCommonTexts.NotificationInventoryFullParam, 2500, MyGuiConstants.DEFAULT_FONT, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, level: MyNotificationLevel.Normal);
                notification.SetTextFormatArguments(itemDef.DisplayNameText, entityName);
            }
            else if (result == MyInventoryTransferResult.ConstraintFailed)
            {
                notification = new MyHudNotification(MyCommonTexts.NotificationInventoryConstraintParam, 2500, MyGuiConstants.DEFAULT_FONT, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, level: MyNotificationLevel.Normal);
                notification.SetTextFormatArguments(itemDef.DisplayNameText, entityName);
            }

            if (notification != null)
            {
                MyHud.Notifications.Add(notification);
            }
        }

        /// <summary>
        /// Runs on the server. It looks up both entities and inventories from their ids, rejects a
        /// sender not allowed to use either entity, then moves each stack of the requested
        /// definition. It stops at the first stack it cannot move and reports the reason to the
        /// caller: ConstraintFailed when the destination rejects the definition, or Full when the
        /// transfer itself fails.
        /// </summary>
        [Event, Reliable, Server]
        private static void TransferAll_Request(long srcEntity, MyStringHash srcInventory, long dstEntity, MyStringHash dstInventory, SerializableDefinitionId defId)
        {
            MyEntity sourceEntity, destinationEntity;

            if (!MyEntities.TryGetEntityById(srcEntity, out sourceEntity))
            {
                return;
            }
            if (!MyEntities.TryGetEntityById(dstEntity, out destinationEntity))
            {
                return;
            }
            // A disallowed sender is reported as a validation failure, unlike the silent returns
            // for unknown entities.
            if (!MyGroundInventory.IsSenderAllowed(sourceEntity) || !MyGroundInventory.IsSenderAllowed(destinationEntity))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            MyInventory sourceInventory = sourceEntity.GetInventory(srcInventory) as MyInventory;
            MyInventory destinationInventory = destinationEntity.GetInventory(dstInventory) as MyInventory;

            if (sourceInventory == null || destinationInventory == null)
            {
                return;
            }

            MyDefinitionId id = defId;

            // Go backward because since items slide when removed, we will miss transfering some items
            for(int i = sourceInventory.ItemCount - 1; i >= 0; --i)
            {
                var item = sourceInventory.Items[i];

                if (item.DefinitionId != id)
                {
                    continue;
                }

                bool canAdd = destinationInventory.CheckConstraint(item.DefinitionId);
                bool moved = canAdd && MyInventory.Transfer(sourceInventory, destinationInventory, item);
                if (!moved)
                {
                    MyInventoryTransferResult result = canAdd ? MyInventoryTransferResult.Full : MyInventoryTransferResult.ConstraintFailed;

                    // A locally invoked request notifies directly; a remote request sends the
                    // notify event back to the sender only.
                    if (MyEventContext.Current.IsLocallyInvoked)
                    {
                        TransferAll_Notify(result, item.DefinitionId, destinationInventory.Entity.EntityId, destinationInventory.InventoryId);
                    }
                    else
                    {
                        MyMultiplayer.RaiseStaticEvent(x => TransferAll_Notify, result, (SerializableDefinitionId)item.DefinitionId, destinationInventory.Entity.EntityId, destinationInventory.InventoryId, MyEventContext.Current.Sender);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Transfers all items with the given definition id between two inventories.
        /// </summary>
        /// <param name="inventory">The source inventory.</param>
        /// <param name="otherInventory">The destination inventory.</param>
        /// <param name="defId">The item id to transfer.</param>
        private void TransferAll(MyInventoryBase inventory, MyInventoryBase otherInventory, MyDefinitionId defId)
        {
            // Only MyInventory pairs are sent. The request carries entity ids and inventory ids so
            // the server can find both inventories on its side.
            MyInventory inv = inventory as MyInventory;
            MyInventory otherInv = otherInventory as MyInventory;

            if (inv == null || otherInv == null)
            {
                return;
            }

            MyMultiplayer.RaiseStaticEvent(s => TransferAll_Request, inv.Entity.EntityId, inv.InventoryId, otherInv.Entity.EntityId, otherInv.InventoryId, (SerializableDefinitionId)defId);
        }

        /// <summary>
        /// Transfer an item between two inventories.
        /// </summary>
        /// <param name="inventory">The source inventory.</param>
        /// <param name="otherInventory">The destination inventory.</param>
        /// <param name="item">The item to transfer.</param>
        /// <param name="setAmount">The amount to transfer.</param>
        /// <param name="index">The index to put the item at, defaults to -1.</param>
        private bool Transfer(MyInventoryBase inventory, MyInventoryBase otherInventory, MyInventoryItem item, int setAmount, int index = -1)
        {
            // An amount of 0 means the whole stack: for example, setAmount 0 on a stack of 12
            // moves 12.
            int transferAmount = setAmount == 0 ? item.Amount : setAmount;
            int maxAmount = transferAmount;

            // No space in the inventory, no transfer possible
            if (otherInventory is MyInventory && otherInventory != inventory)
            {
                // All or nothing: if the destination cannot take the whole transferAmount,
                // maxAmount becomes 0 and nothing moves. Moves within one inventory, and
                // destinations that are not MyInventory, skip this check.
                if (otherInventory.CanAddItems(item.DefinitionId, transferAmount))
                {
                    maxAmount = transferAmount;
                }
                else
                {
                    maxAmount = 0;
                }
            }

            int currentTransferAmount = Math.Min(maxAmount, transferAmount);

            // The full-inventory notice is shown only when the local character owns one side, but
            // false is returned either way, which callers such as the toolbar drop use as a
            // failure signal.
            if (currentTransferAmount == 0)
            {
                // Notify player, that inventory is full
                if (MySession.Static.LocalCharacter == inventory.Entity || MySession.Static.LocalCharacter == otherInventory.Entity)
                {
                    MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);
                }

                return false;
            }

            // An index of -1, the default, is passed on when no slot was chosen.
            return MyInventory.Transfer(inventory, otherInventory, item, index, currentTransferAmount);
        }

        private void DropItem(MyInventoryControl inventory, MyInventoryItem item)
        {
            // Records the source and the item for DropItem(int), then asks first. Holding Shift
            // opens an amount dialog and drops only a positive amount; otherwise a yes/no box
            // offers to drop the whole stack.
            m_sourceInv = inventory.Inventory;
            m_transferItem = item;

            // Toggle for a dialog that asks for item amount
            if ( MyInput.Static.IsKeyDown(MyKeys.Shift) )
            {
                ShowAmountTransferDialog(MyMedievalTexts.InventoryScreen_ConfirmDrop_Amount, item.Amount, 
                                delegate (int amount) { if (amount > 0f) { DropItem(amount); } });
            }
            else
            {
                // Ask confirmation
                MyInventoryItemDefinition def = item.GetDefinition();
                ShowConfirmBox(MyTexts.Get(MyMedievalTexts.InventoryScreen_ConfirmDrop, def?.DisplayNameText, item.Amount),
                                delegate () { DropItem(item.Amount); });
            }
        }

        private void TryDeleteItem(MyInventoryControl inventory, MyInventoryItem item)
        {
            // In creative mode the item is deleted at once; otherwise deletion waits for Yes in a
            // confirmation box.
            if (MySession.Static.CreativeMode)
            {
                DeleteItem(inventory, item);
            }
            else
            {
                MyMessageBox.Show(
                    MyTexts.GetString(MyMedievalTexts.CraftingScreen_DeleteConfirmationMessage),
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionWarning),
                    MyMessageBoxButtons.YesNo,
                    MyMessageBoxIcon.Question,
                    MyMessageBoxDefaultButton.Button1,
                    delegate (MyDialogResult result)
                    {
                        if (result == MyDialogResult.Yes)
                        {
                            DeleteItem(inventory, item);
                        }
                    });
            }
        }

        private void DeleteItem(MyInventoryControl inventory, MyInventoryItem item)
        {
            // Removes the whole stack, and only from MyInventory instances; other inventory types
            // are left unchanged.
            m_sourceInv = inventory.Inventory;
            m_transferItem = item;

            MyInventory inv = m_sourceInv as MyInventory;
            if( inv != null )
            {
                inv.Remove(item, item.Amount);
            }
        }

        public bool IsControlledCharacterOwned(MyInventoryBase inventory)
        {
            // True only for an inventory that is not an area inventory and whose container entity
            // is the currently controlled entity.
            if (inventory != null && inventory.Container != null && inventory.Container.Entity == MySession.Static.ControlledEntity && !(inventory is MyAreaInventory))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops an item into the world.
        /// </summary>
        /// <param name="amount">Amount to drop.</param>
        private void DropItem(int amount)
        {
            // The throw sound plays even for an amount of 0; only a positive amount spawns the
            // item from m_sourceInv.
            MyGuiAudio.PlaySound(MyGuiSounds.HudThrowStuff);

            if (amount > 0)
            {
                m_sourceInv.SpawnItem(m_transferItem.ItemId, amount);
            }
        }

        public static void ShowAmountTransferDialog(MyStringId text, int maxAmount, Action<int> onConfirmed)
        {
            // The dialog accepts whole numbers from 0 to maxAmount and passes the chosen value to
            // onConfirmed.
            MyIntInputDialog dialog = new MyIntInputDialog(MyTexts.GetString(text), 0, maxAmount);
            dialog.ResultCallback += onConfirmed;
            MyGuiSandbox.AddScreen(dialog);
        }

        /// <summary>
        /// Shows a basic Yes/No message box.
        /// </summary>
        /// <param name="text">Body text.</param>
        /// <param name="callback">Callback for Yes button being clicked.</param>
        private MyMessageBox ShowConfirmBox(StringBuilder text, Action callback)
        {
            // Any result other than Yes skips the callback.
            return MyMessageBox.Show(text.ToString(),
                MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                MyMessageBoxButtons.YesNo,
                MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.Button1,
                delegate (MyDialogResult result)
                {
                    if (result == MyDialogResult.Yes)
                    {
                        callback();
                    }
                });
        }

        public MyEntity GetInteractedEntity()
        {
            // Null when the screen was opened without an entity.
            return m_interactedEntity;
        }

        #region Inner Types
        /// <summary>
        /// Feeds the target list one entry per target inventory, looked up in the shared control
        /// mapping. The count includes inventories that have no control, and GetControlForIndex
        /// returns null for those.
        /// </summary>
        private class TargetInventoryListDatasource : IListDatasource
        {
            private List<MyInventoryBase> m_targetInventories;
            private Dictionary<MyInventoryBase, MyInventoryControl> m_controlMapping;
            public TargetInventoryListDatasource(List<MyInventoryBase> targetInventories, 
                Dictionary<MyInventoryBase, MyInventoryControl> controlMapping)
            {
                m_targetInventories = targetInventories;
                m_controlMapping = controlMapping;
            }

            public int NumberOfItems => m_targetInventories?.Count ?? 0;
            public MyGuiControlBase GetControlForIndex(MyList list, int index)
            {
                // An index out of range gives null instead of throwing.
                if( index < 0 || index >= m_targetInventories.Count )
                {
                    return null;
                }

                MyInventoryBase baseInv = m_targetInventories[index];
                MyInventoryControl control;
                if( !m_controlMapping.TryGetValue(baseInv, out control) )
                {
                    return null;
                }

                return control;
            }
        }

        /// <summary>
        /// Exposes the single local inventory control as a one-item list. The index is ignored, and
        /// the same control is returned for any index.
        /// </summary>
        private class PlayerInventoryListDatasource : IListDatasource
        {
            private MyInventoryControl m_inventoryControl;
            public PlayerInventoryListDatasource(MyInventoryControl inventoryControl)
            {
                m_inventoryControl = inventoryControl;
            }

            public int NumberOfItems => (m_inventoryControl == null) ? 0 : 1;
            public MyGuiControlBase GetControlForIndex(MyList list, int index)
            {
                return m_inventoryControl;
            }
        }
        #endregion
    }
}
