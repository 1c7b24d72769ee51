/*
 * Displays one inventory as a grid of item cells under an optional name label and count label, and
 * keeps the grid in step with the inventory. Assigning Inventory moves the ContentsChanged and
 * BeforeRemovedFromContainer subscriptions, and each contents change calls Refresh. Refresh
 * rebuilds the cells, reusing those whose item is still present, then recomputes rows, labels and
 * overall size. Grid selection is mirrored into SelectedItem, and removal of the inventory from
 * its container is forwarded as InventoryRemoved. Ground inventories are also polled on every
 * Update.
 */
using Medieval.Entities.Inventory;
using Medieval.GUI.Helpers;
using Sandbox;
using Sandbox.Definitions;
using VRage.Game.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Components;
using VRage.Components.Block;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Utils;
using VRage.Input;
using VRage.Profiler;
using VRageMath;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Graphics.GUI;
using Sandbox.Game.World;
using Medieval.Entities.Components.Crafting;
using System.ComponentModel;

namespace Medieval.GUI.Ingame.Inventory
{
	public class MyInventoryControl : MyGuiControlBase
	{
		protected MyGuiControlLabel m_nameLabel;
		protected MyGuiControlLabel m_infoLabel;
		/// <summary>
		/// Each cell is read back with its MyInventoryItem in UserData; both selection and cell
		/// reuse depend on that.
		/// </summary>
		protected MyAdvancedGrid m_inventoryGrid;
		protected MyGuiControlLabel m_inventoryConstrainedLabel;

		protected MyInventoryBase m_inventory;
		protected MyInventoryItem m_selectedItem;
		protected MyStringId m_labelStyle = MyStringId.GetOrCompute("MainMenuLabel");

		/// <summary>
		/// This is the width of the whole control. RefreshLayout always resets Size.X to it.
		/// </summary>
		protected float m_fixedWidth;
		/// <summary>
		/// This is the requested column count. A grid style can override it, and
		/// SetInventoryConstrained shows its label only when it is 7 or more.
		/// </summary>
		protected int m_maxColumns;

		protected MyGridStyle m_gridStyle;

		public MyGuiBorderThickness Padding;

		/// <summary>
		/// The getter reads only the name label. The setter shows or hides both labels and re-runs
		/// RefreshLayout, which drops the label row from the height when they are hidden.
		/// </summary>
		public bool ShowLabels
		{
			get
			{
				return m_nameLabel.Visible;
			}
			set
			{
				m_nameLabel.Visible = value;
				m_infoLabel.Visible = value;

				RefreshLayout();
			}
		}

		public event Action<MyInventoryControl> InventoryContentsChanged;
		public event Action<MyInventoryControl, MyInventoryItem> SelectedItemChanged;
		public event Action InventoryRemoved;

		public MyInventoryBase Inventory
		{
			get { return m_inventory; }
			// The setter is private, so the inventory is fixed after construction. Handlers move
			// from the old inventory to the new one only when the reference actually changes.
			private set
			{
				if (m_inventory != value)
				{
					UnbindEvents();

					m_inventory = value;

					BindEvents();
				}
			}
		}

		public MyInventoryItem SelectedItem
		{
			get { return m_selectedItem; }
			// Assigning the current item again raises nothing. Any other value, including null,
			// raises SelectedItemChanged.
			set
			{
				if (m_selectedItem != value)
				{
					m_selectedItem = value;

					SelectedItemChanged?.Invoke(this, m_selectedItem);
				}
			}
		}

		public MyAdvancedGrid InventoryGrid
		{
			get { return m_inventoryGrid; }
		}

		public MyEntity InventoryOwner
		{
			get
			{
				if (m_inventory == null || m_inventory.Container == null)
					return null;
				return m_inventory.Container.Entity;
			}
		}

		public bool IsControlledEntityOwner
		{
			// This is also true when both sides are null, for example an inventory without a
			// container while nothing is controlled.
			get { return MySession.Static.ControlledEntity == InventoryOwner; }
		}

