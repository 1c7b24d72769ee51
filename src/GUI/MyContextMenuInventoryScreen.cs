/*
 * Builds an inventory screen showing one context menu per concrete inventory, for a primary
 * inventory and an optional second, interacted one, plus a toolbar and a drag-and-drop control.
 * The constructor passes each source to AddContextMenu, which flattens aggregates into their
 * MyInventory components. A set of inventories already shown keeps two sources that share
 * inventories from producing duplicate menus. Each menu goes into both Controls and the base
 * m_menus list before positions are laid out. Closing clears the shared collections and the
 * interacted reference.
 */
using Medieval.GUI.ContextMenu;
using Sandbox.Game;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Input.Input;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI
{
	public class MyContextMenuInventoryScreen : MyContextMenuScreen
	{
		private string m_menuSubtype = "CharacterInventoryMenu";

		/// <summary>
		/// Reusable buffer for flattened aggregate components, emptied at the end of every
		/// AddContextMenu call.
		/// </summary>
		private List<MyEntityComponent> m_tmpComponents;

		/// <summary>
		/// Inventories that already have a menu; the checks against it make each inventory appear
		/// only once.
		/// </summary>
		private HashSet<MyInventory> m_inventories;

		private MyInventoryBase m_interactedInventory;

		public MyGuiControlToolbar ToolbarControl { get; protected set; }

		public MyGuiControlGridDragAndDrop DragAndDrop { get; protected set; }

		public MyContextMenuInventoryScreen(MyInventoryBase inventory, MyInventoryBase interactedInventory = null)
		{
			this.m_tmpComponents = new List<MyEntityComponent>();
			this.m_inventories = new HashSet<MyInventory>();
			this.m_interactedInventory = interactedInventory;
			base.CanBeHidden = false;
			base.CanHideOthers = true;
			this.m_canShareInput = true;
			// With a null inventory construction ends here, so no menus are built and
			// ToolbarControl and DragAndDrop stay null.
			if (inventory == null)
			{
				return;
			}
			this.AddContextMenu(inventory);
			if (interactedInventory != null && interactedInventory != inventory)
			{
				this.AddContextMenu(interactedInventory);
			}
			// Runs after both menus exist; the toolbar position then subtracts base.m_position to
			// turn a bottom-centre screen point into coordinates relative to this screen.
			base.UpdateMenuPositions();
			this.ToolbarControl = new MyGuiControlToolbar
			{
				Name = "Toolbar",
				Position = new Vector2(0.5f, 0.99f) - base.m_position,
				OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
				IsActiveControl = true
			};
			base.Controls.Add(this.ToolbarControl);
			this.DragAndDrop = new MyGuiControlGridDragAndDrop(MyGuiConstants.DRAG_AND_DROP_BACKGROUND_COLOR, MyGuiConstants.DRAG_AND_DROP_TEXT_OFFSET, true)
			{
				Name = "DragAndDrop",
				BackgroundTexture = null,
				DrawBackgroundTexture = false,
				FontStyle = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White, MyFontType.Normal)
			};
			// Pressing the inventory action while this screen is open closes it.
			this.m_inputContext.RegisterAction(MyStringHash.GetOrCompute("InventoryScreen"), MyInputStateFlags.Pressed, () => {
				this.CloseScreen();
			});
			base.Controls.Add(this.DragAndDrop);
		}

		protected void AddContextMenu(MyInventoryBase inventory)
		{
			if (this.m_inventories.Contains(inventory))
			{
				return;
			}
			MyInventoryAggregate inventoryAggregate = inventory as MyInventoryAggregate;
			if (inventoryAggregate == null)
			{
				this.m_inventories.Add(inventory as MyInventory);
				MyContextMenu inventoryMenu = MyContextMenuFactory.CreateContextMenu(inventory.Entity, this.m_menuSubtype, new object[]
				{
					inventory
				});
				base.Controls.Add(inventoryMenu);
				base.m_menus.Add(inventoryMenu);
			}
			else
			{
				// Fills m_tmpComponents with the aggregate's nested components; only those that
				// are MyInventory and not yet shown get a menu, all created on the aggregate's
				// entity.
				inventoryAggregate.GetComponentsFlattened<MyEntityComponent>(this.m_tmpComponents);
				foreach (MyEntityComponent current in this.m_tmpComponents)
				{
					if (current is MyInventory && !this.m_inventories.Contains(current))
					{
						this.m_inventories.Add(current as MyInventory);
						MyContextMenu componentMenu = MyContextMenuFactory.CreateContextMenu(inventory.Entity, this.m_menuSubtype, new object[]
						{
							current
						});
						base.Controls.Add(componentMenu);
						base.m_menus.Add(componentMenu);
					}
				}
			}
			// Cleared so the next call starts with an empty buffer.
			this.m_tmpComponents.Clear();
		}

		public override string GetFriendlyName()
		{
			return "Inventory Screen";
		}

		public MyInventoryBase GetInteractedInventory()
		{
			return this.m_interactedInventory;
		}

		protected override void OnClosed()
		{
			this.m_tmpComponents.Clear();
			this.m_inventories.Clear();
			this.m_interactedInventory = null;
			base.OnClosed();
		}
	}
}
