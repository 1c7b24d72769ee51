using Medieval.Entities.Components.Blocks;
using Medieval.GUI.Controls;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Engine;
using VRage.Game.Input;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Blueprints
{
	public class MyBlueprintScreen : MyGuiScreenBase
	{
		/// <summary>
		/// Page size for the blueprint grid. RefreshScreen lays controls out in 6 columns, so 18
		/// fills exactly 3 rows. Paging math in UpdatePaginationElements and
		/// OnNextPageButtonClicked also depends on it.
		/// </summary>
		private const int MaxBlueprintsPerPage = 18;

		/// <summary>
		/// The controller which handles browsing through the query.
		/// </summary>
		private MyBlueprintScreenController m_controller;

		/// <summary>
		/// The type of the bookmark.
		/// </summary>
		public enum BookmarkType
		{
			/// <summary>
			/// Default is the zero member, so m_selectedBookmarkType starts as Default. This
			/// matches the bookmark that CreateBookmark marks as checked.
			/// </summary>
			Default,
			OfficialOnly,
			SubscribedOnly,
			FavoriteOnly,
			/// <summary>
			/// Members are declared in this order, and CreateBookmarks stacks the buttons in this
			/// same order, so AllWorkshop is drawn above LocalOnly and MineOnly.
			/// </summary>
			AllWorkshop,
			LocalOnly,
			MineOnly
		}

		/// <summary>
		/// The main panel of this screen.
		/// </summary>
		private MyDecoratedPanel m_mainPanel;

		/// <summary>
		/// The filter panel of this screen.
		/// </summary>
		private MyGuiControlParent m_topFilters;

		/// <summary>
		/// The bookmarks of this screen.
		/// </summary>
		private List<MyGuiControlImageButton> m_bookmarks = new List<MyGuiControlImageButton>(5);

		/// <summary>
		/// The search textbox of this screen.
		/// </summary>
		private MySearchBox m_searchTextbox;

		/// <summary>
		/// The tag combobox of this screen.
		/// </summary>
		private MyGuiControlCombobox m_tagCombobox;

		/// <summary>
		/// The controls containing blueprints.
		/// </summary>
		private List<MyBlueprintControl> m_blueprintControls = new List<MyBlueprintControl>(MaxBlueprintsPerPage);

		/// <summary>
		/// The previous page button.
		/// </summary>
		private MyGuiControlImageButton m_previousPageButton;
		
		/// <summary>
		/// The next page button.
		/// </summary>
		private MyGuiControlImageButton m_nextPageButton;
		
		/// <summary>
		/// The page label.
		/// </summary>
		private MyGuiControlLabel m_pageLabel;

		/// <summary>
		/// The selected bookmark.
		/// </summary>
		private BookmarkType m_selectedBookmarkType;

		/// <summary>
		/// The current page.
		/// </summary>
		private int m_currentPage;

		/// <summary>
		/// The wheel control to show while a query is running.
		/// </summary>
		private MyGuiControlRotatingWheel m_wheel;

		/// <summary>
		/// The waiting label.
		/// </summary>
		private MyGuiControlLabel m_loadingLabel;

		/// <summary>
		/// The blueprint to open when this screen shows itself.
		/// </summary>
		private MyBlueprintDetailController m_blueprintToOpen;

		public MyBlueprintScreen(MyBlueprintScreenController controller) : base(null, null, null, false)
		{
			EnabledBackgroundFade = true;
			m_controller = controller;

			// The controls must exist before the query runs, because ExecuteQuery reads the search
			// textbox and the tag combobox.
			RecreateControls(true);
			ExecuteQuery(0);
		}

		public MyBlueprintScreen(MyBlueprintScreenController controller, MyBlueprintDetailController blueprint) : base(null, null, null, false)
		{
			EnabledBackgroundFade = true;
			m_controller = controller;

			RecreateControls(true);
			ExecuteQuery(0);

			// This is stored after the first query starts and is only opened in OnShow. That way
			// the detail screen is added on top of this screen once this screen is shown.
			m_blueprintToOpen = blueprint;
		}

		/// <summary>
		/// Overriding this so we can display the blueprint details screen after the blueprint screen itself was shown.
		/// </summary>
		protected override void OnShow()
		{
			base.OnShow();
			if (m_blueprintToOpen != null)
			{
				MyBlueprintDetailScreen screen = new MyBlueprintDetailScreen(m_blueprintToOpen);
				screen.Closed += HandleDetailScreenClosed;

				MyGuiSandbox.AddScreen(screen);
				// This is cleared so that showing the screen again does not reopen the same
				// blueprint.
				m_blueprintToOpen = null;
			}
		}

		/// <summary>
		/// Overriding so we can register our keybindings to be able to flip through the pages.
		/// </summary>
		protected override void SetupInput()
		{
			base.SetupInput();

			// Scroll up and down flip pages through the same handlers as the buttons, so the
			// spinner guard and page clamping still apply.
			m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollUp"), ScrollPrev);
			m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollDown"), ScrollNext);
			m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Blueprints"), CloseBlueprintScreen);
		}

		public override string GetFriendlyName()
		{
			return "Blueprint Screen";
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Default)
			{
				Size = new Vector2(1500, 1000) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_AllBlueprints),
				TitleFixedWidth = 600 / MyGuiConstants.GUI_OPTIMAL_SIZE.X
			};
			m_mainPanel.OnTopRightButtonClicked += OnCloseClicked;
			m_mainPanel.Position = (new Vector2(50, -50)) / MyGuiConstants.GUI_OPTIMAL_SIZE;

			Controls.Add(m_mainPanel);

			// We calculate the top-left offset and override the absolute x position to match a value of -625;
			Vector2 relativePos = -0.5f * m_mainPanel.Size + m_mainPanel.Padding.TopLeftOffset;
			// The computed X is replaced so the filters share the left edge used by the
			// previous-page button. -625 is half the 1250 px width of six 200 px columns with five
			// 10 px gaps.
			relativePos.X = -625 / MyGuiConstants.GUI_OPTIMAL_SIZE.X;

			// And we have the filter panel.
			m_topFilters = new MyGuiControlParent();
			m_topFilters.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_topFilters.Size = new Vector2(1251, 80) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_topFilters.Position = relativePos;
			m_topFilters.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, null, 10 / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

			m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, m_topFilters);

			m_searchTextbox = new MySearchBox(null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
			{
				LayoutStyle = MyGuiControlLayoutStyle.Available
			};
			m_searchTextbox.OnTextChanged += OnTextChanged;

			MyLabelledControl searchLabel = new MyLabelledControl(false)
			{
				Label = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Search),
				LayoutStyle = MyGuiControlLayoutStyle.Available,
				Child = m_searchTextbox
			};
			m_topFilters.Controls.Add(searchLabel);

			m_tagCombobox = new MyGuiControlCombobox()
			{
				LayoutStyle = MyGuiControlLayoutStyle.Available,
			};
			// Key 0 is reserved for "any tag". ExecuteQuery treats that key as "no tag filter".
			m_tagCombobox.AddItem(0, MyTexts.GetString(MyMedievalTexts.BlueprintTags_Any));

			// Category keys start at 1, so key k maps to BlueprintCategories[k - 1].
			long startId = 1;
			foreach (MyWorkshop.Category category in MyWorkshop.BlueprintCategories)
			{
				m_tagCombobox.AddItem(startId++, MyTexts.GetString(category.LocalizableName));
			}
			m_tagCombobox.SelectItemByKey(0, true);
			m_tagCombobox.ItemSelected += OnComboboxChanged;

			MyLabelledControl tagLabel = new MyLabelledControl(false)
			{
				Label = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Tags),
				Size = new Vector2(305, 80) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				Child = m_tagCombobox,
			};
			m_topFilters.Controls.Add(tagLabel);

			// Sorting combobox.
			MyGuiControlCombobox sortingCombobox = new MyGuiControlCombobox()
			{
				LayoutStyle = MyGuiControlLayoutStyle.Available,
			};
			// These keys are cast straight to SortingStyle in OnSortingChanged. The order here
			// must match that enum.
			sortingCombobox.AddItem(0, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_NameAZ));
			sortingCombobox.AddItem(1, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_NameZA));
			sortingCombobox.AddItem(2, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_AuthorAZ));
			sortingCombobox.AddItem(3, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_AuthorZA));
			sortingCombobox.AddItem(4, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Newest));
			sortingCombobox.AddItem(5, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Oldest));
			sortingCombobox.AddItem(6, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_HighestRated));
			sortingCombobox.AddItem(7, MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LowestRated));
			sortingCombobox.SelectItemByKey(0, true);
			sortingCombobox.ItemSelected += OnSortingChanged;

			MyLabelledControl sortingLabel = new MyLabelledControl(false)
			{
				Label = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Sorting),
				Size = new Vector2(305, 80) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				Child = sortingCombobox,
			};
			m_topFilters.Controls.Add(sortingLabel);

			// And we have the bookmarks.
			CreateBookmarks();

			//  Set the title when linking a blueprint from a block.
			if (m_controller.ActiveBlueprint.HasValue)
			{
				MyBlueprintControlBlockComponent.BlueprintProgress blueprintProgress = m_controller.ActiveBlueprint.Value;
				if (blueprintProgress.Blueprint != null)
				{
					m_mainPanel.Title = blueprintProgress.Blueprint.Name;
				}
				else
				{
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_ActiveBlueprint);
				}
			}

			// We finally create the browsing controls.
			CreateBlueprintBrowsingControls();
		}

		/// <summary>
		/// Creates the bookmarks which change the type of search.
		/// One bookmark is created for each value of <see cref="BookmarkType"/>, stacked vertically.
		/// </summary>
		private void CreateBookmarks()
		{
			Vector2 currentBookmarkPosition = new Vector2(-761, -450) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// Enum.GetValues returns members in value order, which sets the top-to-bottom order of
			// the bookmarks.
			foreach (BookmarkType bookmarkType in Enum.GetValues(typeof(BookmarkType)))
			{
				MyGuiControlImageButton bookmark = CreateBookmark(bookmarkType);
				bookmark.Position = currentBookmarkPosition;

				m_bookmarks.Add(bookmark);
				Controls.Add(bookmark);

				// The next bookmark goes one button height plus a 10 px gap lower.
				currentBookmarkPosition.Y += bookmark.Size.Y + 10 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
			}
		}

		/// <summary>
		/// Creates a single bookmark button.
		/// </summary>
		private MyGuiControlImageButton CreateBookmark(BookmarkType bookmarkType)
		{
			string tooltip = string.Empty;
			string iconPath = string.Empty;
			Color defaultColor = Color.White;
			switch (bookmarkType)
			{
				case BookmarkType.Default:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Default);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/Default.png";
					defaultColor = new Color(250, 105, 100, 255);
					break;
				case BookmarkType.OfficialOnly:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_OfficialOnly);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/Official.png";
					defaultColor = new Color(200, 128, 221, 255);
					break;
				case BookmarkType.SubscribedOnly:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_SubscribedOnly);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/SubscribedOnly.png";
					defaultColor = new Color(130, 130, 130, 255);
					break;
				case BookmarkType.FavoriteOnly:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_FavoriteOnly);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/Favorite.png";
					defaultColor = new Color(130, 130, 130, 255);
					break;
				case BookmarkType.LocalOnly:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LocalOnly);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/LocalOnly.png";
					defaultColor = new Color(125, 150, 255, 255);
					break;
				case BookmarkType.MineOnly:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_PublishedOnly);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/Published.png";
					defaultColor = new Color(125, 150, 255, 255);
					break;
				case BookmarkType.AllWorkshop:
					tooltip = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_AllOnWorkshop);
					iconPath = "Textures/GUI/Blueprint/Bookmarks/Workshop.png";
					defaultColor = new Color(130, 130, 130, 255);
					break;
			}

			MyGuiControlImageButton bookmarkButton = new MyGuiControlImageButton("Button", null, new Vector2(128, 74) / MyGuiConstants.GUI_OPTIMAL_SIZE);
			bookmarkButton.ApplyStyle(MyStringId.GetOrCompute("BookBookmarkLeft"));
			bookmarkButton.SetToolTip(tooltip);
			bookmarkButton.Icon.Normal = iconPath;
			bookmarkButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			bookmarkButton.Position = new Vector2(-760, -450) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			bookmarkButton.ButtonClicked += OnBookmarkButtonClicked;
			bookmarkButton.UserData = bookmarkType;
			// Only the Default bookmark starts checked, matching the initial
			// m_selectedBookmarkType.
			bookmarkButton.Checked = bookmarkType == BookmarkType.Default;
			bookmarkButton.ColorMask = defaultColor;

			return bookmarkButton;
		}

		/// <summary>
		/// The controls responsible for the browsing through the blueprints.
		/// This include the previous/next page buttons.
		/// </summary>
		private void CreateBlueprintBrowsingControls()
		{
			m_previousPageButton = new MyGuiControlImageButton();
			m_previousPageButton.ApplyStyle("DecoratedPanel_Button");
			m_previousPageButton.Size = new Vector2(200, 40) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_previousPageButton.Position = new Vector2(-625 / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.5f * m_mainPanel.Size.Y)  + new Vector2(0, -50) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_previousPageButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
			m_previousPageButton.Text = MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_Previous);
			m_previousPageButton.ButtonClicked += OnPreviousPageButtonClicked;
			m_previousPageButton.Enabled = false;

			m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, m_previousPageButton);

			m_nextPageButton = new MyGuiControlImageButton();
			m_nextPageButton.ApplyStyle("DecoratedPanel_Button");
			m_nextPageButton.Size = new Vector2(200, 40) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_nextPageButton.Position = new Vector2(625 / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.5f * m_mainPanel.Size.Y) + new Vector2(0, -50) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_nextPageButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
			m_nextPageButton.Text = MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_Next);
			m_nextPageButton.ButtonClicked += OnNextPageButtonClicked;
			m_nextPageButton.Enabled = false;

			m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, m_nextPageButton);

			m_pageLabel = new MyGuiControlLabel();
			m_pageLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_BoldLabel"));
			m_pageLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
			m_pageLabel.Position = new Vector2(0, 0.5f * m_mainPanel.Size.Y) + new Vector2(0, -65) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_pageLabel.Text = string.Empty;

			m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, m_pageLabel);
		}

		/// <summary>
		/// Executes the query of the blueprint screen controller.
		/// </summary>
		/// <param name="interval"></param>
		private void ExecuteQuery(long interval)
		{
			// The screen can exist without a controller. In that case no query is sent and the
			// spinner is never shown.
			if (m_controller == null)
			{
				return;
			}

			MyBlueprintScreenController.Filter filter = new MyBlueprintScreenController.Filter();
			switch (m_selectedBookmarkType)
			{
				case BookmarkType.Default:
					filter.Source = MyBlueprintScreenController.BlueprintSource.All;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.Subscribed;
					break;
				case BookmarkType.OfficialOnly:
					filter.Source = MyBlueprintScreenController.BlueprintSource.OfficialBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.None;
					break;
				case BookmarkType.SubscribedOnly:
					filter.Source = MyBlueprintScreenController.BlueprintSource.WorkshopBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.Subscribed;
					break;
				case BookmarkType.FavoriteOnly:
					filter.Source = MyBlueprintScreenController.BlueprintSource.WorkshopBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.Favorites;
					break;
				case BookmarkType.AllWorkshop:
					filter.Source = MyBlueprintScreenController.BlueprintSource.WorkshopBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.All;
					break;
				case BookmarkType.LocalOnly:
					filter.Source = MyBlueprintScreenController.BlueprintSource.LocalBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.None;
					break;
				case BookmarkType.MineOnly:
					filter.Source = MyBlueprintScreenController.BlueprintSource.WorkshopBlueprints;
					filter.ItemState = MyBlueprintScreenController.BlueprintState.Published;
					break;
			}

			// First we get the text we want to filter for.
			filter.SearchText = m_searchTextbox.SearchText.Trim();

			// get the tags we want to filter by.
			filter.Tags = null;
			// Key 0 means "any". Any other key is offset by one into BlueprintCategories, because
			// of how the combobox was filled in RecreateControls.
			long selectedTagKey = m_tagCombobox.GetSelectedKey();
			if (selectedTagKey == 0)
			{
				filter.Tags = null;
			}
			else
			{
				MyWorkshop.Category category = MyWorkshop.BlueprintCategories[selectedTagKey - 1];
				filter.Tags = new string[] { category.Id };
			}

			// The spinner is shown before the request is sent. While m_wheel is non-null, paging
			// is ignored and the bookmarks are disabled.
			ShowLoadingSpinner(true);
			m_controller.PerformQuery(filter, HandleQueryResponse);
		}

		/// <summary>
		/// Callback for the query that was performed.
		/// This is called when a query has finished.
		/// </summary>
		/// <param name="response"></param>
		private void HandleQueryResponse(BlueprintRequestResult response)
		{
			// This must be read before ShowLoadingSpinner(false), which sets m_wheel to null.
			// Reading it afterwards would always give false.
			bool isRefreshing = m_wheel != null;
			ShowLoadingSpinner(false);

			if (response == BlueprintRequestResult.Failed)
			{
				MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LoadErrorMessage), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError));
				return;
			}

			// A zero result, or InProgress while the spinner was up, resets to the first page and
			// rebuilds the grid from the controller's current results.
			if (response == 0 || (response == BlueprintRequestResult.InProgress && isRefreshing))
			{
				m_currentPage = 0;
				RefreshScreen();
				return;
			}

			UpdatePaginationElements();

			// Not enough blueprints shown for one page.
			// Refresh the screen to show the current results.
			if (m_blueprintControls.Count < MaxBlueprintsPerPage)
			{
				m_currentPage = 0;
				RefreshScreen();
			}
		}

		/// <summary>
		/// Refreshes the screen to show the latest results when any controls are causing a change in the blueprint results.
		/// E.g: Searching for something.
		/// </summary>
		private void RefreshScreen()
		{
			// Pagination is updated first, so the buttons and label reflect the current page and
			// count even when the grid ends up empty.
			UpdatePaginationElements();
			foreach (MyBlueprintControl control in m_blueprintControls)
			{
				// Old controls are removed from the panel before the list is cleared. Otherwise
				// they would stay drawn without being tracked.
				m_mainPanel.Controls.Remove(control, true);
			}
			m_blueprintControls.Clear();

			int firstIndex = m_currentPage * MaxBlueprintsPerPage;
			// The last index is clamped to the total. For example, with 25 blueprints, page 1
			// shows indices 18 to 24, which is 7 controls. With 0 blueprints the loop does not
			// run.
			int lastIndex = Math.Min((m_currentPage + 1) * MaxBlueprintsPerPage, m_controller.NumberOfBlueprints);

			const int blueprintWidthPx = 200;
			const int blueprintHeightPx = 230;
			const int blueprintPaddingPx = 10;

			Vector2 blueprintSize = new Vector2((float)blueprintWidthPx, (float)blueprintHeightPx) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			Vector2 blueprintPadding = (new Vector2((float)blueprintPaddingPx, (float)blueprintPaddingPx) / MyGuiConstants.GUI_OPTIMAL_SIZE);

			// The X value centres six columns: 3 × 200 + 2.5 × 10 = 625 px left of centre. The Y
			// value is overwritten on the next line to sit just below the filter row.
			Vector2 currentBlueprintPosition = new Vector2(-(3 * blueprintWidthPx + 2.5f * blueprintPaddingPx), -(blueprintHeightPx + 0.5f * blueprintPaddingPx)) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			currentBlueprintPosition.Y = m_topFilters.Position.Y + m_topFilters.Size.Y + 3.5f * blueprintPadding.Y;
			for (int i = firstIndex; i < lastIndex; i++)
			{
				// The index is relative to the page, so every page starts at the top-left cell.
				// Index 7 goes to column 1, row 1.
				int currentColumnIndex = (i - firstIndex) % 6;
				int currentRowIndex = (i - firstIndex) / 6;
				Vector2 positionOffset = new Vector2(currentColumnIndex * (blueprintWidthPx + blueprintPaddingPx), currentRowIndex * (blueprintHeightPx + blueprintPaddingPx)) / MyGuiConstants.GUI_OPTIMAL_SIZE;

				MyBlueprintDetailController blueprint = m_controller.GetBlueprintDetails(i);
				MyBlueprintControl blueprintControl = new MyBlueprintControl(blueprint);
				blueprintControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
				blueprintControl.Position = currentBlueprintPosition + positionOffset;
				blueprintControl.Size = blueprintSize;
				blueprintControl.OnMouseClicked += HandleBlueprintControlClicked;
				m_mainPanel.Controls.Add(blueprintControl);
				m_blueprintControls.Add(blueprintControl);

				// A download is requested for each blueprint shown on the current page.
				blueprint.DownloadWorkshopItem(false);
			}
		}

		/// <summary>
		/// Updates the pagination elements.
		/// </summary>
		private void UpdatePaginationElements()
		{
			// Previous is enabled only when the screen is past the first page.
			m_previousPageButton.Enabled = m_currentPage > 0;
			// Next is enabled while items remain beyond this page. For example, with 19 blueprints
			// on page 0, 18 < 19 so Next is enabled. On page 1, 36 < 19 is false.
			m_nextPageButton.Enabled = ((m_currentPage + 1) * MaxBlueprintsPerPage < m_controller.NumberOfBlueprints);

			// This is a ceiling division that never gives fewer than one page. 0 or 18 blueprints
			// give 1 page, 19 give 2, and 37 give 3.
			int numberOfPages = 1 + Math.Max(m_controller.NumberOfBlueprints - 1, 0) / MaxBlueprintsPerPage;

			// The "page x of y" label is hidden when there is only one page.
			m_pageLabel.Visible = (numberOfPages > 1);
			m_pageLabel.Text = String.Format(MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Page), m_currentPage + 1, numberOfPages);
		}

		/// <summary>
		/// Shows/hides the loading spinner depending on the <paramref name="visible"/> value.
		/// </summary>
		/// <param name="visible"></param>
		private void ShowLoadingSpinner(bool visible)
		{
			if (visible)
			{
				if (m_wheel != null)
				{
					m_mainPanel.Controls.Remove(m_wheel, true);
					m_mainPanel.Controls.Remove(m_loadingLabel, true);
				}

				// A new wheel and label are created each time the spinner is shown. m_wheel being
				// non-null is also what marks a query as running.
				m_wheel = new MyGuiControlRotatingWheel(Vector2.Zero, MyGuiConstants.ROTATING_WHEEL_COLOR, 0.36f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, @"Textures\GUI\screens\screen_loading_wheel_loading_screen.dds", true, MyPerGameSettings.GUI.MultipleSpinningWheels, null, 1.5f);
				m_wheel.HighlightType = MyGuiControlHighlightType.NEVER;
				m_mainPanel.Controls.Add(m_wheel);

				m_loadingLabel = new MyGuiControlLabel();
				m_loadingLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_TitleBar_Title"));
				m_loadingLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
				m_loadingLabel.Position = (new Vector2(0, 55) / MyGuiConstants.GUI_OPTIMAL_SIZE);
				m_loadingLabel.Text = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LoadingBlueprints);
				m_mainPanel.Controls.Add(m_loadingLabel);

				foreach (MyBlueprintControl blueprintControl in m_blueprintControls)
				{
					blueprintControl.Alpha = 0.4f;
				}

				foreach (MyGuiControlImageButton bookmark in m_bookmarks)
				{
					MyGuiControlBase bookmarkControl = bookmark;
					bookmarkControl.DisabledColor = Color.White;
					// The bookmarks are disabled so the source cannot be switched while a query is
					// in flight. They are drawn white rather than in their disabled colour.
					bookmarkControl.Enabled = false;
				}
			}
			else if (m_wheel != null)
			{
				m_mainPanel.Controls.Remove(m_wheel, true);
				m_wheel = null;

				m_mainPanel.Controls.Remove(m_loadingLabel, true);
				m_loadingLabel = null;

				foreach (MyBlueprintControl blueprintControl in m_blueprintControls)
				{
					blueprintControl.Alpha = 1f;
				}

				foreach (MyGuiControlImageButton bookmark in m_bookmarks)
				{
					MyGuiControlBase bookmarkControl = bookmark;
					bookmarkControl.DisabledColor = null;
					bookmarkControl.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Handles the close click events.
		/// </summary>
		/// <param name="obj"></param>
		private void OnCloseClicked(MyDecoratedPanel obj)
		{
			// The controller's query is unhooked before the screen closes. The null-conditional
			// matches the screen being allowed to exist without a controller.
			m_controller?.UnhookQuery();
			CloseScreen();
		}

		/// <summary>
		/// Handles the "ScrollUp" action events.
		/// </summary>
		/// <param name="action"></param>
		private void ScrollPrev(ref MyInputContext.ActionEvent action)
		{
			OnPreviousPageButtonClicked(null);
		}

		/// <summary>
		/// Handles the "ScrollDown" action events.
		/// </summary>
		/// <param name="action"></param>
		private void ScrollNext(ref MyInputContext.ActionEvent action)
		{
			OnNextPageButtonClicked(null);
		}

		/// <summary>
		/// Closes the blueprint screen based on the Blueprints action.
		/// </summary>
		/// <param name="action"></param>
		private void CloseBlueprintScreen(ref MyInputContext.ActionEvent action)
		{
			CloseScreen();
		}

		private void OnPreviousPageButtonClicked(MyGuiControlImageButton obj)
		{
			// Paging is ignored while a query is running, because the result count can still
			// change.
			if (m_wheel != null)
			{
				return;
			}

			m_currentPage--;
			if (m_currentPage < 0)
			{
				// Failsafe in case the previous page button gets enabled sometime.
				m_currentPage = 0;
			}

			RefreshScreen();
		}

		private void OnNextPageButtonClicked(MyGuiControlImageButton obj)
		{
			if (m_wheel != null)
			{
				return;
			}

			// This is the same page count as UpdatePaginationElements. It is used to keep
			// m_currentPage within range on the last page.
			int numberOfPages = 1 + Math.Max(m_controller.NumberOfBlueprints - 1, 0) / MaxBlueprintsPerPage;

			m_currentPage++;
			if (m_currentPage >= numberOfPages)
			{
				// Failsafe in case the next page button gets enabled sometime.
				m_currentPage = numberOfPages - 1;
			}

			RefreshScreen();
		}

		/// <summary>
		/// Handles the bookmark button clicks.
		/// We have to deselect the previous button and select the right one.
		/// The new bookmark type will be changed, the title of the page updated and a new query is executed with the new type.
		/// </summary>
		/// <param name="clickedBookmark"></param>
		private void OnBookmarkButtonClicked(MyGuiControlImageButton clickedBookmark)
		{
			// Exactly one bookmark stays checked: the one that was clicked.
			foreach (MyGuiControlImageButton bookmark in m_bookmarks)
			{
				bookmark.Checked = bookmark == clickedBookmark;
			}

			// UserData was set to the BookmarkType in CreateBookmark, so this cast relies on every
			// bookmark having been created there.
			m_selectedBookmarkType = (BookmarkType)clickedBookmark.UserData;
			switch(m_selectedBookmarkType)
			{
				case BookmarkType.Default:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_Blueprints);
					break;
				case BookmarkType.OfficialOnly:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_OfficialBlueprints);
					break;
				case BookmarkType.SubscribedOnly:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_SubscribedBlueprints);
					break;
				case BookmarkType.FavoriteOnly:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_FavoriteBlueprints);
					break;
				case BookmarkType.AllWorkshop:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_AllOnWorkshop);
					break;
				case BookmarkType.LocalOnly:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LocalBlueprints);
					break;
				case BookmarkType.MineOnly:
					m_mainPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintScreen_PublishedBlueprints);
					break;
			}

			// We restart the query again to update the type of results.
			MySession.Static.SystemUpdateScheduler.RemoveScheduledUpdate(ExecuteQuery);
			MySession.Static.SystemUpdateScheduler.AddScheduledCallback(ExecuteQuery, 1);
		}

		private void OnTextChanged(string newText)
		{
			// Add some delay to not spam the servers with queries for each typed character.
			MySession.Static.SystemUpdateScheduler.RemoveScheduledUpdate(ExecuteQuery);
			// The 400 delay restarts on every keystroke, so the query runs only after typing
			// pauses.
			MySession.Static.SystemUpdateScheduler.AddScheduledCallback(ExecuteQuery, 400);
		}

		private void OnComboboxChanged(MyGuiControlCombobox combobox, long selectedItemKey)
		{
			// The tag change uses the short delay, but still goes through the scheduler so it
			// merges with other pending query changes.
			MySession.Static.SystemUpdateScheduler.RemoveScheduledUpdate(ExecuteQuery);
			MySession.Static.SystemUpdateScheduler.AddScheduledCallback(ExecuteQuery, 1);
		}

		/// <summary>
		/// Called when the sorting style changes.
		/// </summary>
		/// <param name="combobox"></param>
		/// <param name="selectedItemKey"></param>
		private void OnSortingChanged(MyGuiControlCombobox combobox, long selectedItemKey)
		{
			// Sorting changes only the order of the current results, so the grid is rebuilt
			// without a new query. m_currentPage is kept.
			m_controller.Sorting = (MyBlueprintScreenController.SortingStyle)selectedItemKey;
			RefreshScreen();
		}

		/// <summary>
		/// Called when a blueprint control is clicked.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="isPrimary"></param>
		private void HandleBlueprintControlClicked(MyGuiControlBase control, bool isPrimary)
		{
			MyBlueprintControl blueprintControl = control as MyBlueprintControl;
			// Only blueprint tiles subscribe to this handler. Any other control is ignored.
			if (blueprintControl == null)
			{
				return;
			}

			MyBlueprintDetailScreen screen = new MyBlueprintDetailScreen(blueprintControl.Blueprint);
			// Every detail screen opened from here reports back through the same close handler,
			// whether it was opened here or from OnShow.
			screen.Closed += HandleDetailScreenClosed;

			MyGuiSandbox.AddScreen(screen);
		}

		/// <summary>
		/// Called when a detail screen is closed.
		/// May refresh the screen in some cases, depending on what action was done in the blueprint details screen.
		/// </summary>
		/// <param name="source"></param>
		private void HandleDetailScreenClosed(MyGuiScreenBase source)
		{
			MyBlueprintDetailScreen screen = source as MyBlueprintDetailScreen;
			if (screen == null)
			{
				return;
			}

			if (screen.CloseReason == MyBlueprintDetailScreen.CloseReasons.PlaceBlueprint)
			{
				// This screen is closed before PlaceBlueprint is called on the controller.
				CloseScreen();
				m_controller.PlaceBlueprint(screen.Blueprint);
			}

			// These are two separate checks, not an else. Each close reason is acted on
			// independently.
			if (screen.CloseReason == MyBlueprintDetailScreen.CloseReasons.DeleteBlueprint)
			{
				m_controller.DeleteBlueprint(screen.Blueprint);
				// After a delete, the current page is rebuilt from the controller without a new
				// query.
				RefreshScreen();
			}
		}
	}
}