		public MyInventoryControl(MyInventoryBase inventory, float fixedWidth, int columns = 2)
			: base(originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
		{
			// Without a skin or without this style, m_gridStyle stays null and the grid keeps
			// m_maxColumns columns.
			if (MyGuiSkinManager.Skin != null && 
				MyGuiSkinManager.Skin.GridStyles.TryGetValue(MyStringId.GetOrCompute("ContextMenuInventoryGrid"), out var style))
			{
				m_gridStyle = (MyGridStyle)style;
			}

			Padding = new MyGuiBorderThickness(8f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 4f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;

			// Binding happens here, before the child controls exist. The refresh calls below rely
			// on CreateControls having run first.
			Inventory = inventory;
			m_fixedWidth = fixedWidth;
			m_maxColumns = columns;

			ShowTooltipWhenDisabled = true;

			CreateControls();
			RefreshInventoryContents();
			RefreshInternals();
		}

		private void CreateControls()
		{
			m_nameLabel = new MyGuiControlLabel(position: new Vector2(Padding.Left, Padding.Top), size: new Vector2(m_fixedWidth, .03f))
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
				AutoEllipsis = true,
				Text = "Name"
			};
			m_nameLabel.ApplyStyle(m_labelStyle);

			Elements.Add(m_nameLabel);

			// These initial label positions are provisional; RefreshLayout places both labels at
			// the grid's left and right edges.
			m_infoLabel = new MyGuiControlLabel(position: new Vector2(Size.X - Padding.Right, Padding.Top), size: new Vector2(m_fixedWidth, .03f))
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP,
				AutoEllipsis = true,
				Text = "Info"
			};
			m_infoLabel.ApplyStyle(m_labelStyle);
			Elements.Add(m_infoLabel);

			// Grid
			m_inventoryGrid = new MyAdvancedGrid(style: m_gridStyle, size: new Vector2(m_fixedWidth, .03f))
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				ShowEmptySlots = MyGrid.GridEmptyItemMode.NeverShow,
				ShowTooltipWhenDisabled = true,
				EnableSelectEmptyCell = false,
				ColumnsCount = m_maxColumns,
				RowsCount = 2,
				Border = { Enabled = false },
				UserData = this
			};
			// When a style is known, the column count becomes however many cells fit the fixed
			// width, so the requested count is only a fallback. A fitted count of zero keeps the
			// requested one.
			if (m_gridStyle != null)
			{
				var maxGridCount = MyGrid.GetMaxColumnRowCount(new Vector2(m_fixedWidth, .03f), m_gridStyle);
				if (maxGridCount.X > 0) m_inventoryGrid.ColumnsCount = maxGridCount.X;
			}

			m_inventoryGrid.ItemSelected += OnGridItemSelected;
			Elements.Add(m_inventoryGrid);

			// The constrained label is laid over the grid's area and stays hidden until
			// SetInventoryConstrained shows it.
			m_inventoryConstrainedLabel = new MyGuiControlLabel(position: m_inventoryGrid.Position, size: m_inventoryGrid.Size,
																text: MyTexts.GetString(MyMedievalTexts.Inventory_ConstrainedLabel));
			m_inventoryConstrainedLabel.ApplyStyle(m_labelStyle);
			m_inventoryConstrainedLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			m_inventoryConstrainedLabel.ColorMask = new VRageMath.Color(160, 0, 0);
			m_inventoryConstrainedLabel.Visible = false;
			Elements.Add(m_inventoryConstrainedLabel);
		}

		/// <summary>
		/// All subscribers to the two public events are dropped before the base class clears its
		/// own.
		/// </summary>
		protected override void ClearEvents()
		{
			InventoryContentsChanged = null;
			SelectedItemChanged = null;
			base.ClearEvents();
		}

