/*
 * Shows an inventory as a paged grid inside a context menu, with a capacity label, and lets the
 * player use items by secondary click and move them by drag and drop. CreateControl reads the
 * controller definition, wires the grid events and subscribes to the data source's ContentsChanged
 * and the screen manager's focus changes. AfterRemovedFromMenu undoes those subscriptions. The
 * drag state is static, so it is shared by every instance. Each focus change rebinds the
 * controller to the focused screen's "DragAndDrop" and "Toolbar" controls. Only the controller
 * whose grid a drag started from acts on the drop, by transferring, dropping or placing the item
 * on the toolbar.
 */
using System;
using System.Linq;
using System.Text;
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.Helpers;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Controllers;
using Sandbox.Definitions;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Screens.Helpers;
using VRage;
using Sandbox.Game.World;
using Medieval.GUI.ContextMenu.DataSources;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Skins;
using VRage.FileSystem;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_InventoryController))]
    public class MyInventoryController : MyGridController<MyInventoryItem>
    {
        #region Fields

        /// <summary>
        /// Static, so one drag at a time is tracked across all inventory controllers. It is set in
        /// StartDragging and cleared at the end of a handled drop.
        /// </summary>
        private static MyDragAndDropInfo m_dragAndDropInfo;
        private static MyInventoryItem m_transferItem;

        /// <summary>
        /// Shown when a dropped item cannot be turned into a toolbar item. It is created in
        /// CreateControl.
        /// </summary>
        protected MyHudNotification m_invalidToolbarItemNotification;

        private MyGuiControlLabel m_capacityLabel;
        /// <summary>
        /// Found by name on the focused screen. It stays null until a focus change happens and a
        /// screen that has these controls is focused.
        /// </summary>
        private MyGuiControlToolbar m_toolbar;
        private MyGuiControlGridDragAndDrop m_dragAndDrop;

        #endregion

        #region Properties

        protected MyInventoryDataSource InvDataSource { get; set; }
        public bool EnableDragAndDrop { get; protected set; }
        public bool EnableUse { get; protected set; }
        /// <summary>
        /// Copied into m_grid.Enabled on every Update, so set this instead of the grid's own flag,
        /// or the next Update overwrites the grid's flag.
        /// </summary>
        public bool GridEnabled { get; protected set; }

        #endregion Properties

        #region Methods

        public override MyGuiControlParent CreateControl()
        {
            MyGuiControlParent parent = base.CreateControl();

            var definition = m_definition as MyInventoryControllerDefinition;
            // The flags are read once at creation, so later changes to the definition have no
            // effect on an existing control.
            EnableDragAndDrop = definition.EnableDragAndDrop;
            EnableUse = definition.EnableUse;
            GridEnabled = true;

            m_invalidToolbarItemNotification = new MyHudNotification(MyMedievalTexts.NotificationInvalidToolbarItem,
                2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
            m_grid.ShowEmptySlots = MyGrid.GridEmptyItemMode.ShowAll;
            m_grid.EnableSelectEmptyCell = false;
            m_grid.ShowTooltipWhenDisabled = true;
            m_grid.UserData = this;
            m_grid.CanHaveFocus = true;
            m_grid.EmptyItemIcon = null;
            m_grid.SetEmptyItemToolTip(null);

            // The drag handlers are attached only when drag and drop is enabled. The handlers also
            // check the flag.
            if (EnableDragAndDrop)
            {
                m_grid.ItemDragged += GridOnItemDragged;
                m_grid.ItemReleased += GridOnItemReleased;
            }
            m_grid.MouseOverIndexChanged += GridOnMouseOverIndexChanged;

            // Capacity label
            MyGuiControlLabel.StyleDefinition labelStyle = null;
            if (MyGuiSkinManager.Skin != null)
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(definition.LabelStyleId, out labelStyle);
            // The label is placed at the grid label's position, shifted right by the grid's width,
            // and is right-aligned, so its right edge lines up with the grid's right edge.
            m_capacityLabel = new MyGuiControlLabel(m_gridLabel.Position + new Vector2((m_grid.Size.X), 0), textScale: 1.0f, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
            m_capacityLabel.ApplyStyle(labelStyle);

            // data source
            InvDataSource = DataSource as MyInventoryDataSource;
            if (InvDataSource != null)
            {
                // Runs once before subscribing, so the page and the capacity text are filled at
                // once rather than on the first change.
                OnContentsChanged();
                InvDataSource.ContentsChanged += OnContentsChanged;
            }

            // The capacity label is shown only when the grid label sits in a MyGuiControlParent.
            if (m_gridLabel.Owner is MyGuiControlParent owner)
            {
                owner.Controls.Add(m_capacityLabel);
            }

            // A static event keeps this instance referenced until AfterRemovedFromMenu removes the
            // handler.
            MyScreenManager.FocusedScreenChanged += OnFocusedScreenChanged;

            return parent;
        }
        
        /// <summary>
        /// Reverses the subscriptions made in CreateControl and OnFocusedScreenChanged, and drops
        /// the data source reference.
        /// </summary>
        public override void AfterRemovedFromMenu(MyContextMenu menu)
        {
            base.AfterRemovedFromMenu(menu);
            
            if (InvDataSource != null)
            {
                InvDataSource.ContentsChanged -= OnContentsChanged;
                InvDataSource = null;
            }
            if (m_dragAndDrop != null)
            {
                m_dragAndDrop.ItemDropped -= OnItemDropped;
                m_dragAndDrop = null;
            }

            MyScreenManager.FocusedScreenChanged -= OnFocusedScreenChanged;
        }

        public override void Update()
        {
            base.Update();
            m_grid.Enabled = GridEnabled;
        }

        private void OnFocusedScreenChanged()
        {
            var currentlyFocusedScreen = MyScreenManager.GetScreenWithFocus();
            // When no screen has focus, the previous drag-and-drop and toolbar bindings are kept.
            if (currentlyFocusedScreen == null)
                return;

            // Detaching from the previous control first ensures that a drop on a screen that is no
            // longer focused does not reach this controller, and that the handler is never
            // attached twice.
            if (m_dragAndDrop != null)
                m_dragAndDrop.ItemDropped -= OnItemDropped;
            m_dragAndDrop = currentlyFocusedScreen.Controls.GetControlByName("DragAndDrop") as MyGuiControlGridDragAndDrop;
            if (m_dragAndDrop != null)
                m_dragAndDrop.ItemDropped += OnItemDropped;
            m_toolbar = currentlyFocusedScreen.Controls.GetControlByName("Toolbar") as MyGuiControlToolbar;
        }
        
        private void GridOnItemReleased(MyGrid grid, MyGrid.EventArgs args)
        {
            if (!EnableUse)
                return;

            if (InvDataSource == null)
                return;

            // A secondary-click release consumes the selected item on behalf of the local
            // character.
            if (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK)
            {
                if (grid.SelectedItem.UserData is MyInventoryItem item)
                {
                    InvDataSource.ConsumeItem(item, MySession.Static.LocalCharacterEntityId);
                }
            }
        }

        private void GridOnMouseOverIndexChanged(MyGrid grid, MyGrid.EventArgs args)
        {
            if (InvDataSource == null)
                return;
        }

        private void GridOnItemDragged(MyGrid grid, MyGrid.EventArgs args)
        {
            if (!EnableDragAndDrop)
                return;

            StartDragging(MyDropHandleType.MouseRelease, grid, ref args);
        }

        private void OnContentsChanged()
        {
            // Paging is rebuilt first because a change in item count can add or remove pages. Then
            // the current page is reloaded.
            RecreatePaging();
            LoadPage(CurrentPage, true);

            if (InvDataSource == null)
                return;

            // Int32.MaxValue stands for no limit. For example, 7 items show "7" when unlimited,
            // and "7 / 20" with a limit of 20.
            if (InvDataSource.MaxItemCount == Int32.MaxValue)
            {
                m_capacityLabel.Text = string.Format("{0}", InvDataSource.Length);
            }
            else
            {
                m_capacityLabel.Text = string.Format("{0} / {1}", InvDataSource.Length, InvDataSource.MaxItemCount);
            }
        }

        private void StartDragging(MyDropHandleType dropHandlingType, MyGrid grid, ref MyGrid.EventArgs args)
        {
            if (!EnableDragAndDrop)
                return;

            m_dragAndDropInfo = new MyDragAndDropInfo()
            {
                Grid = grid,
                ItemIndex = args.ItemIndex
            };

            var draggedItem = m_dragAndDropInfo.Grid.GetItemAt(m_dragAndDropInfo.ItemIndex.Value);

            // Without a bound drag-and-drop control, no drag visual starts, but the drag info is
            // still recorded.
            m_dragAndDrop?.StartDragging(dropHandlingType, args.Action, draggedItem, m_dragAndDropInfo);

            if (m_toolbar == null)
                return;

            // disable toolbar when dragging from control with different inventory owner
            if (grid.UserData is MyInventoryController controller && controller.DataSource != null)
            {
                var invDataSource = controller.DataSource as MyInventoryDataSource;
                if (invDataSource != null && invDataSource.GetInventoryOwner() != MySession.Static.LocalCharacter)
                {
                    m_toolbar.Enabled = false;
                }
            }
        }
        
        private void OnItemDropped(object sender, MyDragAndDropEventArgs args)
        {
            if (!EnableDragAndDrop)
                return;

            if (InvDataSource == null)
                return;

            var inventoryItem = args.Item.UserData as MyInventoryItem;
            if (inventoryItem == null)
                return;

            var srcGrid = args.DragFrom.Grid;
            var srcController = srcGrid.UserData as MyInventoryController;

            // Every controller bound to the same drag-and-drop control receives each drop, so only
            // the source controller handles it.
            if (srcController != this)
                return;

            if (args.DropTo.Grid != null)
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudTakeItem);

                var dstGrid = args.DropTo.Grid;
                // Dropping onto the focused toolbar converts the item into a toolbar item at the
                // target slot instead of moving it.
                if (dstGrid.Owner != null && dstGrid.Owner == m_toolbar)
                {
                    var toolbarItem = MyToolbarItemFactory.CreateToolbarItemFromInventoryItem(inventoryItem);
                    if (toolbarItem != null)
                        MyToolbarHelper.DropItemToToolbar(toolbarItem, args.DropTo.ItemIndex.Value, false);
                    else
                        ShowInvalidToolbarItemNotification();
                }
                else
                {
                       var dstController = dstGrid.UserData as MyInventoryController;
                    if (dstController != null)
                    {
                        // The target index counts across pages. For example, on page 2 with 10
                        // cells per page and the mouse over cell 3, the index is 23.
                        var itemIndex = (dstController.CurrentPage*dstGrid.MaxItemCount) + dstGrid.MouseOverIndex;
                        // A secondary-click drag asks for an amount first. The transfer runs
                        // later, in the dialog callback, using the index captured here.
                        if (args.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                        {
                            ShowAmountTransferDialog(inventoryItem.Amount, (amount) =>
                            {
                                srcController.InvDataSource.TransferTo(dstController.InvDataSource, inventoryItem.ItemId,
                                    itemIndex, amount);
                            });
                        }
                        else
                        {
                            srcController.InvDataSource.TransferTo(dstController.InvDataSource, inventoryItem.ItemId,
                                itemIndex, inventoryItem.Amount);
                        }
                    }
                }
            }
            else
            {
                // A drop outside any grid removes the item from the inventory through DropItem,
                // for either the chosen amount or the whole stack.
                if (args.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                {
                    ShowAmountTransferDialog(inventoryItem.Amount, (amount) =>
                    {
                        srcController.InvDataSource.DropItem(inventoryItem, amount);
                    });
                }
                else
                {
                    srcController.InvDataSource.DropItem(inventoryItem, inventoryItem.Amount);
                }
            }
            m_dragAndDropInfo = null;

            // reenable toolbar
            if (m_toolbar != null)
            {
                // The toolbar gets its own chance to handle the drop and is re-enabled, which
                // undoes the disabling done in StartDragging.
                m_toolbar.HandleDragAndDrop(sender, args);
                m_toolbar.Enabled = true;
            }
        }
        
        /// <summary>
        /// Without a data source, the base class supplies the cell.
        /// </summary>
        protected override MyGrid.Item CreateGridItem(int index)
        {
            if(DataSource == null)
                return base.CreateGridItem(index);
            return MyInventoryItemHelper.CreateItem(DataSource.GetData(index));
        }

        /// <summary>
        /// onConfirmed is attached to the dialog's ResultCallback, so it runs when the dialog
        /// returns a value, not during this call.
        /// </summary>
        public static void ShowAmountTransferDialog(int maxAmount, Action<int> onConfirmed)
        {
            MyIntInputDialog dialog = new MyIntInputDialog(MyTexts.GetString(MyCommonTexts.DialogAmount_AddAmountCaption), 0, maxAmount, 0);
            dialog.ResultCallback += onConfirmed;
            MyGuiSandbox.AddScreen(dialog);
        }

        public void ShowInvalidToolbarItemNotification()
        {
            MyHud.Notifications.Add(m_invalidToolbarItemNotification);
        }
        #endregion Methods
    }
}
