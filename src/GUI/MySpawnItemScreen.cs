/*
 * Lists inventory item definitions in five categories and lets the user either add the selected
 * items to an inventory through a server event, or place one item on the clipboard as a
 * floating-object preview. The constructor sorts the definitions into per-category lists once and
 * builds the controls with RecreateControls. It then restores the last category and selection from
 * static fields, so both survive closing and reopening the screen. The amount, category and
 * selected indices are static and shared by every instance. IsValidAmount writes the parsed amount
 * into the static field, and both the client and the server clamp it to 1..1000.
 */
using Medieval.GUI.Helpers;
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Utils;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI
{
	/// <summary>
	/// The static fields keep amount, category and selected indices between openings, and the class
	/// owns RequestAddItem as a static network event.
	/// </summary>
	[StaticEventOwner]
	public class MySpawnItemScreen : MyGuiScreenBase, IMyEventOwner, IMyEventProxy
	{
		/// <summary>
		/// The enum values double as combo box keys and indices, so their order decides the order
		/// of the combo entries and which category a saved index restores.
		/// </summary>
		private enum ItemCategories
		{
			Generic,
			Blocks,
			Tools,
			Consumables,
			Schematics
		}

		/// <summary>
		/// Shared by all instances and overwritten by every IsValidAmount call. A failed parse of
		/// text such as "abc" stores 0, so the next opening shows "0" in the textbox.
		/// </summary>
		private static long m_amount = 1L;

		/// <summary>
		/// Indices into m_itemList.Items for the current category. They are cleared whenever a
		/// category is selected, because they mean nothing for another list.
		/// </summary>
		private static List<int> m_selectedItems = new List<int>();

		internal static MyStringId m_labelStyle = MyStringId.GetOrCompute("MainMenuLabel");

		private MyGuiControlTextbox m_amountTextbox;

		private MyGuiControlCombobox m_categoryCombo;

		private MyListbox m_itemList;

		private MyGuiControlLabel m_errorLabel;

		private MyGuiControlImageButton m_spawnButton;

		private MyGuiControlImageButton m_addButton;

		/// <summary>
		/// Static, so it defaults to Generic (0) until a category is chosen and then persists
		/// between openings.
		/// </summary>
		private static ItemCategories m_selectedCategory;

		/// <summary>
		/// The three styles are static and refilled from the skin by each constructor.
		/// </summary>
		internal static MyGuiControlImageButton.StyleDefinition m_buttonStyle;

		internal static MyGuiControlCombobox.StyleDefinition m_comboboxStyle;

		internal static MyListboxStyle m_listboxStyle;

		/// <summary>
		/// Only categories that have at least one item get a key. OnCategorySelected leaves the
		/// list empty for the others.
		/// </summary>
		private Dictionary<ItemCategories, List<MyInventoryItemDefinition>> m_definitions = new Dictionary<ItemCategories, List<MyInventoryItemDefinition>>();

		public override string GetFriendlyName()
		{
			return "MyGuiScreenSpawnItem";
		}

		public MySpawnItemScreen()
			: base(null, null, null, false, null, 0f, 0f)
		{
			MyGuiCompositeTexture backgroundTexture;
			// The decorated panel texture is used only when the skin defines it; otherwise the
			// base background stays.
			if (MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel"), out backgroundTexture))
			{
				base.BackgroundTexture = backgroundTexture;
			}
			if (MyGuiSkinManager.Skin != null)
			{
				// Falls back to the skin's default button when the decorated panel button style is
				// absent.
				if (!MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button"), out m_buttonStyle))
				{
					m_buttonStyle = MyGuiSkinManager.Skin.DefaultButton;
				}
				m_comboboxStyle = MyGuiSkinManager.Skin.DefaultCombobox;
				m_listboxStyle = (MyListboxStyle)MyGuiSkinManager.Skin.DefaultListbox;
				MyGuiControlListbox.StyleDefinition bindingsListboxStyle;
				// The BindingsListBox style, when present, replaces the default listbox style set
				// just above.
				if (MyGuiSkinManager.Skin.ListboxStyles.TryGetValue(MyStringId.GetOrCompute("BindingsListBox"), out bindingsListboxStyle))
				{
					m_listboxStyle = (MyListboxStyle)bindingsListboxStyle;
				}
			}
			// Divides a 600-wide, full-height size by the optimal size, giving a normalized width
			// of 600 / GUI_OPTIMAL_SIZE.X and a height of 1.
			base.Size = new Vector2(600f, MyGuiConstants.GUI_OPTIMAL_SIZE.Y) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// Places the screen near the right end of the mouse coordinate range and centres it
			// vertically.
			m_position = new Vector2(MyGuiManager.GetMaxMouseCoord().X - 0.18f, 0.5f);
			base.BackgroundColor = MyGuiConstants.SCREEN_BACKGROUND_COLOR;
			// May be null; the block visibility check below treats a missing component as "cannot
			// use".
			MyResearchComponent researchComponent = MySession.Static.LocalCharacter.Get<MyResearchComponent>();
			foreach (MyInventoryItemDefinition item in MyDefinitionManager.GetOfType<MyInventoryItemDefinition>())
			{
				if (!item.Public && !MyFakes.ENABLE_NON_PUBLIC_BLOCKS)
				{
					continue;
				}
				if (item.DisplayNameText == null)
				{
					continue;
				}
				// Items with no block definition pass this check. A block-backed item that is not
				// Visible is shown only if the research component allows it.
				MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(item.Id);
				if (blockDefinition != null && !blockDefinition.Visible && (researchComponent == null || !researchComponent.CanUse(item.Id)))
				{
					continue;
				}
				// The first matching type wins, in this order: block, consumable, schematic,
				// tools, then generic.
				ItemCategories key = ItemCategories.Generic;
				if (item is MyBlockItemDefinition)
				{
					key = ItemCategories.Blocks;
				}
				else if (item is MyConsumableItemDefinition)
				{
					key = ItemCategories.Consumables;
				}
				else if (item is MySchematicItemDefinition)
				{
					key = ItemCategories.Schematics;
				}
				else if (item is MyHandItemDefinition || item is MyEquipmentItemDefinition || item is Medieval.Definitions.Inventory.MyProjectileItemDefinition || item is Medieval.Definitions.Inventory.MyToolheadItemDefinition)
				{
					key = ItemCategories.Tools;
				}
				else
				{
					key = ItemCategories.Generic;
				}
				List<MyInventoryItemDefinition> categoryItems = null;
				if (!m_definitions.TryGetValue(key, out categoryItems))
				{
					categoryItems = new List<MyInventoryItemDefinition>();
					m_definitions[key] = categoryItems;
				}
				categoryItems.Add(item);
			}
			foreach (KeyValuePair<ItemCategories, List<MyInventoryItemDefinition>> definition in m_definitions)
			{
				// Ordinal comparison sorts by character code, so "Zinc" comes before "axe".
				definition.Value.Sort((MyInventoryItemDefinition a, MyInventoryItemDefinition b) => string.Compare(a.DisplayNameText, b.DisplayNameText, StringComparison.Ordinal));
			}
			// The controls must exist before the combo box and the item list are used below.
			RecreateControls(true);
			// Copied first: if selecting the category raises OnCategorySelected, that handler
			// clears the static list, and the copy keeps the saved indices.
			List<int> savedSelection = new List<int>(m_selectedItems);
			int categoryIndex = 0;
			// Falls back to index 0 if the saved category is beyond the combo box entries.
			if (m_categoryCombo.GetItemsCount() > (int)m_selectedCategory)
			{
				categoryIndex = (int)m_selectedCategory;
			}
			m_categoryCombo.SelectItemByIndex(categoryIndex);
			base.CanHideOthers = false;
			if (savedSelection.Count > 0)
			{
				m_itemList.SelectedItems.Clear();
				foreach (int itemIndex in savedSelection)
				{
					// Drops saved indices that no longer fit the list; for example, index 12 is
					// skipped when the category holds 10 items.
					if (itemIndex >= 0 && itemIndex < m_itemList.Items.Count)
					{
						m_itemList.SelectedItems.Add(m_itemList.Items[itemIndex]);
					}
				}
			}
			base.FocusedControl = m_itemList;
		}

		/// <summary>
		/// Builds a vertical layout with a title, the amount textbox, the category combo, the item
		/// list, the Spawn and Add buttons and a hidden error label. Each scrollbar texture comes
		/// from the skin or falls back to a built-in constant.
		/// </summary>
		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);
			MyGuiCompositeTexture thumbTexture = null;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
			{
				thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
			}
			MyGuiCompositeTexture thumbHighlightTexture = null;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
			{
				thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
			}
			MyGuiCompositeTexture scrollbarBackgroundTexture = null;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
			{
				scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
			}
			MyLayoutVertical layout = new MyLayoutVertical(this, 35f);
			layout.Advance(20f);
			layout.Advance(20f);
			MyGuiControlLabel captionLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenSpawn_Items), null, 1f, null, MyStringId.GetOrCompute("TitleLabel"));
			captionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			layout.Add(captionLabel, MyAlignH.Center);
			layout.Advance(12f);
			captionLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenSpawn_ItemAmount));
			captionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			captionLabel.ApplyStyle(m_labelStyle);
			layout.Add(captionLabel, MyAlignH.Left);
			// The textbox starts from the static amount and accepts only digits, so negative input
			// cannot be typed.
			MyGuiControlTextbox amountTextbox = (m_amountTextbox = new MyGuiControlTextbox(null, m_amount.ToString(), 4, null, 1f, MyGuiControlTextboxType.DigitsOnly));
			layout.Add(amountTextbox, MyAlignH.Center);
			// The tooltip names the range 1 to 1000, which matches the clamps in OnAddClicked,
			// RequestAddItem and SpawnFloatingObjectPreview.
			m_amountTextbox.SetToolTip(string.Format(MyTexts.GetString(MyMedievalTexts.ScreenSpawn_ItemAmountTooltip), 1, 1000));
			layout.Advance(20f);
			m_amountTextbox.TextChanged += OnAmountTextChanged;
			captionLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenSpawn_ItemType));
			captionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			captionLabel.ApplyStyle(m_labelStyle);
			layout.Add(captionLabel, MyAlignH.Left);
			m_categoryCombo = new MyGuiControlCombobox();
			m_categoryCombo.Size = new Vector2(m_amountTextbox.Size.X, m_categoryCombo.Size.Y);
			m_categoryCombo.ApplyStyle(m_comboboxStyle);
			m_categoryCombo.ItemSelected += OnCategorySelected;
			// Each entry's key is the enum's integer value. This relies on the values running
			// 0..n-1, because OnCategorySelected casts the key straight back.
			Array values = Enum.GetValues(typeof(ItemCategories));
			for (int i = 0; i < values.Length; i++)
			{
				ItemCategories itemCategory = (ItemCategories)i;
				m_categoryCombo.AddItem(i, itemCategory.ToString());
			}
			layout.Add(m_categoryCombo, MyAlignH.Center);
			layout.Advance(20f);
			captionLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenSpawn_Items));
			captionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			captionLabel.ApplyStyle(m_labelStyle);
			layout.Add(captionLabel, MyAlignH.Left);
			// With multi-select on and additive select off, several items can be chosen at once.
			m_itemList = new MyListbox(null, new Vector2(m_amountTextbox.Size.X, 0.64f), m_listboxStyle)
			{
				AdditiveSelect = false,
				MultiSelect = true
			};
			m_itemList.ItemsSelected += m_itemList_ItemsSelected;
			m_itemList.ItemDoubleClicked += m_itemList_ItemDoubleClicked;
			m_itemList.ApplyScrollbarStyle(thumbTexture, thumbHighlightTexture, scrollbarBackgroundTexture, new Color(255, 225, 178));
			m_itemList.ScrollbarOffset = new Vector2(-0.01f, 0.015f);
			m_itemList.ScrollbarSizeAdjustment = -0.03f;
			layout.Add(m_itemList, MyAlignH.Center);
			layout.Advance(20f);
			Vector2 buttonSize = MyGuiConstants.BACK_BUTTON_SIZE;
			// The button delegates pass null, and neither handler reads its button argument.
			m_spawnButton = new MyGuiControlImageButton("Button", null, buttonSize, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, MyTexts.Get(MyMedievalTexts.ScreenSpawn_Spawn), 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, delegate
			{
				OnSpawnClicked(null);
			}, GuiSounds.None, null, false, null, m_buttonStyle);
			m_addButton = new MyGuiControlImageButton("Button", null, buttonSize, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, MyTexts.Get(MyMedievalTexts.ScreenSpawn_AddToInventory), 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, delegate
			{
				OnAddClicked(null);
			}, GuiSounds.None, null, false, null, m_buttonStyle);
			layout.Add(m_spawnButton, m_addButton);
			// Shown only by OnSpawnClicked for an invalid amount and hidden again by
			// OnAmountTextChanged.
			MyGuiControlLabel errorLabel = (m_errorLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenSpawn_ItemInvalidAmount)));
			errorLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			layout.Add(errorLabel, MyAlignH.Left);
			errorLabel.ApplyStyle(m_labelStyle);
			errorLabel.Visible = false;
		}

		/// <summary>
		/// A double-click acts like the Add button on the current selection.
		/// </summary>
		private void m_itemList_ItemDoubleClicked(MyListbox obj)
		{
			OnAddClicked(null);
		}

		/// <summary>
		/// Records the selection as list indices so the constructor can restore it on the next
		/// opening.
		/// </summary>
		private void m_itemList_ItemsSelected(MyListbox listbox)
		{
			m_selectedItems.Clear();
			foreach (MyListbox.Item selectedItem in listbox.SelectedItems)
			{
				int index = listbox.Items.IndexOf(selectedItem);
				m_selectedItems.Add(index);
			}
		}

		protected override void SetupInput()
		{
			base.SetupInput();
			// Pressing the input action registered as SpawnItemMenu while this screen is open
			// closes it.
			m_inputContext.RegisterAction(MyStringHash.GetOrCompute("SpawnItemMenu"), delegate(ref MyInputContext.ActionEvent evt)
			{
				CloseScreen();
			});
		}

		/// <summary>
		/// Unlike OnSpawnClicked, an invalid amount here does nothing and shows no error. One event
		/// is raised per selected item, all with the same clamped amount; for example, 5000 becomes
		/// 1000. UserData is the definition stored by OnCategorySelected.
		/// </summary>
		private void OnAddClicked(MyGuiControlImageButton button)
		{
			if (m_itemList.SelectedItems.Count != 0 && IsValidAmount())
			{
				int amount = (int)MathHelper.Clamp(m_amount, 1f, 1000f);
				foreach (MyListbox.Item selectedItem in m_itemList.SelectedItems)
				{
					MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => RequestAddItem, (SerializableDefinitionId)((MyDefinitionBase)selectedItem.UserData).Id, amount);
				}
			}
		}

		/// <summary>
		/// Runs on the server. A remote sender is resolved through its client and player to the
		/// entity that player controls, while a local call uses the local character. A missing
		/// client, player, entity or inventory fails validation and adds nothing.
		/// </summary>
		[Event(null, 276)]
		[Reliable]
		[Server]
		[Trusted]
		private static void RequestAddItem(SerializableDefinitionId itemId, int amount)
		{
			MyEntity targetEntity = null;
			if (!MyEventContext.Current.IsLocallyInvoked)
			{
				Sandbox.Engine.Multiplayer.MyNetworkClient client = null;
				if (!Sync.Clients.TryGetClient(MyEventContext.Current.Sender.Value, out client))
				{
					MyEventContext.ValidationFailed();
					return;
				}
				MyPlayer player = client.GetPlayer();
				if (player == null)
				{
					MyEventContext.ValidationFailed();
					return;
				}
				targetEntity = player.ControlledEntity;
			}
			else
			{
				targetEntity = MySession.Static.LocalCharacter;
			}
			if (targetEntity == null)
			{
				MyEventContext.ValidationFailed();
				return;
			}
			MyInventory inventory = targetEntity.GetInventory();
			if (inventory == null)
			{
				MyEventContext.ValidationFailed();
			}
			else
			{
				// Clamped again here because the amount arrives from the caller: 0 becomes 1 and
				// 5000 becomes 1000.
				amount = MathHelper.Clamp(amount, 1, 1000);
				inventory.AddItems(itemId, amount);
			}
		}

		/// <summary>
		/// Only the first selected item is used. The screen closes before the preview is put on the
		/// clipboard.
		/// </summary>
		private void OnSpawnClicked(MyGuiControlImageButton button)
		{
			if (m_itemList.SelectedItems.Count != 0)
			{
				if (!IsValidAmount())
				{
					m_errorLabel.Visible = true;
					return;
				}
				MyInventoryItemDefinition itemDefinition = m_itemList.SelectedItems.First().UserData as MyInventoryItemDefinition;
				if (itemDefinition != null)
				{
					CloseScreenNow();
					SpawnFloatingObjectPreview(itemDefinition);
				}
			}
		}

		/// <summary>
		/// Rebuilds the list for the new category and scrolls to the top, including when the
		/// category has no items.
		/// </summary>
		private void OnCategorySelected(MyGuiControlCombobox combobox, long selectedItemKey)
		{
			m_selectedItems.Clear();
			m_selectedCategory = (ItemCategories)selectedItemKey;
			m_itemList.ClearItems();
			if (!m_definitions.TryGetValue(m_selectedCategory, out var categoryItems))
			{
				m_itemList.ScrollToolbarToTop();
				return;
			}
			foreach (MyInventoryItemDefinition item in categoryItems)
			{
				MyTooltip tooltip = new MyTooltip();
				tooltip.AddLine(item.DisplayNameText, 0.9f);
				if (!string.IsNullOrEmpty(item.DescriptionText))
				{
					tooltip.AddLine(item.DescriptionText);
				}
				// Adds debug lines built from the item id below the name and description.
				MyTooltipHelper.AddDebugTooltipLines(tooltip, item.Id);
				m_itemList.Add(new MyListbox.Item(item.DisplayNameText, tooltip, item.Icons, item));
			}
			m_itemList.ScrollToolbarToTop();
		}

		private void OnAmountTextChanged(MyGuiControlTextbox textbox)
		{
			m_errorLabel.Visible = false;
		}

		/// <summary>
		/// Parses into the static m_amount and accepts any value of 1 or more with no upper bound,
		/// leaving the limit to the callers' clamps. "0" returns false, and text too large for a
		/// long fails TryParse.
		/// </summary>
		private bool IsValidAmount()
		{
			if (long.TryParse(m_amountTextbox.Text, out m_amount))
			{
				if (m_amount < 1)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a floating object at the default position, holding a stack of the clamped amount,
		/// and activates it on the clipboard. If MyInventoryItem.Create returns null, the builder's
		/// Item is left unset.
		/// </summary>
		private void SpawnFloatingObjectPreview(MyInventoryItemDefinition definition)
		{
			int stackAmount = (int)MathHelper.Clamp(m_amount, 1f, 1000f);
			MyObjectBuilder_FloatingObject floatingObjectBuilder = MyObjectBuilderSerializer.CreateNewObject<MyObjectBuilder_FloatingObject>();
			floatingObjectBuilder.PositionAndOrientation = MyPositionAndOrientation.Default;
			MyInventoryItem inventoryItem = MyInventoryItem.Create(definition.Id, stackAmount);
			if (inventoryItem != null)
			{
				floatingObjectBuilder.Item = inventoryItem.Serialize();
			}
			MyClipboardComponent.Static.ActivateFloatingObjectClipboard(floatingObjectBuilder, Vector3.Zero, 1f);
		}
	}
}