		/// <summary>
		/// With cleanUp, the grid is emptied and the contents handler is detached; m_inventory must
		/// be non-null on this path.
		/// </summary>
		public override void OnRemoving(bool cleanUp = true)
		{
			if (cleanUp)
			{
				m_inventoryGrid.Clear();

				m_inventory.ContentsChanged -= OnInventoryContentsChanged;
			}
			base.OnRemoving(cleanUp);
		}

		protected override void OnSizeChanged()
		{
			// Layout is recomputed before the base size notification runs.
			RefreshInternals();
			base.OnSizeChanged();
		}

		protected override void OnEnabledChanged()
		{
			base.OnEnabledChanged();

			// Every child, including the grid and the constrained label, takes this control's
			// Enabled state.
			foreach (var element in Elements)
			{
				element.Enabled = Enabled;
			}
		}

		public virtual void SetInventoryConstrained(bool isConstrained)
		{
			// A constrained inventory disables the whole control. The red label is then explicitly
			// enabled and shown, but only for grids of 7 or more requested columns.
			Enabled = !isConstrained;

			if (m_inventoryConstrainedLabel != null && m_maxColumns >= 7)
			{
				m_inventoryConstrainedLabel.Enabled = true;
				m_inventoryConstrainedLabel.Visible = isConstrained;
			}
		}

		public override MyGuiControlBase HandleInput()
		{
			// The base result is ignored. This control reports itself as handling input whenever
			// any child element handled it, and otherwise returns null.
			base.HandleInput();

			var elementRes = HandleInputElements();
			if (elementRes != null)
			{
				return this;
			}

			return null;
		}

		public override void Update()
		{
			base.Update();

			// Ground inventories get CheckUpdate and then OnContentsChanged called on every
			// update, not only when something changed.
			if (this.Inventory is MyGroundInventory groundInventory)
			{
				// This is why this method exists.
				groundInventory.CheckUpdate();
				this.Inventory.OnContentsChanged();
			}
		}

		private void RefreshInternals()
		{
			// This returns until CreateControls has run. The order matters: labels take the grid's
			// fitted width, and layout takes its fitted height.
			if (m_nameLabel == null)
				return;

			RefreshGrid();
			RefreshLabels();
			RefreshLayout();
		}

		private void RefreshLayout()
		{
			// Height is the grid height plus twice the vertical padding, plus the label height and
			// one more padding when labels show. For example, a grid of 0.2, padding sum 0.01 and
			// label 0.03 give 0.22 hidden and 0.26 shown.
			float sizeY = m_inventoryGrid.Size.Y + Padding.VerticalSum * 2f;
			if (m_nameLabel.Visible)
					sizeY += m_nameLabel.Size.Y + Padding.VerticalSum;
			Size = new Vector2(m_fixedWidth, sizeY);

			// This is the top edge relative to the control's center, shifted by the padding.
			Vector2 offsetTopLeft = ComputeControlPositionFromTopLeft(Vector2.Zero);
			m_nameLabel.Position = new Vector2(-m_inventoryGrid.Size.X / 2, offsetTopLeft.Y);
			m_infoLabel.Position = new Vector2(m_inventoryGrid.Size.X / 2, offsetTopLeft.Y);

			if (m_nameLabel.Visible)
				m_inventoryGrid.Position = new Vector2(0, m_nameLabel.Position.Y + m_nameLabel.Size.Y + Padding.Top);
			else
				m_inventoryGrid.Position = new Vector2(0, offsetTopLeft.Y);
		}

		private void RefreshGrid()
		{
			if (Inventory == null)
			{
				// With no inventory the grid is disabled and nothing else is recomputed.
				if (m_inventoryGrid != null)
					m_inventoryGrid.Enabled = false;
				return;
			}

			// Re-applying Enabled to every child undoes the grid disable left by an earlier null
			// inventory.
			OnEnabledChanged();

			// Capacity is taken as the larger of the limit and the actual count, so an over-full
			// inventory still gets room for every item.
			m_inventoryGrid.MaxItemCount = Math.Max(Inventory.MaxItemCount, Inventory.ItemCount);

			m_inventoryGrid.RowsCount = GetNeededRows();
			m_inventoryGrid.SizeToFit();
		}

