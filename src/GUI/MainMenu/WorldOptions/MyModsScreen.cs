/*
 * Lets the user edit a world's mod list as two tables: available mods (local mod folders plus
 * workshop subscriptions) on the left and active mods on the right, with arrow buttons between
 * them to transfer and reorder entries. The constructor seeds the active cache from the passed
 * MyModSetup. The first OnShow calls DownloadList, which shows a progress screen that runs
 * LoadListResult on a worker and hands its result to FinishAsyncDownload. That callback rebuilds
 * the available cache, attaches workshop data to active entries and refills both tables; Draw
 * shows nothing until it has run. The two ModItem lists are the data model and each table's
 * UserData points at one of them, and only OnOkClick writes the active list back to the
 * MyModSetup.
 */
using Medieval.GUI.Controls;
using Medieval.GUI.Ingame.Blueprints;
using Sandbox;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.GameServices;
using VRage.Input;
using VRage.Library.Extensions;
using VRage.ObjectBuilders;
using VRage.ParallelWorkers;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.MainMenu.WorldOptions
{
	/// <summary>
	/// Screen that edits a caller-owned MyModSetup; the caller can read ClosedWithOk afterwards to
	/// learn whether the list was written back.
	/// </summary>
	public class MyModsScreen : MyGuiScreenBase
	{
		/// <summary>
		/// One row of either table, built from a local mod folder, from a bare workshop id taken
		/// from the saved mod list, or from a workshop item. IsLocal is true only for the
		/// local-folder constructor, and matching, sorting, publishing and saving all branch on it.
		/// </summary>
		private class ModItem
		{
			public string Name
			{
				get;
				private set;
			}

			public string ModPath
			{
				get;
				private set;
			}

			public ulong? WorkshopId
			{
				get;
				private set;
			}

			public MyWorkshopItem SubscribedItem
			{
				get;
				private set;
			}

			public MyPublishedFileVisibility Visibility
			{
				get;
				private set;
			}

			public bool IsLocal
			{
				get;
				private set;
			}

			public Version Version
			{
				get;
				private set;
			}

			public string VersionString
			{
				get
				{
					// Items built from a bare workshop id, or from a workshop item without
					// metadata, have no version and show N/A.
					if (Version == null)
					{
						return "N/A";
					}
					// System.Version reports Build as -1 when it was not given, so 1.2 shows as
					// "1.2" and 1.2.3 as "1.2.3"; Revision is never shown.
					if (Version.Build >= 0)
					{
						return string.Format("{0}.{1}.{2}", Version.Major, Version.Minor, Version.Build);
					}
					return string.Format("{0}.{1}", Version.Major, Version.Minor);
				}
			}

			/// <summary>
			/// Reads the folder's local metadata, so a published local folder keeps its workshop id
			/// and supported version while staying IsLocal.
			/// </summary>
			public ModItem(string name, string modPath)
			{
				MyModMetadata localMetadata = MyWorkshop.GetLocalMetadata(modPath);
				Name = name;
				ModPath = modPath;
				WorkshopId = localMetadata.WorkshopId;
				IsLocal = true;
				Visibility = MyPublishedFileVisibility.Private;
				Version = localMetadata.MaxGameVersion;
			}

			/// <summary>
			/// Placeholder for a saved workshop reference: no SubscribedItem, ModPath or Version
			/// yet, so it reads as NotCompatible until FinishAsyncDownload calls
			/// OverrideWithSubscribedItem on it.
			/// </summary>
			public ModItem(string name, ulong workshopId)
			{
				Name = name;
				WorkshopId = workshopId;
				Visibility = MyPublishedFileVisibility.Private;
			}

			public ModItem(MyWorkshopItem subscribedItem)
			{
				Name = subscribedItem.Title;
				WorkshopId = subscribedItem.Id;
				SubscribedItem = subscribedItem;
				Visibility = subscribedItem.Visibility;
				Version = subscribedItem.Metadata?.MaxGameVersion;
			}

			/// <summary>
			/// Sets the same fields as the workshop-item constructor but leaves IsLocal and ModPath
			/// as they were.
			/// </summary>
			public void OverrideWithSubscribedItem(MyWorkshopItem subscribedItem)
			{
				Name = subscribedItem.Title;
				WorkshopId = subscribedItem.Id;
				SubscribedItem = subscribedItem;
				Visibility = subscribedItem.Visibility;
				Version = subscribedItem.Metadata?.MaxGameVersion;
			}

			public override string ToString()
			{
				return $"{WorkshopId} {Name} {(IsLocal ? "Local" : "Workshop")}";
			}

			/// <summary>
			/// Computed on every read: workshop metadata is preferred, then the local path; an item
			/// with neither counts as NotCompatible. The refresh methods read it once per row.
			/// </summary>
			public MyModCompatibility ModCompatibility
			{
				get
				{
					if (SubscribedItem != null)
					{
						return MyWorkshop.CheckModCompatibility(SubscribedItem.Metadata);
					}
					if (!string.IsNullOrEmpty(ModPath))
					{
						return MyWorkshop.CheckModCompatibility(ModPath);
					}
					return MyModCompatibility.NotCompatible;
				}
			}
		}

		/// <summary>
		/// Asynchronous result handed to the progress screen; the work starts in the constructor
		/// and IsCompleted follows the worker handle.
		/// </summary>
		private class LoadListResult : IMyAsyncResult
		{
			/// <summary>
			/// Every subscribed workshop item, filled on the worker.
			/// </summary>
			public List<MyWorkshopItem> SubscribedMods;

			/// <summary>
			/// Workshop items whose ids are in the world's active list, whether or not the user is
			/// subscribed to them.
			/// </summary>
			public List<MyWorkshopItem> WorldMods;

			public bool IsCompleted => Task.IsComplete;

			public WorkHandle Task
			{
				get;
				private set;
			}

			/// <summary>
			/// worldModIds holds the workshop ids of the active entries. Both lists are created
			/// inside the worker action, so they may be read only after IsCompleted is true; when
			/// the service is offline or the subscription query fails they stay empty.
			/// </summary>
			public LoadListResult(HashSet<ulong> worldModIds)
			{
				Action action = delegate
				{
					SubscribedMods = new List<MyWorkshopItem>(worldModIds.Count);
					WorldMods = new List<MyWorkshopItem>();
					if (MyGameService.IsOnline)
					{
						MyWorkshop.GetSubscribedModsBlocking(new List<MyWorkshopItem>());
						if (MyWorkshop.GetSubscribedModsBlocking(SubscribedMods))
						{
							// Each subscribed id found in this copy is removed and its item
							// reused, so only unsubscribed ids remain. For example, world ids {5,
							// 9} with subscriptions {5, 7} put item 5 in WorldMods and leave {9}
							// to fetch.
							HashSet<ulong> unsubscribedIds = new HashSet<ulong>(worldModIds);
							foreach (MyWorkshopItem subscribedMod in SubscribedMods)
							{
								if (unsubscribedIds.Remove(subscribedMod.Id))
								{
									WorldMods.Add(subscribedMod);
								}
							}
							// Unsubscribed world mods are fetched by id and appended to WorldMods.
							if (unsubscribedIds.Count > 0)
							{
								MyWorkshop.GetItemsBlocking(unsubscribedIds, WorldMods);
							}
						}
					}
				};
				// Workers.Do runs the action in the background; the returned handle backs
				// IsCompleted.
				Task = Workers.Do(action);
			}

			public void Cancel()
			{
			}
		}

		/// <summary>
		/// Set only by OnOkClick; the close button and Cancel leave it false.
		/// </summary>
		public bool ClosedWithOk
		{
			get;
			private set;
		}

		/// <summary>
		/// Resolved against the skin in RecreateControls; when the skin has no such style,
		/// m_smallButtonStyle keeps its default value.
		/// </summary>
		private MyStringId m_smallButtonStyleName = MyStringId.GetOrCompute("DecoratedPanel_Button_Small");

		private MyGuiControlImageButton.StyleDefinition m_buttonStyle;

		private MyGuiControlImageButton.StyleDefinition m_smallButtonStyle;

		private MyGuiControlLabel.StyleDefinition m_labelStyle;

		private MyGuiControlTextbox.StyleDefinition m_textboxStyle;

		private MyGuiControlTable.StyleDefinition m_tableStyle;

		private MyFontStyle m_tooltipHeaderStyle;

		private MyFontStyle m_tooltipBodyStyle;

		private MyDecoratedPanel m_mainPanel;

		private MyGuiControlTable m_modsTableEnabled;

		private MyGuiControlTable m_modsTableDisabled;

		private MyGuiControlImageButton m_moveUpButton;

		private MyGuiControlImageButton m_moveDownButton;

		private MyGuiControlImageButton m_moveTopButton;

		private MyGuiControlImageButton m_moveBottomButton;

		private MyGuiControlImageButton m_moveLeftButton;

		private MyGuiControlImageButton m_moveLeftAllButton;

		private MyGuiControlImageButton m_moveRightButton;

		private MyGuiControlImageButton m_moveRightAllButton;

		private MyGuiControlImageButton m_browsePublishButton;

		/// <summary>
		/// Row and table of the current selection, set together by OnTableItemSelected and cleared
		/// together by both refresh methods; Update enables the arrow buttons from them.
		/// </summary>
		private MyGuiControlTable.Row m_selectedRow;

		private MyGuiControlTable m_selectedTable;

		/// <summary>
		/// Drives the browse/publish button; unlike the two fields above, the refresh methods do
		/// not clear it.
		/// </summary>
		private ModItem m_selectedModItem;

		/// <summary>
		/// Search terms for the available table; a name must contain every term, ignoring case.
		/// </summary>
		private List<string> m_searchAvailableMods = new List<string>();

		private List<string> m_searchActiveMods = new List<string>();

		/// <summary>
		/// True from construction until FinishAsyncDownload runs. While it is set Draw shows
		/// nothing, and OnRefreshClick does not start a second download.
		/// </summary>
		private bool m_listNeedsReload;

		/// <summary>
		/// Starts true to match the checkbox's initial state; when false, the available table hides
		/// every mod that is not Compatible.
		/// </summary>
		private bool m_showIncompatibleMods = true;

		/// <summary>
		/// Workshop tags chosen in the filter dialog; when non-empty, workshop mods without any of
		/// these tags are hidden from the available table.
		/// </summary>
		private List<string> m_selectedCategories = new List<string>();

		/// <summary>
		/// Data behind the available table: local folders first, then subscriptions, rebuilt by
		/// each download. Rows shown are this list minus active entries and filtered-out entries.
		/// </summary>
		private List<ModItem> m_cachedAvailableMods = new List<ModItem>();

		/// <summary>
		/// Data behind the active table; its order is the order OnOkClick saves.
		/// </summary>
		private List<ModItem> m_cachedActiveMods = new List<ModItem>();

		/// <summary>
		/// Edited in place only by OnOkClick.
		/// </summary>
		private MyModSetup m_modListToEdit;

		public MyModsScreen(MyModSetup modListToEdit)
			: base(new Vector2(0.5f, 0.5f))
		{
			m_isTopScreen = true;
			m_modListToEdit = modListToEdit;
			// A zero PublishedFileId marks a local mod, kept by name with an empty path; any other
			// entry keeps its id and waits for the download to supply workshop data.
			foreach (SerializableModReference mod in modListToEdit.Mods)
			{
				if (mod.PublishedFileId == 0)
				{
					m_cachedActiveMods.Add(new ModItem(mod.Name, string.Empty));
				}
				else
				{
					m_cachedActiveMods.Add(new ModItem(mod.Name, mod.PublishedFileId));
				}
			}
			base.EnabledBackgroundFade = true;
			m_listNeedsReload = true;
			if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("TooltipBodyBold"), out m_tooltipHeaderStyle))
			{
				m_tooltipHeaderStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
			}
			if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("TooltipBody"), out m_tooltipBodyStyle))
			{
				m_tooltipBodyStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
			}
			// Controls are built here so the table and button fields exist before OnShow starts
			// the download and before Update first runs.
			RecreateControls(constructor: true);
		}

		/// <summary>
		/// Builds a decorated panel holding an available column, a narrow gap column and an active
		/// column, then places the eight arrow buttons directly on the screen in that gap, at
		/// positions computed from the two tables.
		/// </summary>
		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);
			// Without a skin the style fields keep whatever values they already have.
			if (MyGuiSkinManager.Skin != null)
			{
				m_buttonStyle = MyGuiSkinManager.Skin.DefaultButton;
				m_labelStyle = MyGuiSkinManager.Skin.DefaultLabel;
				m_textboxStyle = MyGuiSkinManager.Skin.DefaultTextbox;
				m_tableStyle = MyGuiSkinManager.Skin.DefaultTable;
				MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(m_smallButtonStyleName, out m_smallButtonStyle);
			}
			m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SurvivalHud);
			m_mainPanel.Title = MyTexts.GetString(MyCommonTexts.ScreenCaptionWorkshopMods);
			m_mainPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_mainPanel.Padding);
			m_mainPanel.Size = new Vector2(0.95f, 0.95f);
			m_mainPanel.OnTopRightButtonClicked += HandleCloseScreen;
			base.Controls.Add(m_mainPanel);
			MyGuiControlParent columnsContainer = new MyGuiControlParent();
			columnsContainer.LayoutStyle = MyGuiControlLayoutStyle.Score;
			columnsContainer.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center);
			m_mainPanel.Insert(columnsContainer);
			MyGuiControlParent availableColumn = new MyGuiControlParent();
			availableColumn.LayoutStyle = MyGuiControlLayoutStyle.Score;
			availableColumn.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Left, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			columnsContainer.Controls.Add(availableColumn);
			MyGuiControlParent arrowColumnGap = new MyGuiControlParent();
			arrowColumnGap.LayoutStyle = MyGuiControlLayoutStyle.Button;
			// Reserves 64x100 pixels between the columns, converted to normalized screen units,
			// for the arrow buttons.
			arrowColumnGap.Size = new Vector2(64f, 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			columnsContainer.Controls.Add(arrowColumnGap);
			MyGuiControlParent activeColumn = new MyGuiControlParent();
			activeColumn.LayoutStyle = MyGuiControlLayoutStyle.Score;
			activeColumn.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Left, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			columnsContainer.Controls.Add(activeColumn);
			Vector2 availableLabelPosition = new Vector2((0f - m_mainPanel.Size.X) / 2f + 0.0375f, (0f - m_mainPanel.Size.Y) / 2f + 0.1f);
			Vector2 activeLabelPosition = new Vector2(0.025f, (0f - m_mainPanel.Size.Y) / 2f + 0.1f);
			// The search box is 0.4375 of the panel width and filters only the available table.
			MySearchBox searchBox = new MySearchBox(null, new Vector2(m_mainPanel.Size.X * 0.4375f, 0.04f));
			searchBox.LayoutStyle = MyGuiControlLayoutStyle.Label;
			searchBox.OnTextChanged += OnSearchTextChangedAvailable;
			availableColumn.Controls.Add(searchBox);
			MySeparatorControl availableSeparator = new MySeparatorControl();
			availableSeparator.LayoutStyle = MyGuiControlLayoutStyle.Label;
			availableSeparator.LineSize = 0.002f;
			availableSeparator.Margin = 0.02f;
			availableSeparator.Size = new Vector2(0.1f, 0.01f);
			availableSeparator.ColorMask = new Color(62, 30, 0);
			availableColumn.Controls.Add(availableSeparator);
			availableColumn.Controls.Add(MakeLabel(availableLabelPosition, MyCommonTexts.ScreenMods_AvailableMods, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP));
			m_modsTableDisabled = new MyGuiControlTable();
			m_modsTableDisabled.ApplyStyle(m_tableStyle);
			m_modsTableDisabled.ColorMask = new Color(89, 63, 38, 255);
			m_modsTableDisabled.LayoutStyle = MyGuiControlLayoutStyle.Score;
			m_modsTableDisabled.FitSizeToRows = false;
			// Columns are icon, name and version, sized by the widths set below.
			m_modsTableDisabled.ColumnsCount = 3;
			// UserData links the table to its cache list; the reorder handlers cast it back to
			// List<ModItem> to move entries in the same list the table shows.
			m_modsTableDisabled.UserData = m_cachedAvailableMods;
			m_modsTableDisabled.ItemSelected += OnTableItemSelected;
			m_modsTableDisabled.ItemDoubleClicked += OnTableItemConfirmedOrDoubleClick;
			m_modsTableDisabled.ItemConfirmed += OnTableItemConfirmedOrDoubleClick;
			m_modsTableDisabled.SetCustomColumnWidths(0.065f, 0.775f, 0.15f);
			m_modsTableDisabled.SetColumnComparison(1, SortMods);
			m_modsTableDisabled.SetColumnName(1, MyTexts.Get(MyCommonTexts.Name));
			m_modsTableDisabled.SetColumnAlign(2, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER);
			availableColumn.Controls.Add(m_modsTableDisabled);
			MyHorizontalAnchoredControlParent availableButtonsRow = new MyHorizontalAnchoredControlParent();
			availableButtonsRow.LayoutStyle = MyGuiControlLayoutStyle.Label;
			m_browsePublishButton = new MyGuiControlImageButton();
			m_browsePublishButton.ApplyStyle("DecoratedPanel_Button");
			m_browsePublishButton.ButtonClicked += OnBrowseWorkshopClick;
			m_browsePublishButton.ShowTooltipWhenDisabled = true;
			m_browsePublishButton.Text = MyTexts.GetString(MyCommonTexts.ScreenLoadSubscribedWorldBrowseWorkshop);
			m_browsePublishButton.SetToolTip(MyCommonTexts.ToolTipWorkshopBrowseWorkshop);
			availableButtonsRow.LeftControl = m_browsePublishButton;
			MyGuiControlImageButton refreshButton = new MyGuiControlImageButton();
			refreshButton.ApplyStyle("DecoratedPanel_Button");
			refreshButton.ButtonClicked += OnRefreshClick;
			refreshButton.ShowTooltipWhenDisabled = true;
			refreshButton.Text = MyTexts.GetString(MyCommonTexts.Refresh);
			refreshButton.SetToolTip(MyCommonTexts.ToolTipWorkshopRefreshMod);
			availableButtonsRow.RightControl = refreshButton;
			MyGuiControlParent availableButtonsSpacer = new MyGuiControlParent();
			availableButtonsSpacer.Size = new Vector2(10f, 22f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			availableColumn.Controls.Add(availableButtonsSpacer);
			availableButtonsRow.Size = new Vector2(0.2f, refreshButton.Size.Y);
			availableColumn.Controls.Add(availableButtonsRow);
			MyHorizontalAnchoredControlParent filterRow = new MyHorizontalAnchoredControlParent();
			filterRow.LayoutStyle = MyGuiControlLayoutStyle.Label;
			filterRow.Size = new Vector2(0.2f, searchBox.Size.Y);
			activeColumn.Controls.Add(filterRow);
			MyGuiControlParent showIncompatibleParent = new MyGuiControlParent();
			showIncompatibleParent.LayoutStyle = MyGuiControlLayoutStyle.Score;
			showIncompatibleParent.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
			filterRow.LeftControl = showIncompatibleParent;
			MyGuiControlCheckbox showIncompatibleCheckbox = new MyGuiControlCheckbox();
			showIncompatibleCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
			// Width is height divided by 1.3333, a 3:4 box; a 0.04-high search box gives a
			// 0.03-wide checkbox.
			showIncompatibleCheckbox.Size = new Vector2(searchBox.Size.Y / 1.33333337f, searchBox.Size.Y);
			showIncompatibleCheckbox.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			showIncompatibleCheckbox.IsChecked = m_showIncompatibleMods;
			showIncompatibleCheckbox.OnCheckedChanged += OnShowCompatibleChanged;
			showIncompatibleParent.Controls.Add(showIncompatibleCheckbox);
			MyGuiControlLabel showIncompatibleLabel = new MyGuiControlLabel();
			showIncompatibleLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
			showIncompatibleLabel.Text = MyTexts.GetString(MyMedievalTexts.ScreenMods_ShowIncompatibleMods);
			showIncompatibleParent.Controls.Add(showIncompatibleLabel);
			MyGuiControlImageButton filtersButton = new MyGuiControlImageButton();
			filtersButton.ApplyStyle("DecoratedPanel_Button");
			filtersButton.Size = new Vector2(filtersButton.Size.X, searchBox.Size.Y);
			filtersButton.ButtonClicked += OnFiltersClicked;
			filtersButton.ShowTooltipWhenDisabled = true;
			filtersButton.Text = MyTexts.GetString(MyMedievalTexts.NewWorld_Filters);
			filtersButton.SetToolTip(MyMedievalTexts.NewWorld_Filters);
			filterRow.RightControl = filtersButton;
			MySeparatorControl activeSeparator = new MySeparatorControl();
			activeSeparator.LayoutStyle = MyGuiControlLayoutStyle.Label;
			activeSeparator.LineSize = 0.002f;
			activeSeparator.Margin = 0.02f;
			activeSeparator.Size = new Vector2(0.1f, 0.01f);
			activeSeparator.ColorMask = new Color(62, 30, 0);
			activeColumn.Controls.Add(activeSeparator);
			activeColumn.Controls.Add(MakeLabel(activeLabelPosition, MyCommonTexts.ScreenMods_ActiveMods, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP));
			m_modsTableEnabled = new MyGuiControlTable();
			m_modsTableEnabled.ApplyStyle(m_tableStyle);
			m_modsTableEnabled.ColorMask = new Color(241, 241, 233, 220);
			m_modsTableEnabled.LayoutStyle = MyGuiControlLayoutStyle.Score;
			m_modsTableEnabled.FitSizeToRows = false;
			m_modsTableEnabled.ColumnsCount = 3;
			m_modsTableEnabled.UserData = m_cachedActiveMods;
			m_modsTableEnabled.ItemSelected += OnTableItemSelected;
			m_modsTableEnabled.ItemDoubleClicked += OnTableItemConfirmedOrDoubleClick;
			m_modsTableEnabled.ItemConfirmed += OnTableItemConfirmedOrDoubleClick;
			m_modsTableEnabled.SetCustomColumnWidths(0.065f, 0.775f, 0.12f);
			m_modsTableEnabled.SetColumnComparison(1, SortMods);
			m_modsTableEnabled.SetColumnName(1, MyTexts.Get(MyCommonTexts.Name));
			m_modsTableEnabled.SetColumnAlign(2, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER);
			activeColumn.Controls.Add(m_modsTableEnabled);
			MyGuiControlParent activeButtonsSpacer = new MyGuiControlParent();
			activeButtonsSpacer.Size = new Vector2(10f, 22f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			activeColumn.Controls.Add(activeButtonsSpacer);
			MyHorizontalAnchoredControlParent okCancelRow = new MyHorizontalAnchoredControlParent();
			okCancelRow.LayoutStyle = MyGuiControlLayoutStyle.Label;
			MyGuiControlImageButton okButton = new MyGuiControlImageButton();
			okButton.ApplyStyle("DecoratedPanel_Button");
			okButton.ButtonClicked += OnOkClick;
			okButton.ShowTooltipWhenDisabled = true;
			okButton.Text = MyTexts.GetString(MyCommonTexts.Ok);
			okCancelRow.LeftControl = okButton;
			MyGuiControlImageButton cancelButton = new MyGuiControlImageButton();
			cancelButton.ApplyStyle("DecoratedPanel_Button");
			cancelButton.ButtonClicked += OnCancelClick;
			cancelButton.ShowTooltipWhenDisabled = true;
			cancelButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);
			okCancelRow.RightControl = cancelButton;
			okCancelRow.Size = new Vector2(0.2f, okButton.Size.Y);
			activeColumn.Controls.Add(okCancelRow);
			// Horizontal distance between the right edge of the available table and the left edge
			// of the active table, taken from their current positions and sizes.
			float tableGap = m_modsTableEnabled.Position.X - (m_modsTableDisabled.Position.X + m_modsTableDisabled.Size.X);
			// x is the middle of that gap; y starts 4.75 button steps above the available table's
			// vertical centre. Buttons go in slots 0 to 8 below it, so the block's middle slot 4
			// sits 0.75 steps above the centre before the shift below.
			Vector2 arrowColumnTop = new Vector2(m_modsTableDisabled.Position.X + m_modsTableDisabled.Size.X + tableGap / 2f, m_modsTableDisabled.Position.Y + m_modsTableDisabled.Size.Y / 2f - 4.75f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA.Y);
			base.Controls.Add(m_moveUpButton = MakeButtonTiny(arrowColumnTop + 0f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveUp, MyStringId.GetOrCompute("ArrowSingleUp"), OnMoveUpClick));
			base.Controls.Add(m_moveTopButton = MakeButtonTiny(arrowColumnTop + 1f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveTop, MyStringId.GetOrCompute("ArrowDoubleUp"), OnMoveTopClick));
			base.Controls.Add(m_moveBottomButton = MakeButtonTiny(arrowColumnTop + 2f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveBottom, MyStringId.GetOrCompute("ArrowDoubleDown"), OnMoveBottomClick));
			base.Controls.Add(m_moveDownButton = MakeButtonTiny(arrowColumnTop + 3f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveDown, MyStringId.GetOrCompute("ArrowSingleDown"), OnMoveDownClick));
			// Slot 4 is left empty, separating the four reorder buttons from the four transfer
			// buttons.
			base.Controls.Add(m_moveLeftButton = MakeButtonTiny(arrowColumnTop + 5f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveLeft, MyStringId.GetOrCompute("ArrowSingleLeft"), OnMoveLeftClick));
			base.Controls.Add(m_moveLeftAllButton = MakeButtonTiny(arrowColumnTop + 6f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveLeftAll, MyStringId.GetOrCompute("ArrowDoubleLeft"), OnMoveLeftAllClick));
			base.Controls.Add(m_moveRightAllButton = MakeButtonTiny(arrowColumnTop + 7f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveRightAll, MyStringId.GetOrCompute("ArrowDoubleRight"), OnMoveRightAllClick));
			base.Controls.Add(m_moveRightButton = MakeButtonTiny(arrowColumnTop + 8f * MyGuiConstants.MENU_BUTTONS_POSITION_DELTA, MyCommonTexts.ToolTipScreenMods_MoveRight, MyStringId.GetOrCompute("ArrowSingleRight"), OnMoveRightClick));
			// Moves all eight buttons down by the same 0.05 so they keep their spacing.
			Vector2 arrowColumnShift = new Vector2(0f, 0.05f);
			m_moveUpButton.Position += arrowColumnShift;
			m_moveTopButton.Position += arrowColumnShift;
			m_moveBottomButton.Position += arrowColumnShift;
			m_moveDownButton.Position += arrowColumnShift;
			m_moveLeftButton.Position += arrowColumnShift;
			m_moveLeftAllButton.Position += arrowColumnShift;
			m_moveRightAllButton.Position += arrowColumnShift;
			m_moveRightButton.Position += arrowColumnShift;
		}

		/// <summary>
		/// The panel's top-right button closes like Cancel, so the mod setup is left untouched.
		/// </summary>
		private void HandleCloseScreen(MyDecoratedPanel obj)
		{
			CloseScreen();
		}

		/// <summary>
		/// Case-insensitive compare of the name cells; every name carries the same two-space
		/// prefix, so the prefix does not change the order.
		/// </summary>
		private int SortMods(MyGuiControlTable.Cell x, MyGuiControlTable.Cell y)
		{
			return x.Text.CompareToIgnoreCase(y.Text);
		}

		public override string GetFriendlyName()
		{
			return "MyGuiScreenMods";
		}

		/// <summary>
		/// The text is aligned left-centre inside the label, while align sets the label's own
		/// origin; the skin label style is applied after construction.
		/// </summary>
		private MyGuiControlLabel MakeLabel(Vector2 position, MyStringId textEnum, MyGuiDrawAlignEnum align)
		{
			MyGuiControlLabel label = new MyGuiControlLabel(position, null, MyTexts.GetString(textEnum), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
			label.ApplyStyle(m_labelStyle);
			label.OriginAlign = align;
			return label;
		}

		/// <summary>
		/// Square arrow button; without a size it is 70x70 pixels scaled by 0.75, i.e. 52.5 pixels,
		/// in normalized units, using the small button style from the skin.
		/// </summary>
		private MyGuiControlImageButton MakeButtonTiny(Vector2 position, MyStringId toolTip, MyStringId? icon, Action<MyGuiControlImageButton> onClick, Vector2? size = null)
		{
			MyGuiControlImageButton button = new MyGuiControlImageButton("Button", position, size ?? (new Vector2(70f, 70f) * 0.75f / MyGuiConstants.GUI_OPTIMAL_SIZE), null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyTexts.GetString(toolTip), null, 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER, onClick, GuiSounds.MouseClick, null, false, null, m_smallButtonStyle);
			// Disabled buttons take the shared disabled colour multiplier at 0.4 alpha, which
			// shows which arrows Update has turned off.
			button.DisabledColor = new Color(MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER, 0.4f);
			// The icon id is resolved through the skin's icon styles.
			if (icon.HasValue)
			{
				MyGuiSkinDefinition.IconStyleDefinition value = null;
				MyGuiSkinManager.Skin.IconStyles.TryGetValue(icon.Value, out value);
				button.Icon = (MyGuiControlImageButton.ButtonIcon)value;
			}
			return button;
		}

		/// <summary>
		/// Only the active cache changes: moving right appends the item at the end of the active
		/// list, moving left removes it, and the available table shows the item again because its
		/// refresh skips only active items. Callers reach it only with a row selected in the source
		/// table: the double-click path checks this, and Update enables the arrow buttons only
		/// then.
		/// </summary>
		private void MoveSelectedItem(MyGuiControlTable from, MyGuiControlTable to)
		{
			if (from == m_modsTableDisabled && to == m_modsTableEnabled)
			{
				ModItem addedItem = m_modsTableDisabled.SelectedRow.UserData as ModItem;
				m_cachedActiveMods.Add(addedItem);
			}
			else if (from == m_modsTableEnabled && to == m_modsTableDisabled)
			{
				ModItem removedItem = m_modsTableEnabled.SelectedRow.UserData as ModItem;
				m_cachedActiveMods.Remove(removedItem);
			}
			// Sorting with scrollToTop false keeps both tables at their scroll positions after the
			// move.
			m_cachedAvailableMods.Sort(CompareModItemsAlphabetically);
			RefreshLists(scrollToTop: false);
		}

		/// <summary>
		/// Local mods sort before workshop mods, then by name, so a local "Zeta" comes before a
		/// workshop "Alpha".
		/// </summary>
		private int CompareModItemsAlphabetically(ModItem modItemA, ModItem modItemB)
		{
			if (modItemA.IsLocal && !modItemB.IsLocal)
			{
				return -1;
			}
			if (!modItemA.IsLocal && modItemB.IsLocal)
			{
				return 1;
			}
			return modItemA.Name.CompareTo(modItemB.Name);
		}

		/// <summary>
		/// Local entries are saved as (folder name, id 0, name); workshop entries use the id as the
		/// name and keep the title as the third value, so id 123 titled "Castle" becomes ("123",
		/// 123, "Castle").
		/// </summary>
		private void GetActiveMods(MyModSetup outputList)
		{
			foreach (ModItem cachedActiveMod in m_cachedActiveMods)
			{
				string name = cachedActiveMod.Name;
				if (!cachedActiveMod.IsLocal)
				{
					name = cachedActiveMod.WorkshopId.ToString();
				}
				SerializableModReference item = new SerializableModReference(name, cachedActiveMod.IsLocal ? 0 : cachedActiveMod.WorkshopId.GetValueOrDefault(), cachedActiveMod.Name);
				outputList.Mods.Add(item);
			}
		}

		/// <summary>
		/// Only the available table is filtered by compatibility, so only it is rebuilt.
		/// </summary>
		private void OnShowCompatibleChanged(MyGuiControlCheckbox obj)
		{
			m_showIncompatibleMods = obj.IsChecked;
			RefreshAvailableModsList();
		}

		/// <summary>
		/// Records the selection, retitles the browse/publish button to match what
		/// OnBrowseWorkshopClick will do, and clears the other table's selection so at most one
		/// table has a selected row.
		/// </summary>
		private void OnTableItemSelected(MyGuiControlTable sender, MyGuiControlTable.EventArgs eventArgs)
		{
			m_selectedRow = sender.SelectedRow;
			m_selectedTable = sender;
			m_selectedModItem = m_selectedRow?.UserData as ModItem;
			if (m_selectedModItem != null)
			{
				if (!m_selectedModItem.IsLocal)
				{
					m_browsePublishButton.Text = "View in Workshop";
				}
				else
				{
					m_browsePublishButton.Text = "Publish";
				}
			}
			else
			{
				m_browsePublishButton.Text = "Browse Workshop";
			}
			if (sender == m_modsTableEnabled)
			{
				m_modsTableDisabled.SelectedRowIndex = null;
			}
			if (sender == m_modsTableDisabled)
			{
				m_modsTableEnabled.SelectedRowIndex = null;
			}
			// Ctrl+click transfers the row at once, like a double-click.
			if (MyInput.Static.IsAnyCtrlKeyDown())
			{
				OnTableItemConfirmedOrDoubleClick(sender, eventArgs);
			}
		}

		/// <summary>
		/// Sends the selected row to the opposite table.
		/// </summary>
		private void OnTableItemConfirmedOrDoubleClick(MyGuiControlTable sender, MyGuiControlTable.EventArgs eventArgs)
		{
			if (sender.SelectedRow != null)
			{
				MyGuiControlTable to = ((sender == m_modsTableEnabled) ? m_modsTableDisabled : m_modsTableEnabled);
				MoveSelectedItem(sender, to);
			}
		}

		/// <summary>
		/// Moves the item one step up in the cache list found through the table's UserData and
		/// moves the table row in step. Update disables this button on the first row.
		/// </summary>
		private void OnMoveUpClick(MyGuiControlImageButton sender)
		{
			List<ModItem> list = m_selectedTable.UserData as List<ModItem>;
			if (list != null)
			{
				ModItem modItem = m_selectedTable.SelectedRow.UserData as ModItem;
				if (modItem != null && list.Contains(modItem))
				{
					int fromIndex = list.IndexOf(modItem);
					// An item at index 3 moves to index 2.
					list.Move(fromIndex, fromIndex - 1);
					m_selectedTable.MoveSelectedRowUp();
				}
			}
		}

		/// <summary>
		/// Mirror of OnMoveUpClick; Update disables it on the last row.
		/// </summary>
		private void OnMoveDownClick(MyGuiControlImageButton sender)
		{
			List<ModItem> list = m_selectedTable.UserData as List<ModItem>;
			if (list != null)
			{
				ModItem modItem = m_selectedTable.SelectedRow.UserData as ModItem;
				if (modItem != null && list.Contains(modItem))
				{
					int fromIndex = list.IndexOf(modItem);
					list.Move(fromIndex, fromIndex + 1);
					m_selectedTable.MoveSelectedRowDown();
				}
			}
		}

		/// <summary>
		/// Moves the item to index 0 in both the list and the table.
		/// </summary>
		private void OnMoveTopClick(MyGuiControlImageButton sender)
		{
			List<ModItem> list = m_selectedTable.UserData as List<ModItem>;
			if (list != null)
			{
				ModItem modItem = m_selectedTable.SelectedRow.UserData as ModItem;
				if (modItem != null && list.Contains(modItem))
				{
					int fromIndex = list.IndexOf(modItem);
					list.Move(fromIndex, 0);
					m_selectedTable.MoveSelectedRowTop();
				}
			}
		}

		/// <summary>
		/// Moves the item to the last index, Count - 1, in both the list and the table.
		/// </summary>
		private void OnMoveBottomClick(MyGuiControlImageButton sender)
		{
			List<ModItem> list = m_selectedTable.UserData as List<ModItem>;
			if (list != null)
			{
				ModItem modItem = m_selectedTable.SelectedRow.UserData as ModItem;
				if (modItem != null && list.Contains(modItem))
				{
					int fromIndex = list.IndexOf(modItem);
					list.Move(fromIndex, list.Count - 1);
					m_selectedTable.MoveSelectedRowBottom();
				}
			}
		}

		private void OnMoveLeftClick(MyGuiControlImageButton sender)
		{
			MoveSelectedItem(m_modsTableEnabled, m_modsTableDisabled);
		}

		private void OnMoveRightClick(MyGuiControlImageButton sender)
		{
			MoveSelectedItem(m_modsTableDisabled, m_modsTableEnabled);
		}

		/// <summary>
		/// With no active entries, every cached available mod passes the not-active test again when
		/// the tables are rebuilt.
		/// </summary>
		private void OnMoveLeftAllClick(MyGuiControlImageButton sender)
		{
			m_cachedActiveMods.Clear();
			RefreshLists();
		}

		private void OnMoveRightAllClick(MyGuiControlImageButton sender)
		{
			// Works on the whole available cache rather than the table, so mods hidden by search,
			// compatibility or category filters are added too. ToList takes the snapshot first
			// because IsActiveMod reads m_cachedActiveMods, the list AddRange is appending to.
			m_cachedActiveMods.AddRange(m_cachedAvailableMods.Where(item => !IsActiveMod(item)).ToList());
			RefreshLists();
		}

		/// <summary>
		/// Opens the tag picker with the current categories; only a YES result replaces the filter
		/// and rebuilds the available table.
		/// </summary>
		private void OnFiltersClicked(MyGuiControlImageButton sender)
		{
			MyGuiSandbox.AddScreen(new MyWorkshopTagsScreen("mod", MyWorkshop.ModCategories, m_selectedCategories, delegate(MyGuiScreenMessageBox.ResultEnum tagsResult, string[] outTags)
			{
				if (tagsResult == MyGuiScreenMessageBox.ResultEnum.YES)
				{
					List<string> list = outTags.ToList();
					// The "mod" tag is removed so the filter compares only the remaining tags.
					list.Remove("mod");
					m_selectedCategories = list;
					RefreshAvailableModsList();
				}
			}));
		}

		/// <summary>
		/// An empty search clears the terms, so every name passes CheckSearchAvailable.
		/// </summary>
		private void OnSearchTextChangedAvailable(string newText)
		{
			if (!string.IsNullOrEmpty(newText))
			{
				// Splits on single spaces; repeated spaces give empty terms, which every name
				// contains, so they do not narrow the search.
				string[] terms = newText.Split(' ');
				m_searchAvailableMods = terms.ToList();
			}
			else
			{
				m_searchAvailableMods.Clear();
			}
			RefreshAvailableModsList();
		}

		/// <summary>
		/// Publishes or updates the row selected in the available table, whatever m_selectedModItem
		/// is. After a Yes it reuses the tags and title of a matching workshop item, stops if
		/// another user owns that item, asks for tags, adds the game version tag and publishes.
		/// </summary>
		private void OnPublishModClick(MyGuiControlImageButton sender)
		{
			MyGuiControlTable.Row selectedRow = m_modsTableDisabled.SelectedRow;
			if (selectedRow != null && selectedRow.UserData != null)
			{
				ModItem mod = (ModItem)selectedRow.UserData;
				// The path is the mod folder's name under the mods directory.
				string modFullPath = Path.Combine(MyFileSystem.ModsPath, mod.Name);
				string name = mod.Name;
				MyStringId messageText;
				MyStringId messageCaption;
				if (mod.WorkshopId != 0)
				{
					messageText = MyCommonTexts.MessageBoxTextDoYouWishToUpdateMod;
					messageCaption = MyCommonTexts.MessageBoxCaptionDoYouWishToUpdateMod;
				}
				else
				{
					messageText = MyCommonTexts.MessageBoxTextDoYouWishToPublishMod;
					messageCaption = MyCommonTexts.MessageBoxCaptionDoYouWishToPublishMod;
				}
				MyMessageBox.Show(messageText, messageCaption, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, delegate(MyDialogResult messageResult)
				{
					if (messageResult == MyDialogResult.Yes)
					{
						List<string> list = null;
						// Looks up workshop data for this id in the cached lists to reuse its
						// tags, title and visibility.
						MyWorkshopItem subscribedItem = GetSubscribedItem(mod.WorkshopId ?? 0);
						if (subscribedItem != null)
						{
							list = new List<string>(subscribedItem.Tags);
							// Updating is allowed only for items owned by the signed-in user;
							// otherwise an error is shown and nothing is published.
							if (subscribedItem.OwnerId != Sync.MyId)
							{
								MyMessageBox.Show(MyCommonTexts.MessageBoxTextPublishFailed_OwnerMismatchMod, MyCommonTexts.MessageBoxCaptionModPublishFailed, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
								return;
							}
							name = subscribedItem.Title;
						}
						MyGuiSandbox.AddScreen(new MyWorkshopTagsScreen("mod", MyWorkshop.ModCategories, list, delegate(MyGuiScreenMessageBox.ResultEnum tagsResult, string[] outTags)
						{
							if (tagsResult == MyGuiScreenMessageBox.ResultEnum.YES)
							{
								Version gameVersion = MyPerGameSettings.BasicGameInfo.GameVersion;
								// Only major and minor are tagged, so game version 1.2.3 adds the
								// tag "1.2".
								string gameVersionTag = $"{gameVersion.Major}.{gameVersion.Minor}";
								string[] publishedTags = outTags.Concat(Enumerable.Repeat(gameVersionTag, 1)).ToArray();
								// An existing item keeps its visibility; a new one is published as
								// Private. OnItemPublished receives the folder path so it can
								// update its metadata.
								MyWorkshop.PublishModAsync(modFullPath, name, null, mod.WorkshopId ?? 0, publishedTags, (subscribedItem != null) ? subscribedItem.Visibility : MyPublishedFileVisibility.Private, delegate(MyGameServiceCallResult result, ulong id)
								{
									OnItemPublished(modFullPath, result, id);
								});
							}
						}));
					}
				});
			}
		}

		/// <summary>
		/// Follows the button text set in OnTableItemSelected: a workshop entry opens its workshop
		/// page, a local entry goes to OnPublishModClick, and no selection opens the workshop mod
		/// browser.
		/// </summary>
		private void OnBrowseWorkshopClick(MyGuiControlImageButton obj)
		{
			if (m_selectedModItem != null)
			{
				if (m_selectedModItem.WorkshopId.HasValue && !m_selectedModItem.IsLocal)
				{
					// Id 0 has no workshop page, so nothing is opened.
					if (m_selectedModItem.WorkshopId.Value == 0L)
					{
						return;
					}
					MyGuiSandbox.OpenUrlWithFallback(string.Format(MySteamConstants.URL_WORKSHOP_VIEW_ITEM_FORMAT, m_selectedModItem.WorkshopId.Value), "Steam Workshop");
				}
				else
				{
					OnPublishModClick(obj);
				}
			}
			else
			{
				MyGuiSandbox.OpenUrlWithFallback(MySteamConstants.URL_BROWSE_WORKSHOP_MODS, "Steam Workshop");
			}
		}

		/// <summary>
		/// Ignored while a download is already pending; otherwise it sets the flag, which also
		/// hides the screen until the new list arrives.
		/// </summary>
		private void OnRefreshClick(MyGuiControlImageButton obj)
		{
			if (!m_listNeedsReload)
			{
				m_listNeedsReload = true;
				DownloadList();
			}
		}

		/// <summary>
		/// Replaces the caller's list with the active cache in its current order, then closes.
		/// </summary>
		private void OnOkClick(MyGuiControlImageButton obj)
		{
			ClosedWithOk = true;
			m_modListToEdit.Clear();
			GetActiveMods(m_modListToEdit);
			CloseScreen();
		}

		private void OnCancelClick(MyGuiControlImageButton obj)
		{
			CloseScreen();
		}

		/// <summary>
		/// Recomputes the arrow buttons' enabled state every frame from the selection and row
		/// counts.
		/// </summary>
		public override bool Update(bool hasFocus)
		{
			bool hasSelection = m_selectedRow != null;
			bool canMoveUp = hasSelection && m_selectedTable.SelectedRowIndex > 0;
			m_moveTopButton.Enabled = canMoveUp;
			m_moveUpButton.Enabled = canMoveUp;
			// With 5 rows, index 4 disables Down and Bottom, and index 0 disables Up and Top.
			bool canMoveDown = hasSelection && m_selectedTable.SelectedRowIndex < m_selectedTable.RowsCount - 1;
			m_moveBottomButton.Enabled = canMoveDown;
			m_moveDownButton.Enabled = canMoveDown;
			m_moveLeftButton.Enabled = (hasSelection && m_selectedTable == m_modsTableEnabled);
			m_moveRightButton.Enabled = (hasSelection && m_selectedTable == m_modsTableDisabled);
			m_moveLeftAllButton.Enabled = (m_modsTableEnabled.RowsCount > 0);
			m_moveRightAllButton.Enabled = (m_modsTableDisabled.RowsCount > 0);
			return base.Update(hasFocus);
		}

		/// <summary>
		/// While a download is pending this returns false and draws nothing.
		/// </summary>
		public override bool Draw()
		{
			if (m_listNeedsReload)
			{
				return false;
			}
			return base.Draw();
		}

		/// <summary>
		/// The first show starts the download that fills both tables.
		/// </summary>
		protected override void OnShow()
		{
			base.OnShow();
			if (m_listNeedsReload)
			{
				DownloadList();
			}
		}

		/// <summary>
		/// Shows a progress screen that runs StartAsyncDownload, waits for its result and then
		/// calls FinishAsyncDownload.
		/// </summary>
		private void DownloadList()
		{
			ParallelTasks.CancelToken cancelToken = new ParallelTasks.CancelToken();
			// Cancelling the progress screen closes this whole screen without saving.
			cancelToken.OnCancelled += delegate
			{
				CloseScreen();
			};
			MyProgressScreen progressScreen = MyProgressScreen.Create(MyTexts.GetString(MyCommonTexts.LoadingPleaseWait), cancelToken);
			progressScreen.HookTask(StartAsyncDownload, FinishAsyncDownload);
			MyGuiSandbox.AddScreen(progressScreen);
		}

		/// <summary>
		/// Collects the workshop id of every active entry that has one, local or not, for
		/// LoadListResult to resolve.
		/// </summary>
		private IMyAsyncResult StartAsyncDownload()
		{
			HashSet<ulong> activeModIds = new HashSet<ulong>();
			foreach (ModItem cachedActiveMod in m_cachedActiveMods)
			{
				if (cachedActiveMod.WorkshopId.HasValue)
				{
					activeModIds.Add(cachedActiveMod.WorkshopId.Value);
				}
			}
			return new LoadListResult(activeModIds);
		}

		/// <summary>
		/// Runs once the download has completed. It clears the pending flag, rebuilds the available
		/// cache and refreshes active entries with their workshop data.
		/// </summary>
		private void FinishAsyncDownload(IMyAsyncResult result)
		{
			m_listNeedsReload = false;
			LoadListResult loadListResult = (LoadListResult)result;
			m_cachedAvailableMods.Clear();
			// Local folders come first, then subscriptions in returned order; a local folder and a
			// subscription with the same id stay separate entries.
			List<ModItem> localMods = GetLocalMods();
			m_cachedAvailableMods.AddRange(localMods);
			foreach (MyWorkshopItem subscribedMod in loadListResult.SubscribedMods)
			{
				ModItem item = new ModItem(subscribedMod);
				m_cachedAvailableMods.Add(item);
			}
			// Each active workshop entry whose id matches a fetched world mod gets its title,
			// version, visibility and metadata, which fixes its name, version and compatibility
			// for the refresh below.
			foreach (MyWorkshopItem worldMod in loadListResult.WorldMods)
			{
				foreach (ModItem cachedActiveMod in m_cachedActiveMods)
				{
					if (!cachedActiveMod.IsLocal && cachedActiveMod.WorkshopId == worldMod.Id)
					{
						cachedActiveMod.OverrideWithSubscribedItem(worldMod);
					}
				}
			}
			RefreshAvailableModsList();
			RefreshActiveModsList();
		}

		/// <summary>
		/// Searches the available cache, then the active cache, for a non-local entry with this id
		/// and returns the first match's workshop item. That item can be null for an active entry
		/// the download has not updated yet.
		/// </summary>
		private MyWorkshopItem GetSubscribedItem(ulong publishedFileId)
		{
			if (m_cachedAvailableMods != null)
			{
				foreach (ModItem cachedAvailableMod in m_cachedAvailableMods)
				{
					ulong? workshopId = cachedAvailableMod.WorkshopId;
					ulong? searchedId = publishedFileId;
					// searchedId always has a value, so an entry with no WorkshopId never matches.
					if ((workshopId.GetValueOrDefault() == searchedId.GetValueOrDefault()) & (workshopId.HasValue == searchedId.HasValue) && !cachedAvailableMod.IsLocal)
					{
						return cachedAvailableMod.SubscribedItem;
					}
				}
			}
			if (m_cachedActiveMods != null)
			{
				foreach (ModItem cachedActiveMod in m_cachedActiveMods)
				{
					ulong? activeWorkshopId = cachedActiveMod.WorkshopId;
					ulong? searchedId = publishedFileId;
					if ((activeWorkshopId.GetValueOrDefault() == searchedId.GetValueOrDefault()) & (activeWorkshopId.HasValue == searchedId.HasValue) && !cachedActiveMod.IsLocal)
					{
						return cachedActiveMod.SubscribedItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds both tables; both rebuilds also clear the selection fields.
		/// </summary>
		private void RefreshLists(bool scrollToTop = true)
		{
			RefreshActiveModsList(scrollToTop);
			RefreshAvailableModsList(scrollToTop);
		}

		/// <summary>
		/// Each non-empty top-level folder of the mods directory becomes a local ModItem named
		/// after the folder; empty folders are skipped.
		/// </summary>
		private List<ModItem> GetLocalMods()
		{
			List<ModItem> list = new List<ModItem>();
			// Creates the mods directory when missing so the listing below has a directory to
			// read.
			if (!Directory.Exists(MyFileSystem.ModsPath))
			{
				Directory.CreateDirectory(MyFileSystem.ModsPath);
			}
			string[] directories = Directory.GetDirectories(MyFileSystem.ModsPath, "*", SearchOption.TopDirectoryOnly);
			foreach (string modFullPath in directories)
			{
				string name = Path.GetFileName(modFullPath);
				if (Directory.GetFileSystemEntries(modFullPath).Length != 0)
				{
					ModItem item = new ModItem(name, modFullPath);
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Local items match active local entries by name; workshop items match active non-local
		/// entries by id. A workshop item with id 5 does not match an active local entry whose
		/// metadata also holds id 5.
		/// </summary>
		private bool IsActiveMod(ModItem item)
		{
			foreach (ModItem cachedActiveMod in m_cachedActiveMods)
			{
				if (item.IsLocal && cachedActiveMod.IsLocal && item.Name == cachedActiveMod.Name)
				{
					return true;
				}
				if (!item.IsLocal)
				{
					ulong? workshopId = item.WorkshopId;
					ulong? activeWorkshopId = cachedActiveMod.WorkshopId;
					if ((workshopId.GetValueOrDefault() == activeWorkshopId.GetValueOrDefault()) & (workshopId.HasValue == activeWorkshopId.HasValue) && !cachedActiveMod.IsLocal)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Filters in order: not active, search terms, compatibility, then categories. Incompatible
		/// and obsolete mods show in dark red.
		/// </summary>
		private void RefreshAvailableModsList(bool scrollToTop = true)
		{
			m_selectedRow = null;
			m_selectedTable = null;
			m_modsTableDisabled.Clear();
			foreach (ModItem cachedAvailableMod in m_cachedAvailableMods)
			{
				if (!IsActiveMod(cachedAvailableMod) && CheckSearchAvailable(cachedAvailableMod.Name))
				{
					MyModCompatibility modCompatibility = cachedAvailableMod.ModCompatibility;
					if (modCompatibility != MyModCompatibility.Compatible && !m_showIncompatibleMods)
					{
						continue;
					}
					// The category filter applies only to items with workshop data, so local mods
					// always pass it.
					if (cachedAvailableMod.SubscribedItem != null && m_selectedCategories.Count > 0)
					{
						bool hasSelectedCategory = false;
						foreach (string tag in cachedAvailableMod.SubscribedItem.Tags)
						{
							if (m_selectedCategories.Contains(tag))
							{
								hasSelectedCategory = true;
								break;
							}
						}
						if (!hasSelectedCategory)
						{
							continue;
						}
					}
					MyTooltip modTooltip = GetModTooltip(cachedAvailableMod.ModPath, cachedAvailableMod.SubscribedItem);
					MyGuiHighlightTexture? icon = (cachedAvailableMod.IsLocal ? MyGuiConstants.TEXTURE_ICON_MODS_LOCAL : MyGuiConstants.TEXTURE_ICON_MODS_WORKSHOP);
					Color? colorMask = GetCompatibilityColor(modCompatibility);
					MyGuiControlTable.Row row = new MyGuiControlTable.Row(cachedAvailableMod);
					row.AddCell(new MyGuiControlTable.Cell(string.Empty, modTooltip, null, icon));
					// The two leading spaces set the name off from the icon column.
					row.AddCell(new MyGuiControlTable.Cell("  " + cachedAvailableMod.Name, modTooltip, colorMask));
					row.AddCell(new MyGuiControlTable.Cell(cachedAvailableMod.VersionString, modTooltip, colorMask));
					m_modsTableDisabled.Add(row);
				}
			}
			if (scrollToTop)
			{
				m_modsTableDisabled.ScrollToTop();
			}
		}

		/// <summary>
		/// Unlike the available list, every active entry is shown whatever its compatibility or
		/// tags, subject only to the active search terms.
		/// </summary>
		private void RefreshActiveModsList(bool scrollToTop = true)
		{
			m_selectedRow = null;
			m_selectedTable = null;
			m_modsTableEnabled.Clear();
			foreach (ModItem cachedActiveMod in m_cachedActiveMods)
			{
				if (CheckSearchActive(cachedActiveMod.Name))
				{
					MyModCompatibility modCompatibility = cachedActiveMod.ModCompatibility;
					MyTooltip modTooltip = GetModTooltip(cachedActiveMod.ModPath, cachedActiveMod.SubscribedItem);
					MyGuiHighlightTexture? icon = (cachedActiveMod.IsLocal ? MyGuiConstants.TEXTURE_ICON_MODS_LOCAL : MyGuiConstants.TEXTURE_ICON_MODS_WORKSHOP);
					Color? colorMask = GetCompatibilityColor(modCompatibility);
					MyGuiControlTable.Row row = new MyGuiControlTable.Row(cachedActiveMod);
					row.AddCell(new MyGuiControlTable.Cell(string.Empty, modTooltip, null, icon));
					row.AddCell(new MyGuiControlTable.Cell("  " + cachedActiveMod.Name, modTooltip, colorMask));
					row.AddCell(new MyGuiControlTable.Cell(cachedActiveMod.VersionString, modTooltip, colorMask));
					m_modsTableEnabled.Add(row);
				}
			}
			if (scrollToTop)
			{
				m_modsTableEnabled.ScrollToTop();
			}
		}

		/// <summary>
		/// True when the lower-cased name contains every term, or when there are no terms. For
		/// example, "cas wall" matches "Castle Walls" but not "Castle".
		/// </summary>
		private bool CheckSearchAvailable(string name)
		{
			bool result = true;
			string lowerName = name.ToLower();
			foreach (string searchAvailableMod in m_searchAvailableMods)
			{
				if (!lowerName.Contains(searchAvailableMod.ToLower()))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		private bool CheckSearchActive(string name)
		{
			bool result = true;
			string lowerName = name.ToLower();
			foreach (string searchActiveMod in m_searchActiveMods)
			{
				if (!lowerName.Contains(searchActiveMod.ToLower()))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Both NotCompatible and Obsolete mods are shown in dark red; null keeps the table's
		/// normal colour.
		/// </summary>
		private Color? GetCompatibilityColor(MyModCompatibility compatibility)
		{
			if (compatibility == MyModCompatibility.NotCompatible || compatibility == MyModCompatibility.Obsolete)
			{
				return Color.DarkRed;
			}
			return null;
		}

		/// <summary>
		/// Builds the row tooltip in sections: the path, then the workshop title and description,
		/// then a compatibility warning, and later any dependencies.
		/// </summary>
		private MyTooltip GetModTooltip(string modFullPath = null, MyWorkshopItem mod = null)
		{
			MyTooltip myTooltip = new MyTooltip();
			if (!string.IsNullOrEmpty(modFullPath))
			{
				myTooltip.AddTitle(modFullPath);
				// A path that is missing on disk with no workshop item to fall back on gets only
				// the missing-mod note.
				if (!MyFileSystem.DirectoryExists(modFullPath) && !MyFileSystem.FileExists(modFullPath) && mod == null)
				{
					myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.ScreenMods_MissingLocalMod), m_tooltipBodyStyle);
					return myTooltip;
				}
			}
			if (mod != null)
			{
				if (myTooltip.ToolTips.Count > 0)
				{
					myTooltip.AddLine("");
				}
				myTooltip.AddTitle(mod.Title);
				if (!string.IsNullOrEmpty(mod.Description))
				{
					string description = mod.Description;
					// Descriptions longer than 128 characters are cut to 128 and end with an
					// ellipsis.
					if (description.Length > 128)
					{
						description = description.Substring(0, 128) + "…";
					}
					myTooltip.AddLine(description, m_tooltipBodyStyle);
				}
			}
			// The path is checked first when given, otherwise the workshop metadata; with neither,
			// the mod counts as NotCompatible and gets the warning.
			MyModCompatibility myModCompatibility = MyModCompatibility.NotCompatible;
			if (modFullPath != null)
			{
				myModCompatibility = MyWorkshop.CheckModCompatibility(modFullPath);
			}
			else if (mod != null)
			{
				myModCompatibility = MyWorkshop.CheckModCompatibility(mod.Metadata);
			}
			switch (myModCompatibility)
			{
			case MyModCompatibility.NotCompatible:
				myTooltip.AddLine("");
				myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.MessageBoxCaptionWarning), m_tooltipHeaderStyle);
				myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.ScreenMods_IncompatibleMod_Tooltip), m_tooltipBodyStyle);
				break;
			case MyModCompatibility.Obsolete:
				myTooltip.AddLine("");
				myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.MessageBoxCaptionWarning), m_tooltipHeaderStyle);
				myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.ScreenMods_IncompatibleMod_Tooltip), m_tooltipBodyStyle);
				// Only workshop items with metadata can show the supported game version.
				if (mod != null && mod.Metadata != null)
				{
					myTooltip.AddLine(string.Format(MyTexts.GetString(MyCommonTexts.ScreenMods_IncompatibleMod_SupportedVersion_Tooltip), mod.Metadata.MaxGameVersion), m_tooltipBodyStyle);
				}
				break;
			}
			if (mod != null)
			{
				// Dependencies are fetched on a worker for each row built, and their lines are
				// appended after the tooltip has been returned and attached, so they appear once
				// the fetch finishes.
				if (mod.Dependencies.Count > 0)
				{
					List<MyWorkshopItem> deps = new List<MyWorkshopItem>(mod.Dependencies.Count);
					Workers.Do(delegate
					{
						MyWorkshop.GetItemsBlocking(mod.Dependencies, deps);
					}).OnComplete(delegate
					{
						// Runs when the background fetch finishes and appends the dependency
						// titles and a note to the tooltip the row already holds.
						myTooltip.AddLine("");
						myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.ScreenMods_HasDependencies));
						foreach (MyWorkshopItem item in deps)
						{
							myTooltip.AddLine($"- {item.Title}");
						}
						myTooltip.AddLine("");
						myTooltip.AddLine(MyTexts.GetString(MyCommonTexts.ScreenMods_DependenciesNote));
					});
				}
			}
			return myTooltip;
		}

		/// <summary>
		/// On success it records the id and owner in the local folder's metadata, then after the
		/// message is closed opens the item's page in the overlay and downloads the lists again.
		/// </summary>
		private void OnItemPublished(string path, MyGameServiceCallResult result, ulong id)
		{
			if (result == MyGameServiceCallResult.OK)
			{
				MyWorkshop.UpdateModMetadata(path, id, Sync.MyId);
				MyMessageBox.Show(MyCommonTexts.MessageBoxTextModPublished, MyCommonTexts.MessageBoxCaptionModPublished, MyMessageBoxButtons.OK, MyMessageBoxIcon.Info, MyMessageBoxDefaultButton.Button1, delegate
				{
					MyGameService.OpenOverlayUrl($"http://steamcommunity.com/sharedfiles/filedetails/?id={id}");
					DownloadList();
				});
				return;
			}
			MyStringId textEnum;
			// Access-denied and limit-exceeded results get their own messages; any other failure
			// gets the generic publish-failed text.
			switch (result)
			{
			case MyGameServiceCallResult.AccessDenied:
				textEnum = MyCommonTexts.MessageBoxTextPublishFailed_AccessDenied;
				break;
			case MyGameServiceCallResult.LimitExceeded:
				textEnum = MyCommonTexts.MessageBoxTextPublishFailed_LimitExceeded;
				break;
			default:
				textEnum = MyCommonTexts.MessageBoxTextWorldPublishFailed;
				break;
			}
			MyMessageBox.Show(textEnum, MyCommonTexts.MessageBoxCaptionModPublishFailed, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
		}
	}
}