		private void RefreshInventoryContents()
		{
			// The selection is remembered by index, not by item.
			var oldSelection = m_inventoryGrid.SelectedIndex;

			// Existing cells are keyed by their inventory item so unchanged items keep their cell
			// instead of getting a new one. The dictionary comes from a pool, so it is cleared
			// before use and returned afterwards.
			var itemCache = PoolManager.Get<Dictionary<MyInventoryItem, MyGrid.Item>>();
			itemCache.Clear();
			{
				// Only cells up to the grid's capacity are scanned.
				var itemCount = Math.Min(m_inventoryGrid.MaxItemCount, m_inventoryGrid.GetItemsCount(withoutEmptyItems: true));
				for (int i = 0; i < itemCount; i++)
				{
					var item = m_inventoryGrid.GetItemAt(i);
					if (item != null && item.UserData is MyInventoryItem inventoryItem)
						itemCache[inventoryItem] = item;
				}
			}

			m_inventoryGrid.Clear();

			if (Inventory == null)
				return;

			// Hacky way to hide the empty slot icon.
			m_inventoryGrid.EmptyItemIcon = null;
			m_inventoryGrid.SetEmptyItemToolTip(null);

			m_inventoryGrid.MaxItemCount = Inventory.MaxItemCount;

			// Cells are added in the order of Inventory.Items; items without a cached cell get a
			// new one.
			foreach (var inventoryItem in Inventory.Items)
			{
				if (!itemCache.TryGetValue(inventoryItem, out var gridItem))
				{
					gridItem = MyInventoryItemHelper.CreateItem(inventoryItem);
				}

				m_inventoryGrid.Add(gridItem);
			}

			// Avoid allocations.
			itemCache.Clear();
			PoolManager.Return(ref itemCache);

			// A previous selection is kept at the same index if that index is still valid, or
			// moved to the last item otherwise. For example, with index 4 selected in five items,
			// removing two of them selects index 2.
			if (oldSelection != null)
			{
				if (m_inventoryGrid.IsValidIndex(oldSelection.Value))
					m_inventoryGrid.SelectedIndex = oldSelection;
				else
					m_inventoryGrid.SelectLastItem();
			}
			else
			{
				m_inventoryGrid.SelectedIndex = null;
			}

			// When nothing ends up selected, SelectedItem is cleared so listeners see the empty
			// selection.
			if (m_inventoryGrid.SelectedIndex == null)
				SelectedItem = null;
		}

		private void RefreshLabels()
		{
			if (Inventory == null)
				return;

			m_nameLabel.Text = GetInventoryGuiName();

			// Above 256 slots only the count is shown, such as "12"; otherwise it reads like "12 /
			// 20".
			if (Inventory.MaxItemCount > 256)
				m_infoLabel.Text = String.Format("{0}", Inventory.ItemCount);
			else
				m_infoLabel.Text = String.Format("{0} / {1}", Inventory.ItemCount, Inventory.MaxItemCount);

			// Both labels take the fitted grid width so they line up with the grid edges.
			m_nameLabel.Size = new Vector2(m_inventoryGrid.Size.X, m_nameLabel.Size.Y);
			m_infoLabel.Size = new Vector2(m_inventoryGrid.Size.X, m_infoLabel.Size.Y);
		}

		private int GetNeededRows()
		{
			// isUnlimited is true for capacities below 256, and then the row count also covers the
			// full capacity. For example, 3 columns, capacity 10 and 4 items give max(1, 2, 4) = 4
			// rows. At 256 or more, one extra cell is counted and at least 3 rows are used, so 3
			// columns and 7 items give max(3, ceil(8/3)) = 3.
			var isUnlimited = Inventory.MaxItemCount < 256;
			var itemCount = Inventory.Items.Count + (isUnlimited ? 0 : 1);
			var rows = Math.Max(isUnlimited ? 1 : 3, (int)Math.Ceiling((float)itemCount / m_inventoryGrid.ColumnsCount));

			// Show at least the maximum amount of rows, as unlimited storage can't really exist visually.
			if (isUnlimited)
				rows = Math.Max((int)Math.Ceiling((float)Inventory.MaxItemCount / m_inventoryGrid.ColumnsCount), rows);

			return rows;
		}

		private Vector2 ComputeControlPositionFromTopLeft(Vector2 offset)
		{
			// The result is measured in center-relative coordinates: the top-left corner, inset by
			// padding, plus the given offset.
			return Padding.SizeChange + Size * -0.5f + offset;
		}

		private void OnGridItemSelected(MyGrid grid, MyGrid.EventArgs args)
		{
			// The grid cell's UserData is cast back to an inventory item; a cell without one
			// yields null.
			if (m_inventoryGrid.SelectedItem != null)
				SelectedItem = m_inventoryGrid.SelectedItem.UserData as MyInventoryItem;
			else
				SelectedItem = null;
		}

		private void OnInventoryContentsChanged(MyInventoryBase inventory)
		{
			ProfilerShort.Begin("InventoryControl.OnInventoryContentsChanged");
			Refresh();
			ProfilerShort.End();
		}

		public void Refresh()
		{
			ProfilerShort.Begin("InventoryControl.Refresh");

			RefreshInventoryContents();
			RefreshInternals();

			ProfilerShort.End();
		}

		/// <summary>
		/// Each call adds the handlers again, so it must be paired with UnbindEvents. The Inventory
		/// setter does this automatically.
		/// </summary>
		public void BindEvents()
		{
			if (m_inventory != null)
			{
				m_inventory.BeforeRemovedFromContainer += OnBeforeRemovedFromContainer;
				m_inventory.ContentsChanged += OnInventoryContentsChanged;
			}
		}

		public void UnbindEvents()
		{
			if (m_inventory != null)
			{
				m_inventory.BeforeRemovedFromContainer -= OnBeforeRemovedFromContainer;
				m_inventory.ContentsChanged -= OnInventoryContentsChanged;
			}
		}

		private void OnBeforeRemovedFromContainer(MyEntityComponent obj)
		{
			InventoryRemoved?.Invoke();
		}

		private string GetInventoryGuiName()
		{
			// Ground inventories, and inventories without an owning entity, are labeled by their
			// InventoryId.
			if (m_inventory is MyGroundInventory || m_inventory.Container == null || m_inventory.Container.Entity == null)
				return m_inventory.InventoryId.ToString();

			// The entity name starts empty, so the lookup chain runs in order: DisplayName, then
			// DisplayNameText, then the block definition's name.
			var entityName = string.Empty;
			var inventoryName = MyTexts.GetString(Inventory.DisplayName);

			if (String.IsNullOrWhiteSpace(entityName))
				entityName = m_inventory.Entity.DisplayName;

			if (String.IsNullOrWhiteSpace(entityName))
				entityName = m_inventory.Entity.DisplayNameText;

			if (String.IsNullOrWhiteSpace(entityName))
			{
				var mbc = m_inventory.Entity.Get<MyBlockComponent>();
				if (mbc != null)
					entityName = mbc.Block.Definition.DisplayNameText;
			}

			// The result is "Entity - Inventory" when both names exist, either name alone when
			// only one does, and InventoryId when both are blank.
			if (String.IsNullOrWhiteSpace(entityName) && String.IsNullOrWhiteSpace(inventoryName))
				return m_inventory.InventoryId.ToString();

			if (String.IsNullOrWhiteSpace(entityName))
				return $"{inventoryName}";

			if (String.IsNullOrWhiteSpace(inventoryName))
				return $"{entityName}";

			return $"{entityName} - {inventoryName}";
		}
	}
}
