/*
 * Runs the left-hand search page of the in-game handbook. Text typed into the search box goes to
 * the session's search system, and the results are filtered by game mode and research, sorted by
 * category and shown one page at a time in an icon grid, while the right-hand page shows details,
 * help or settings. Selecting a grid item opens a matching detail page and records it in a
 * navigation stack that the secondary-click action walks back through; clicks, double-clicks and
 * drags also send definitions to the toolbar or, in creative or admin mode, to the local
 * character's inventory. Bookmarks are saved searches: they are loaded from a file in the session
 * folder when the page opens, written back with the last search when it closes, and clicking one
 * puts its address into the search box. Each search, resize or setting change goes through
 * OnSearchTextChanged, which resets to the first page and calls OnPageChanged to redraw the grid,
 * page label and error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Medieval.Constants;
using Medieval.Definitions;
using Medieval.Definitions.Block;
using Medieval.Definitions.Inventory;
using Medieval.GameSystems.Search;
using Medieval.GUI.Hud;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI;
using Medieval.GUI.Controls;
using Medieval.GUI.ItemRenderers;
using Sandbox.Definitions.Inventory;
using Sandbox.Definitions;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.GUI;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Game;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using Sandbox.Gui;
using Sandbox.Graphics.GUI;
using Sandbox.Graphics;
using VRage.Collections;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Input;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRage;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
    /// <summary>
    /// This looks a bit different compared to the other detail pages since it stays in the left page when scrolling through pages of the book.
    /// </summary>
    public class MySearchIndexPage : MyBookPage
    {
        #region static
        /// <summary>
        /// Tint applied to the add-bookmark tab and to every saved search tab.
        /// </summary>
        public static readonly VRageMath.Color BOOKMARK_COLOR = new VRageMath.Color(0xff, 0xaa, 0xff);
        /// <summary>
        /// Colour of the page counter text under the grid.
        /// </summary>
        public static readonly VRageMath.Color DEFAULT_TEXT_COLOR = new VRageMath.Color(0x3c, 0x20, 0x00);
        /// <summary>
        /// Colour of the tooltip lines that name the research needed to unlock an entry.
        /// </summary>
        public static readonly VRageMath.Color RESEARCH_TEXT_COLOR = new VRageMath.Color(0x00, 0x00, 0x8B);
        /// <summary>
        /// FilterResults removes these definition types from results in survival for non-admins.
        /// The match uses the exact runtime type through GetType, so subclasses of these types are
        /// kept.
        /// </summary>
        private static readonly HashSet<Type> CREATIVE_ONLY_TYPES = new HashSet<Type>()
        {
            typeof(MyVoxelHandDefinition),
            typeof(MyAnimalBotDefinition),
            typeof(MyBotDefinition),
            typeof(MyAreaMarkerDefinition),
        };

        /// <summary>
        /// The bookmark file path is the session path, then this folder, then FILE_NAME plus
        /// FILE_EXTENSION, built the same way in LoadBookmarks and SaveBookmarks.
        /// </summary>
        private const string BOOKMARKS_FOLDER = "Bookmarks";
        private const string FILE_NAME = "Search";
        private const string FILE_EXTENSION = ".bookmark";
        /// <summary>
        /// Cap on stored search tabs. The add-bookmark tab is appended only while fewer than this
        /// many tabs exist, so with eight saved searches it is not shown.
        /// </summary>
        private const int MAX_BOOKMARKS_COUNT = 8;

        /// <summary>
        /// One comparer is shared by every instance. Each constructor that finds a search system
        /// replaces its category set, so sorting uses the categories of the most recently built
        /// page that had one.
        /// </summary>
        private static SearchCategoryComparer Comparer = new SearchCategoryComparer();

        /// <summary>
        /// Static, so the remembered search outlives a single page instance. It is overwritten by
        /// LoadBookmarks on open and by every search, and written back by SaveBookmarks on close.
        /// </summary>
        private static string m_lastSearch = null;

        #region Default Bookmarks
        /// <summary>
        /// Refilled by CreateDefaultBookmarks in each constructor with localised names. It is used
        /// when no bookmark file can be loaded and when ResetBookmarks is called.
        /// </summary>
        private static readonly List<BookmarkData> DEFAULT_BOOKMARKS = new List<BookmarkData>();

        /// <summary>
        /// In-memory form of a saved search: Name is the tab title, Address is the text put into
        /// the search box, and the first entry of Icons becomes the tab icon.
        /// </summary>
        private class BookmarkData
        {
            public string Name;
            public string Address;
            public string[] Icons;

            /// <summary>
            /// Lets file entries be added straight into a BookmarkData list while loading. A null
            /// entry converts to null, and the Icons array reference is passed on unchanged.
            /// </summary>
            public static implicit operator BookmarkData(MyBookmarksFile.Bookmark data)
            {
                if (data == null)
                    return null;

                return new BookmarkData() { Name = data.Name, Address = data.Address, Icons = data.Icons };
            }

            /// <summary>
            /// Reverse conversion, used when SaveBookmarks adds tab data to the file's bookmark
            /// list.
            /// </summary>
            public static implicit operator MyBookmarksFile.Bookmark(BookmarkData data)
            {
                if (data == null)
                    return null;

                return new MyBookmarksFile.Bookmark() { Name = data.Name, Address = data.Address, Icons = data.Icons };
            }
        }

        /// <summary>
        /// Sort order for search results. Entries listed in a search category come first, grouped
        /// by category display name and kept in the category's own entry order; all other entries
        /// follow, sorted case-insensitively by type id and then by subtype name.
        /// </summary>
        class SearchCategoryComparer : IComparer<MyVisualDefinitionBase>
        {
            public int Compare(MyVisualDefinitionBase x, MyVisualDefinitionBase y)
            {
                // Null definitions sort before non-null ones, and two nulls compare as equal.
                if (x == null && y == null)
                    return 0;
                else if (x != null && y == null)
                    return 1;
                else if (x == null && y != null)
                    return -1;

                // Each lookup scans the category set, so every comparison during a sort repeats
                // this scan. An entry listed in several categories takes whichever one the set
                // enumerates first.
                MySearchCategoryDefinition categoryX = Categories.FirstOrDefault(category => category.Entries.Contains(x.Id));
                MySearchCategoryDefinition categoryY = Categories.FirstOrDefault(category => category.Entries.Contains(y.Id));

                // If only one side has a category, that side sorts first: a null categoryX returns
                // 1, which puts x after y.
                if (categoryX != null || categoryY != null)
                {
                    if (categoryX == null)
                        return 1;
                    if (categoryY == null)
                        return -1;

                    // Different categories are ordered by display name. Two distinct categories
                    // with equal names return 0 here and fall through to the type and subtype
                    // comparison below.
                    int compare = categoryX.DisplayNameText.CompareTo(categoryY.DisplayNameText);
                    if (compare != 0)
                        return compare;

                    // Within one category the entry's position in that category decides, so the
                    // authored order is kept.
                    if (categoryX == categoryY)
                    {
                        int indexX = categoryX.IndexOf(x.Id);
                        int indexY = categoryY.IndexOf(y.Id);

                        return indexX.CompareTo(indexY);
                    }
                }

                // Lowercasing both ids before an ordinal compare gives a case-insensitive order
                // that does not depend on culture. Any nonzero result decides the order.
                int result = string.CompareOrdinal(x.Id.TypeId.ToString().ToLowerInvariant(), y.Id.TypeId.ToString().ToLowerInvariant());
                if (result != 0)
                    return result;

                string subtypeX = x.Id.SubtypeName;
                string subtypeY = y.Id.SubtypeName;

                // A missing subtype name sorts before any named subtype.
                if (subtypeX == null && subtypeY == null)
                    return 0;
                else if (subtypeX != null && subtypeY == null)
                    return 1;
                else if (subtypeX == null && subtypeY != null)
                    return -1;

                return string.CompareOrdinal(subtypeX.ToLowerInvariant(), subtypeY.ToLowerInvariant());
            }

            #region fields

            /// <summary>
            /// The constructor replaces this set with the search system's set. While it is still
            /// the empty default, no entry has a category, and all results sort by type and
            /// subtype.
            /// </summary>
            public HashSet<MySearchCategoryDefinition> Categories = new HashSet<MySearchCategoryDefinition>();

            #endregion
        }

        /// <summary>
        /// Why the last search shows no items. OnPageChanged maps each value other than None to an
        /// error message, and for each search only the first reason found is kept.
        /// </summary>
        private enum SearchFailReason
        {
            None,
            SearchNotAvailable,
            NoResultsReturned,
            NotAvailableInSurvival,
            NotResearched,
        }
        #endregion
        #endregion

        #region fields

        /// <summary>
        /// Results of the current search after filtering and sorting. The grid shows one slice of
        /// this list per page.
        /// </summary>
        private List<VRage.Game.Definitions.MyVisualDefinitionBase> m_searchResults = new List<VRage.Game.Definitions.MyVisualDefinitionBase>();

        /// <summary>
        /// History of definitions opened in the detail pages, newest last. Consecutive repeats are
        /// stored only once.
        /// </summary>
        private List<VRage.Game.Definitions.MyVisualDefinitionBase> m_navigationStack = new List<VRage.Game.Definitions.MyVisualDefinitionBase>();

        /// <summary>
        /// Holds the help, back and focus actions bound in SetupInput. Update pushes it while the
        /// page is live, and OnPageClosed pops it.
        /// </summary>
        private MyInputContext m_inputContext = new MyInputContext("Search");

        /// <summary>
        /// Both stay null when no session exists at construction. A null search system makes every
        /// search end with SearchNotAvailable.
        /// </summary>
        private MySearchSystem m_searchSystem;
        private MyResearchComponent m_researchComponent;

        /// <summary>
        /// Shared drag control. Drags from the grid and from the toolbar start on it, and drops
        /// come back through OnDraggedItemDropped.
        /// </summary>
        private MyGuiControlGridDragAndDrop m_dragAndDrop;
        /// <summary>
        /// Created in the constructor but added to the book's controls only while the page is open.
        /// </summary>
        private MyGuiControlToolbar m_toolbarControl;
        private MyHudChangedInventoryItems m_inventoryChangedIndicator;

        /// <summary>
        /// Character used to specify usage of an item.
        /// </summary>
        private char m_usageSearchPrefix = ' ';
        /// <summary>
        /// Character used to specific the exact search phrase.
        /// </summary>
        private char m_phraseSearchPrefix = ' ';

        #region controls

        /// <summary>
        /// Every text change on this box starts a search through OnSearchTextChanged.
        /// </summary>
        private MySearchBox m_searchBox;
        /// <summary>
        /// Fixed-capacity grid. RefreshGridProperties sets how many items fit, and PopulateItemGrid
        /// fills one page of it.
        /// </summary>
        private MyGrid m_itemGrid;
        /// <summary>
        /// Shown over the grid only while the current search has a fail reason.
        /// </summary>
        private MyGuiControlLabel m_errorLabel;

        private MyGuiControlImageButton m_helpButton;

        private MyGuiControlLabel m_pageLabel;
        private MyGuiControlImageButton m_prevButton;
        private MyGuiControlImageButton m_nextButton;

        /// <summary>
        /// The page we are currently on, starting at 0.
        /// </summary>
        private int m_currentPage;
        /// <summary>
        /// The page count we got
        /// </summary>
        private int m_maxPages;
        /// <summary>
        /// The number of items per page
        /// </summary>
        private int m_itemsPerPage;

        #endregion

        #region bookmarks

        /// <summary>
        /// Tabs on the left edge in display order. The list holds the saved searches and, when
        /// there is room, the add-bookmark tab as the last entry.
        /// </summary>
        private List<MyBookmark> m_bookmarks = new List<MyBookmark>();
        /// <summary>
        /// Tab that opens the name dialog for saving the current search. The same instance is
        /// reused and moved around within m_bookmarks.
        /// </summary>
        private MyBookmark m_addBookmark;

        #endregion

        #region right pages

        /// <summary>
        /// Detail pages are created once and reused. OpenPage picks one by definition type and
        /// hands it to the book as the right page.
        /// </summary>
        private MyBlockDetailPage m_blockInfo;
        private MyBlockGroupDetailPage m_blockGroupInfo;
        private MyItemDetailPage m_itemInfo;
        private MyItemTagDetailPage m_tagInfo;

        /// <summary>
        /// Exposed through properties so that other pages can switch the book to them.
        /// </summary>
        private MySearchSettingsPage m_settingsPage;
        private MyAdvancedSearchPage m_advancedPage;
        private MySearchHelpPage m_helpPage;

        #endregion

        /// <summary>
        /// Reset to None at the start of each search, then set by the first check that leaves no
        /// results.
        /// </summary>
        private SearchFailReason m_failReason = SearchFailReason.None;

        #endregion

        #region properties
        /// <summary>
        /// Read-only view of the history for other pages that need it.
        /// </summary>
        public ListReader<VRage.Game.Definitions.MyVisualDefinitionBase> NavigationStack => m_navigationStack;
        public MyResearchComponent Research => m_researchComponent;
        public MySearchSystem Search => m_searchSystem;
        /// <summary>
        /// Read by the filter and tooltip code, changed by ShowAvailableItemOnly and
        /// ShowAdvancedTooltips, and persisted by InterfaceSettings.Save when the page closes.
        /// </summary>
        public MyInterfaceSettings.InterfaceSearchSettings Settings { get; private set; }
        public MySearchSettingsPage SettingsPage => m_settingsPage;
        public MyAdvancedSearchPage AdvancedPage => m_advancedPage;
        public MySearchHelpPage HelpPage => m_helpPage;
        #endregion

        /// <summary>
        /// Builds and wires every control, the detail pages and the input actions. The layout set
        /// here is provisional until OnSizeChanged runs.
        /// </summary>
        public MySearchIndexPage()
            : base(false)
        {
            Settings = MyMedievalGame.InterfaceSettings.Search;

            // Without a session, the search system and research component stay null, and the page
            // can only report that search is unavailable.
            if (MySession.Static != null)
            {
                m_searchSystem = MySession.Static.Components.Get<MySearchSystem>();
                m_researchComponent = MySession.Static.LocalCharacter.Get<MyResearchComponent>();

                if (m_searchSystem != null)
                {
                    // Finds which prefix characters the search system maps to the usage condition
                    // and the exact-phrase condition. If either condition is absent, its prefix
                    // stays a space.
                    foreach (KeyValuePair<char, IMySearchCondition> pair in m_searchSystem.SearchConditions)
                    {
                        if (pair.Value is MyUsageSearch)
                            m_usageSearchPrefix = pair.Key;
                        if (pair.Value is MySingleStringSearch)
                            m_phraseSearchPrefix = pair.Key;
                    }

                    Comparer.Categories = m_searchSystem.Categories;
                }
            }

            // Rebuilt here so that the default tab names use the current localisation.
            CreateDefaultBookmarks();

            // Created at a start position; RecalculateBookmarkPositions later moves it into its
            // slot in the tab column.
            m_addBookmark = new MyBookmark(MyStringHash.GetOrCompute("AddBookmark"))
            {
                LeftPage = this,
                Style = MyBookmark.BookmarkStyle.Left,
                Position = new Vector2(-648f, -300f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = BOOKMARK_COLOR,
                Tooltip = MyMedievalTexts.ScreenSearch_AddBookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Controls/button_increase.dds"
            };
            m_addBookmark.OnBookmarkClicked += OnCreateBookmarkClicked;

            m_helpButton = new MyGuiControlImageButton("Button")
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER,
                Size = new Vector2(0.0375f, 0.05f)
            };
            m_helpButton.SetToolTip(MyMedievalTexts.Inventory_ContextualHelp_Tooltip);
            m_helpButton.ApplyStyle(MyStringId.GetOrCompute("WindowButtonDefault"));
            m_helpButton.SetIcon(MyStringId.GetOrCompute("HelpIcon"));
            // The help button only switches the right page. Unlike ShowHelpPage, it plays no click
            // sound.
            m_helpButton.ButtonClicked += (MyGuiControlImageButton button) =>
            {
                Book.SetRightPage(m_helpPage);
            };
            Controls.Add(m_helpButton);


            // These size and position values hold only until the first OnSizeChanged call replaces
            // them.
            m_searchBox = new MySearchBox(Vector2.Zero, new Vector2(Size.X, 0.05f), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP);
            m_searchBox.ApplyStyle(MyStringId.GetOrCompute("Book"), MyStringId.GetOrCompute("BookDisabled"), MyStringId.GetOrCompute("SearchboxClear"));
            m_searchBox.OnTextChanged += OnSearchTextChanged;
            Controls.Add(m_searchBox);
            
            // The page indicator
            m_pageLabel = new MyGuiControlLabel
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            };
            m_pageLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchTextLabel"));
            m_pageLabel.ColorMask = DEFAULT_TEXT_COLOR;
            // Holds the unformatted template until OnPageChanged fills in the page numbers.
            m_pageLabel.Text = MyTexts.GetString(MyMedievalTexts.ScreenSearch_PageLabel);
            m_pageLabel.Visible = true;
            Controls.Add(m_pageLabel);

            // The Buttons
            m_prevButton = new MyGuiControlImageButton("Button", textScale: 1.08f)
            {
                Position = new Vector2(-0.5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, Size.Y / 2),
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER
            };
            m_prevButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
            m_prevButton.Size = new Vector2(180.5f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_prevButton.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_PreviousPage);
            // Both buttons wrap around at the ends; see PreviousPage and NextPage.
            m_prevButton.ButtonClicked += (MyGuiControlImageButton _) => { PreviousPage(); };
            m_prevButton.Visible = true;
            Controls.Add(m_prevButton);

            m_nextButton = new MyGuiControlImageButton("Button", textScale: 1.08f)
            {
                Position = new Vector2(0f, Size.Y / 2),
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER
            };
            m_nextButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
            m_nextButton.Size = new Vector2(180.5f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_nextButton.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_NextPage);
            m_nextButton.ButtonClicked += (MyGuiControlImageButton _) => { NextPage(); };
            m_nextButton.Visible = true;
            Controls.Add(m_nextButton);



            m_itemGrid = new MyGrid()
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                Size = new Vector2(Size.X, 0.8f)
            };
            m_itemGrid.ApplyStyle(MyStringId.GetOrCompute("SearchGrid"));
            // The renderer receives the research component, which is null when no session existed
            // at construction.
            m_itemGrid.Renderer = new MySearchItemRenderer(m_researchComponent);
            m_itemGrid.ItemClicked += OnGridItemClicked;
            m_itemGrid.ItemDoubleClicked += OnGridItemDoubleClicked;
            m_itemGrid.ItemDragged += OnGridItemDragged;
            m_itemGrid.ItemSelected += OnGridItemSelected;
            m_itemGrid.MouseOverIndexChanged += OnGridMouseOverIndexChanged;
            Controls.Add(m_itemGrid);
            // Computes rows, columns and page capacity from the initial size, so that
            // m_itemsPerPage is at least 1 before any search divides by it.
            RefreshGridProperties();

            m_errorLabel = new MyGuiControlLabel(size: new Vector2(Size.X, 0.05f), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            m_errorLabel.ApplyStyle(MyStringId.GetOrCompute("BookDisabled"));
            Controls.Add(m_errorLabel);

            m_inventoryChangedIndicator = new MyHudChangedInventoryItems();
            Controls.Add(m_inventoryChangedIndicator);

            // Draws dragged icons as game icons without a background texture. Its ItemDropped
            // event decides whether a drop lands on the toolbar.
            m_dragAndDrop = new MyGuiControlGridDragAndDrop(
                                MyGuiConstants.DRAG_AND_DROP_BACKGROUND_COLOR,
                                MyGuiConstants.DRAG_AND_DROP_TEXT_OFFSET,
                                gameIcons: true)
            {
                FontStyle = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1, Color.White, MyFontType.Default),
                DrawBackgroundTexture = false
            };
            m_dragAndDrop.ItemDropped += OnDraggedItemDropped;
            Controls.Add(m_dragAndDrop);

            CreateToolbar();

            m_blockInfo = new MyBlockDetailPage(this);
            m_blockGroupInfo = new MyBlockGroupDetailPage(this);
            m_itemInfo = new MyItemDetailPage(this);
            m_tagInfo = new MyItemTagDetailPage(this);
            m_settingsPage = new MySearchSettingsPage(this);
            m_advancedPage = new MyAdvancedSearchPage(this);
            m_helpPage = new MySearchHelpPage(this);

            SetupInput();
        }

        /// <summary>
        /// Creates the toolbar shown at the bottom of the book. It is attached in OnPageOpened and
        /// detached in OnPageClosed.
        /// </summary>
        private void CreateToolbar()
        {
            m_toolbarControl = new MyGuiControlToolbar
            {
                Position = new Vector2(0, 0.49f),
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
            };
        }

        /// <summary>
        /// Lays out the controls relative to the page size: the help button at top left, the search
        /// box across the rest of the top row, the page buttons and label along the bottom edge,
        /// and the grid in the space between.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            m_helpButton.Size = new Vector2(0.03f, 0.04f);
            m_helpButton.Position = new Vector2(-Size.X / 2f, -Size.Y / 2 + 0.035f);

            m_searchBox.Size = new Vector2(Size.X - m_helpButton.Size.X - 0.02f, 0.05f);
            m_searchBox.Position = new Vector2(0 + m_helpButton.Size.X / 2f, -Size.Y / 2 + 0.01f);

            m_prevButton.Position = new Vector2(-Size.X / 2f, Size.Y / 2 - m_prevButton.Size.Y / 2);
            m_nextButton.Position = new Vector2(Size.X / 2f, Size.Y / 2 - m_prevButton.Size.Y / 2);

            m_pageLabel.Position = new Vector2(0, Size.Y / 2 - m_prevButton.Size.Y / 2);

            // Grid height is the page height minus the search row, the button row and a 0.04
            // margin, so the grid overlaps neither row.
            m_itemGrid.Size = new Vector2(Size.X, Size.Y - m_searchBox.Size.Y - m_prevButton.Size.Y - 0.04f);
            m_itemGrid.Position = Vector2.Zero;
            m_errorLabel.Size = new Vector2(Size.X, m_errorLabel.Size.Y);
            m_errorLabel.Position = Vector2.Zero;

            m_toolbarControl.Position = new Vector2(0, 0.519988f);

            // A new size can change how many items fit on a page. Capacity is therefore
            // recomputed, and any active search is rerun to rebuild the page count and the grid.
            RefreshGridProperties();

            if (!string.IsNullOrWhiteSpace(m_searchBox.SearchText))
                OnSearchTextChanged(m_searchBox.SearchText);
        }

        /// <summary>
        /// Binds the help key to the help page, secondary click to stepping back through the detail
        /// history, and the next-control key to focusing the search box.
        /// </summary>
        private void SetupInput()
        {
            m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, (ref VRage.Game.Input.MyInputContext.ActionEvent evt) => ShowHelpPage());
            m_inputContext.RegisterAction(MyGuiConstants.ACTION_SECONDARY_CLICK, (ref VRage.Game.Input.MyInputContext.ActionEvent evt) => PreviousDetailPage());
            m_inputContext.RegisterAction(MyInputActionConstants.NextControl, (ref VRage.Game.Input.MyInputContext.ActionEvent evt) => FocusSearchBar());
        }

        #region overrides

        /// <summary>
        /// Lets the mouse wheel turn result pages while the pointer is over the grid. Returning
        /// this marks the input as consumed by the page.
        /// </summary>
        public override MyGuiControlBase HandleInput()
        {
            MyGuiControlBase control = base.HandleInput();

            if (!m_itemGrid.IsMouseOver)
                return control;

            int scroll = MyInput.Static.DeltaMouseScrollWheelValue();
            // A delta of zero, or one equal to the negated previous wheel value, is ignored, and
            // the base result is passed on.
            if (scroll == 0 || scroll == -MyInput.Static.PreviousMouseScrollWheelValue())
                return control;

            // A delta below 5, including any negative delta, moves forward and a delta above 5
            // moves back. A delta of exactly 5 changes nothing but still consumes the input.
            if (scroll < 5)
                NextPage();
            else if (scroll > 5)
                PreviousPage();

            return this;
        }

        public override void Update()
        {
            base.Update();

            // The context is pushed on the next update rather than in OnPageOpened, so it comes
            // back as soon as the page updates again after OnPageClosed pops it.
            if (!m_inputContext.InStack)
                m_inputContext.Push();
        }

        /// <summary>
        /// Shows help on the right, gives toolbar input to the page, moves the toolbar into the
        /// book and hides the HUD toolbar, then loads bookmarks and restores the previous search.
        /// </summary>
        public override void OnPageOpened()
        {
            base.OnPageOpened();

            Book.SetRightPage(m_helpPage);

            // Hands the handbook's toolbar input to this page while it is open; OnPageClosed turns
            // it off again.
            if (Book is MyHandbookScreen hand)
                hand.SetToolbarInput(true);

            if (m_toolbarControl != null)
            {
                // OnPageClosed unsubscribes this handler; without that, every reopen would add
                // another one.
                m_toolbarControl.ToolbarGrid.ItemDragged += OnToolbarItemDragged;
                Book.Controls.Add(m_toolbarControl);
            }

            // The HUD toolbar is hidden while the book shows this page's toolbar control.
            MyGuiScreenHudMedieval hud = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>();
            if (hud != null)
                hud.Toolbar.Visible = false;

            // Must run before the check below, because it replaces m_lastSearch with the value
            // stored in the bookmark file.
            LoadBookmarks();

            if (m_searchBox != null && !string.IsNullOrWhiteSpace(m_lastSearch))
            {
                m_searchBox.SearchText = m_lastSearch;
                // Selects the tab whose address equals the restored search exactly, with case
                // counting. At most one tab is selected.
                foreach (MyBookmark bookmark in m_bookmarks)
                {
                    BookmarkData data = bookmark.Button.UserData as BookmarkData;
                    if (data != null && data.Address == m_lastSearch)
                    {
                        Book.SelectBookmark(bookmark);
                        break;
                    }
                }
            }
            else if (m_bookmarks.Count > 0)
            {
                // With no remembered search, the first tab is run. If that is the add-bookmark
                // tab, which carries no BookmarkData, the search box is cleared.
                OnBookmarkClicked(m_bookmarks[0]);
            }
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();

            //this very important check is here so that clients can close the screen without losing any settings..
            if (MyMedievalGame.InterfaceSettings != null)
                MyMedievalGame.InterfaceSettings.Save();

            // Pairs with the push in Update.
            m_inputContext.Pop();

            if (Book is MyHandbookScreen hand)
                hand.SetToolbarInput(false);

            // Undoes the HUD and toolbar changes made in OnPageOpened.
            MyGuiScreenHudMedieval hud = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>();
            if (hud != null)
                hud.Toolbar.Visible = true;

            if (m_toolbarControl != null)
                m_toolbarControl.ToolbarGrid.ItemDragged -= OnToolbarItemDragged;
            Book.Controls.Remove(m_toolbarControl);

            // Also stores m_lastSearch, which OnPageOpened restores on the next open.
            SaveBookmarks();
        }

        /// <summary>
        /// Called by the book to get the tabs to draw. It makes sure at least the add-bookmark tab
        /// exists and refreshes tab positions and the add tab's enabled state on every call.
        /// </summary>
        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            if (m_bookmarks.Count == 0)
                m_bookmarks.Add(m_addBookmark);

            RecalculateBookmarkPositions();
            return m_bookmarks;
        }

        #endregion

        #region item grid stuff

        /// <summary>
        /// Fits as many whole cells as the grid size allows. For example, a width of 0.4 with a
        /// cell of 0.05 plus spacing of 0.01 gives floor(0.4 / 0.06001) = 6 columns. The tiny
        /// epsilon prevents division by zero, and each count is at least 1.
        /// </summary>
        private void RefreshGridProperties()
        {
            int columnCount = (int)Math.Max(1, Math.Floor(m_itemGrid.Size.X / (1e-05f + m_itemGrid.Style.ItemSize.X + m_itemGrid.Style.ItemSpacing.X)));
            m_itemGrid.ColumnsCount = columnCount;

            //Try to calculate the length of the grid based on whatever space is allocated for it + use the space is demanded for rows and spacing between columns.
            int rowCount = (int)Math.Max(1, Math.Floor(m_itemGrid.Size.Y / (1e-05f + m_itemGrid.Style.ItemSize.Y + m_itemGrid.Style.ItemSpacing.Y)));
            m_itemGrid.RowsCount = rowCount;

            // Page capacity is the cell count. It also caps the grid's item count, which
            // PopulateItemGrid uses to cut its slice.
            m_itemsPerPage = m_itemGrid.RowsCount * m_itemGrid.ColumnsCount;

            if (m_itemsPerPage < 1) m_itemsPerPage = 1;
            m_itemGrid.MaxItemCount = m_itemsPerPage;

            m_itemGrid.SizeToFit();
        }

        /// <summary>
        /// Populates the item grid with a maximum amount of items.
        /// </summary>
        private void PopulateItemGrid()
        {
            m_itemGrid.Clear();

            // For example, with 12 items per page and m_currentPage 2, results 24 to 35 are shown.
            // The last page may show fewer items.
            foreach (VRage.Game.Definitions.MyVisualDefinitionBase definition in m_searchResults.Skip(m_currentPage * m_itemGrid.MaxItemCount).Take(m_itemGrid.MaxItemCount))
            {
                string[] icons = definition.Icons;

                // Unusable entries stay enabled, so they can still be clicked and dragged, but
                // they are tinted with the disabled colour.
                bool canUse = GetDefinitionInfo(definition, out int blockCnt);
                Color color = canUse ? Color.White : MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER;

                // Variant groups with more than one block get an extra sub-icon. Array.Resize
                // builds a new array, so the definition's own Icons array is left untouched.
                if (blockCnt > 1)
                {
                    Array.Resize(ref icons, icons.Length + 1);
                    icons[icons.Length - 1] = MyToolbarCubeBlockRenderer.VariantsAvailableSubicon;
                }

                MyGrid.Item item = new MyGrid.Item()
                {
                    Enabled = true,
                    Icons = icons,
                    Tooltip = CreateTooltip(definition, Settings.ShowAdvancedTooltips, canUse),
                    UserData = definition,
                    Color = color,
                };

                m_itemGrid.Add(item, 0);
            }
        }

        /// <summary>
        /// Reports whether research allows the definition and how many blocks it stands for. A
        /// variant group with a block list counts its blocks and is usable if any one of them is;
        /// any other definition counts as 1.
        /// </summary>
        private bool GetDefinitionInfo(VRage.Game.Definitions.MyVisualDefinitionBase definition, out int blockCnt)
        {
            bool canUse = false;
            if (definition is MyBlockVariantsDefinition variants && variants.Blocks != null)
            {
                blockCnt = variants.Blocks.Count;
                canUse = false;
                foreach (MyBlockDefinition block in variants.Blocks)
                    canUse |= m_researchComponent.CanUse(block.Id);
            }
            else
            {
                blockCnt = 1;
                canUse = m_researchComponent.CanUse(definition.Id);
            }
            return canUse;
        }

        /// <summary>
        /// Builds the grid tooltip: the title, any research needed when unusable, the description,
        /// consumable, weapon and projectile details, and then hints for the actions that apply to
        /// this definition and session mode.
        /// </summary>
        internal MyTooltip CreateTooltip(VRage.Game.Definitions.MyVisualDefinitionBase definition, bool advanced = false, bool canUse = false)
        {
            if (definition == null)
                return null;

            MyTooltip tooltip = new MyTooltip();

            // Size recalculation is paused while lines are added and is done once at the end.
            tooltip.RecalculateOnChange = false;

            string title = definition.DisplayNameText;
            tooltip.AddTitle(title);

            if (!canUse)
            {
                // Lists each research that locks this entry. Research with no display name is
                // skipped, and non-public research is skipped unless the non-public fake flag is
                // set.
                List<MyResearchDefinition> researchDefinitions = MyResearchDefinition.IsLockedBy(definition.Id);
                if (researchDefinitions != null)
                {
                    foreach (MyResearchDefinition researchDefinition in researchDefinitions)
                    {
                        if (researchDefinition.DisplayNameText != null)
                        {
                            if (researchDefinition.Public || MyFakes.ENABLE_NON_PUBLIC_BLOCKS)
                            {
                                tooltip.AddLine(string.Format(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ResearchToUnlockTooltip), researchDefinition.DisplayNameText),
                                                textScale: 0.8f,
                                                font: m_pageLabel.Font,
                                                color: RESEARCH_TEXT_COLOR);
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(definition.DescriptionText))
                tooltip.AddLine(definition.DescriptionText);

            // Each helper receives null when the definition is not of that helper's type.
            Medieval.GUI.Helpers.MyTooltipHelper.AddConsumableItemLines(tooltip, definition as MyConsumableItemDefinition);
            Medieval.GUI.Helpers.MyTooltipHelper.AddWeaponItemLines(tooltip, definition as MyHandItemDefinition);
            Medieval.GUI.Helpers.MyTooltipHelper.AddProjectileItemLines(tooltip, definition as MyProjectileItemDefinition);

            // A blank line separates the description from the action hints.
            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ShowItemTooltip));

            MyBuildableBlockDefinition blockDefinition = definition as MyBuildableBlockDefinition;
            MyGridFamilyDefinition gridDefinition = blockDefinition != null ? MyDefinitionManager.Get<MyGridFamilyDefinition>(blockDefinition.GridDataDefinitionId) : null;

            // Mirrors OnGridItemClicked, where Ctrl-click runs a usage search only for inventory
            // items and small-grid blocks.
            if ((gridDefinition != null && gridDefinition.SizeTag == MyGridFamilyDefinition.SmallGridTag) || definition is MyInventoryItemDefinition)
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ShowUsageTooltip));

            // Mirrors AddGridItemToInventory, which double-click runs only in creative or admin
            // mode: large-grid blocks add their components, and other blocks and items add a
            // stack.
            if (MySession.Static.CreativeMode || MySession.Static.IsAdminModeEnabled(Sync.MyId))
            {
                if (gridDefinition != null && gridDefinition.SizeTag == MyGridFamilyDefinition.LargeGridTag)
                    tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_AddBlockComponentsToInventory));
                else if (blockDefinition != null || definition is MyInventoryItemDefinition)
                    tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_AddStackToInventory));
            }

            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_PutOnToolbar));

            if (advanced)
                Medieval.GUI.Helpers.MyTooltipHelper.AddAdvancedTooltipInfo(tooltip, definition);

            tooltip.RecalculateOnChange = true;
            tooltip.RecalculateSize();

            return tooltip;
        }

        /// <summary>
        /// Removes results the player may not see and records why if that leaves nothing. The two
        /// filters run in order, and only the first one that empties the list sets the reason.
        /// </summary>
        protected void FilterResults()
        {
            if (MySession.Static != null && MySession.Static.SurvivalMode && !MySession.Static.IsAdminModeEnabled(Sync.MyId))
            {
                m_searchResults.RemoveAll(e => CREATIVE_ONLY_TYPES.Contains(e.GetType()));
                if (m_searchResults.Count == 0 && m_failReason == SearchFailReason.None)
                    m_failReason = SearchFailReason.NotAvailableInSurvival;
            }

            // With the setting on, keeps only entries that GetDefinitionInfo reports as usable.
            // The filter is skipped when there is no research component.
            if (Settings.ShowAvailableOnly && m_researchComponent != null)
            {
                m_searchResults.RemoveAll(e => !GetDefinitionInfo(e, out _));
                if (m_searchResults.Count == 0 && m_failReason == SearchFailReason.None)
                    m_failReason = SearchFailReason.NotResearched;
            }
        }

        /// <summary>
        /// Used by double-click in creative or admin mode. It adds a full stack of an inventory
        /// item, a full stack of a small-grid block's item form, or the component list of a block
        /// with no item form; a variant group is handled through its first block in the same way.
        /// </summary>
        protected void AddGridItemToInventory(VRage.Game.Definitions.MyVisualDefinitionBase item)
        {
            // Nothing is added without a local character.
            if (MySession.Static == null || MySession.Static.LocalCharacter == null)
                return;

            MyInventory inventory = MySession.Static.LocalCharacter.GetInventory();

            //add inventory items in stacks to the inventory
            MyInventoryItemDefinition inventoryItem = item as MyInventoryItemDefinition;
            if (inventoryItem != null)
            {
                // Returns at once, so an item definition is not also handled by the block branches
                // below.
                inventory.AddItemsFuzzy(inventoryItem.Id, inventoryItem.MaxStackAmount, MyInventoryBase.NewItemParams.Default);
                return;
            }

            //add 1 hit of a block
            MyBuildableBlockDefinition buildableBlockDefinition = item as MyBuildableBlockDefinition;
            if (buildableBlockDefinition != null)
            {
                MyInventoryItemDefinition blockInventoryItem = MyInventoryItemAdapter.GetDefinition(buildableBlockDefinition.Id);
                if (blockInventoryItem != null)
                {
                    // Only small-grid blocks are given as items. A large-grid block that has an
                    // item form adds nothing here.
                    bool isSmall = MyDefinitionManager.Get<MyGridFamilyDefinition>(buildableBlockDefinition.GridDataDefinitionId).SizeTag == MyGridFamilyDefinition.SmallGridTag;

                    if (isSmall)
                        inventory.AddItemsFuzzy(blockInventoryItem.Id, blockInventoryItem.MaxStackAmount, MyInventoryBase.NewItemParams.Default);
                }
                else if (!buildableBlockDefinition.Components.IsNullOrEmpty())
                {
                    foreach (MyBuildableBlockDefinition.BlockComponent component in buildableBlockDefinition.Components)
                        inventory.AddItemsFuzzy(component.Id, component.Count, MyInventoryBase.NewItemParams.Default);
                }
            }

            //add the first available stack variant of a block variant
            MyBlockVariantsDefinition variants = item as MyBlockVariantsDefinition;
            if (variants != null)
            {
                //try find a fuzzy match
                MyBuildableBlockDefinition firstVariant = variants.Blocks.FirstOrDefault() as MyBuildableBlockDefinition;
                // Only the first block in the group is considered. A group whose first block is
                // not buildable adds nothing.
                if (firstVariant != null)
                {
                    MyInventoryItemDefinition variantInventoryItem = MyInventoryItemAdapter.GetDefinition(firstVariant.Id);
                    if (variantInventoryItem != null)
                    {
                        bool isSmall = MyDefinitionManager.Get<MyGridFamilyDefinition>(firstVariant.GridDataDefinitionId).SizeTag == MyGridFamilyDefinition.SmallGridTag;

                        if (isSmall)
                        {
                            inventory.AddItemsFuzzy(variantInventoryItem.Id, variantInventoryItem.MaxStackAmount, MyInventoryBase.NewItemParams.Default);
                        }
                    }
                    //add the components of the first variant as fallback
                    else if (!firstVariant.Components.IsNullOrEmpty())
                    {
                        foreach (MyBuildableBlockDefinition.BlockComponent component in firstVariant.Components)
                            inventory.AddItemsFuzzy(component.Id, component.Count, MyInventoryBase.NewItemParams.Default);
                    }
                }
            }
        }

        #endregion

        #region dragging

        /// <summary>
        /// Starts dragging a grid item through the shared drag control. Disabled items cannot be
        /// dragged, and the grid tooltip is hidden so it does not cover the drag.
        /// </summary>
        private void StartDragging(MyDropHandleType dropHandlingType, MyGrid grid, ref MyGrid.EventArgs args)
        {
            MyDragAndDropInfo dragInfo = new MyDragAndDropInfo();
            dragInfo.Grid = grid;
            dragInfo.ItemIndex = args.ItemIndex;

            MyGrid.Item item = grid.GetItemAt(args.ItemIndex);
            if (!item.Enabled)
                return;

            m_dragAndDrop.StartDragging(dropHandlingType, args.Action, item, dragInfo);
            grid.HideToolTip();
        }

        /// <summary>
        /// Returns null for a negative index, an empty cell or non-visual user data.
        /// OnGridItemSelected then clears the right page through OpenPage.
        /// </summary>
        private MyVisualDefinitionBase GetSelectedDefinition(MyGrid controlGrid, MyGrid.EventArgs args)
        {
            if (args.ItemIndex < 0 || controlGrid.GetItemAt(args.ItemIndex) == null)
                return null;
            else
                return controlGrid.GetItemAt(args.ItemIndex).UserData as MyVisualDefinitionBase;
        }

        #endregion

        #region search

        /// <summary>
        /// Wraps from the first page to the last. For example, with 3 pages, going back from page 0
        /// lands on page 2.
        /// </summary>
        private void PreviousPage()
        {
            m_currentPage--;
            if (m_currentPage < 0)
                m_currentPage = m_maxPages - 1;
            OnPageChanged(m_currentPage);
        }

        /// <summary>
        /// Wraps past the last page back to page 0.
        /// </summary>
        private void NextPage()
        {
            m_currentPage++;
            if (m_currentPage >= m_maxPages)
                m_currentPage = 0;
            OnPageChanged(m_currentPage);
        }

        /// <summary>
        /// Plays a click and gives keyboard focus to the search text box.
        /// </summary>
        private void FocusSearchBar()
        {
            MyGuiAudio.PlaySound(MyGuiSounds.Click);
            if (Book.FocusedControl != m_searchBox.TextBox)
                Book.FocusedControl = m_searchBox.TextBox;

        }

        /// <summary>
        /// Skips a definition only when it equals the current top. A, B, A is therefore kept in
        /// full, while A, A is stored once.
        /// </summary>
        private void AddToNavigationStack(VRage.Game.Definitions.MyVisualDefinitionBase definition)
        {
            if (m_navigationStack.Count > 0)
            {
                if (m_navigationStack[m_navigationStack.Count - 1] == definition)
                    return;
            }
            m_navigationStack.Add(definition);
        }

        #endregion

        #region bookmarks

        /// <summary>
        /// Builds a tab for a saved search. The index only makes the tab's id unique, and the click
        /// handler forwards to OnBookmarkClicked so that Shift-click can delete the tab.
        /// </summary>
        private MyBookmark CreateSearchBookmark(int index, BookmarkData search, string icon = null)
        {
            MyBookmark bookmark = new MyBookmark(MyStringHash.GetOrCompute($"CustomSearch{index}"))
            {
                LeftPage = this,
                Style = MyBookmark.BookmarkStyle.Left,
                Position = new Vector2(-648f, -300f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = BOOKMARK_COLOR,
                ButtonIcon = icon ?? "Textures/GUI/Icons/PlaceholderIcon.dds"
            };

            // The tooltip shows the tab name, the stored search text and the Shift-click removal
            // hint.
            MyTooltip tooltip = new MyTooltip();
            tooltip.AddTitle(search.Name);
            tooltip.AddLine(string.Format(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Bookmark_SearchText_Tooltip), search.Address));
            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ScreenSearch_RemoveBookmark_Tooltip));
            bookmark.Button.SetToolTip(tooltip);

            // Other methods recognise a search tab and read its address through UserData. The
            // add-bookmark tab has no BookmarkData.
            bookmark.Button.UserData = search;
            bookmark.OnBookmarkClicked += (MyBookmark _) => { OnBookmarkClicked(bookmark); };
            return bookmark;
        }

        /// <summary>
        /// Stacks the tabs downward from a fixed top position, 100 optimal-size units apart, so the
        /// tab at index 3 sits 300 units below the first.
        /// </summary>
        private void RecalculateBookmarkPositions()
        {
            Vector2 pos = new Vector2(-648f, -350f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Vector2 off = new Vector2(0f, 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            for (int i = 0; i < m_bookmarks.Count; i++)
            {
                MyBookmark bookmark = m_bookmarks[i];
                if (bookmark != null)
                    bookmark.SetPosition(pos + (i * off));
            }

            // The add tab is enabled only when a non-blank search has results and no saved tab
            // already has that address.
            m_addBookmark.Button.Enabled = !string.IsNullOrWhiteSpace(m_searchBox.SearchText) && m_searchResults.Count > 0 && !CheckDuplicateBookmarks(m_searchBox.SearchText);
        }

        /// <summary>
        /// Built-in searches used when no bookmark file exists. Their addresses are put into the
        /// search box as they stand.
        /// </summary>
        private void CreateDefaultBookmarks()
        {
            DEFAULT_BOOKMARKS.Clear();
            DEFAULT_BOOKMARKS.Add(new BookmarkData() { Name = MyTexts.GetString(MyMedievalTexts.DisplayName_Category_LargeBlocks), Address = "=large", Icons = new string[] { @"Textures\GUI\Icons\cubes\StoneCube.dds" } });
            DEFAULT_BOOKMARKS.Add(new BookmarkData() { Name = MyTexts.GetString(MyMedievalTexts.DisplayName_Category_SmallBlocks), Address = "=small", Icons = new string[] { @"Textures\GUI\Icons\cubes\TimberSmall.dds" } });
            DEFAULT_BOOKMARKS.Add(new BookmarkData() { Name = MyTexts.GetString(MyMedievalTexts.DisplayName_Category_AllTools), Address = "$equipment", Icons = new string[] { @"Textures\GUI\Icons\ToolsAndWeapons\HammerIron.dds" } });
            DEFAULT_BOOKMARKS.Add(new BookmarkData() { Name = MyTexts.GetString(MyStringId.GetOrCompute("DisplayName_Category_CharacterAnimations")), Address = "~animation", Icons = new string[] { @"Textures\GUI\Icons\Animations\Wave.dds" } });
            DEFAULT_BOOKMARKS.Add(new BookmarkData() { Name = MyTexts.GetString(MyStringId.GetOrCompute("DisplayName_Category_VoxelHands")), Address = "~voxel", Icons = new string[] { @"Textures\GUI\Icons\VoxelHands\VoxelHand_Box.dds" } });
        }

        /// <summary>
        /// Replaces all tabs with those from the session's bookmark file, or with the defaults if
        /// the file or its list is missing. Only the first eight are used, and the add tab follows
        /// when there is room.
        /// </summary>
        private void LoadBookmarks()
        {
            m_bookmarks.Clear();

            MyBookmarksFile bookmarksFile = MySerializableFileLoader<MyBookmarksFile>.Load(Path.Combine(MySession.Static.CurrentPath, BOOKMARKS_FOLDER, $"{FILE_NAME}{FILE_EXTENSION}"));
            List<BookmarkData> loadedBookmarks = new List<BookmarkData>();

            if (bookmarksFile != null && bookmarksFile.Bookmarks != null)
            {
                m_lastSearch = bookmarksFile.LastSearch;
                if (bookmarksFile.Bookmarks != null)
                    foreach (MyBookmarksFile.Bookmark bookmark in bookmarksFile.Bookmarks)
                        loadedBookmarks.Add(bookmark);
            }
            else
            {
                // With no file there is no remembered search, so OnPageOpened falls back to
                // running the first tab.
                m_lastSearch = string.Empty;
                loadedBookmarks.AddRange(DEFAULT_BOOKMARKS);
            }

            int count = Math.Min(loadedBookmarks.Count, MAX_BOOKMARKS_COUNT);
            for (int i = 0; i < count; i++)
            {
                BookmarkData bookmark = loadedBookmarks[i];
                // Tab ids start at 1. The first icon, if there is one, becomes the tab icon.
                MyBookmark b = CreateSearchBookmark(i + 1, bookmark, bookmark.Icons != null ? bookmark.Icons[0] : null);
                m_bookmarks.Add(b);
            }

            if (m_bookmarks.Count < MAX_BOOKMARKS_COUNT)
                m_bookmarks.Add(m_addBookmark);

            OnBookmarksChanged();
        }

        /// <summary>
        /// Writes the last search and every search tab with a non-blank address to the session's
        /// bookmark file. The add tab is skipped.
        /// </summary>
        private void SaveBookmarks()
        {
            MyBookmarksFile bookmarksFile = new MyBookmarksFile() { LastSearch = m_lastSearch };

            foreach (MyBookmark bookmark in m_bookmarks)
            {
                if (bookmark == m_addBookmark)
                    continue;

                BookmarkData data = bookmark.Button.UserData as BookmarkData;
                if (data != null && !string.IsNullOrWhiteSpace(data.Address))
                    bookmarksFile.Bookmarks.Add(data);
            }

            // A failure to create the folder is ignored, and the save is still attempted.
            try
            {
                string path = Path.Combine(MySession.Static.CurrentPath, BOOKMARKS_FOLDER);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch (Exception)
            { }

            MySerializableFileLoader<MyBookmarksFile>.Save(Path.Combine(MySession.Static.CurrentPath, BOOKMARKS_FOLDER, $"{FILE_NAME}{FILE_EXTENSION}"), bookmarksFile);
        }

        /// <summary>
        /// Checks the search text against every tab address for a case-insensitive exact match.
        /// Blank text never counts as a duplicate.
        /// </summary>
        private bool CheckDuplicateBookmarks(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
                return false;

            bool duplicate = false;

            foreach (MyBookmark bookmark in m_bookmarks)
            {
                BookmarkData data = bookmark.Button.UserData as BookmarkData;
                if (data != null && data.Address != null && string.Compare(data.Address.ToLowerInvariant(), searchText.ToLowerInvariant(), StringComparison.Ordinal) == 0)
                {
                    duplicate = true;
                    break;
                }
            }

            return duplicate;
        }

        /// <summary>
        /// Replaces all tabs with the defaults plus the add tab. The file is not changed until
        /// SaveBookmarks runs when the page closes.
        /// </summary>
        public void ResetBookmarks()
        {
            m_bookmarks.Clear();
            int count = Math.Min(DEFAULT_BOOKMARKS.Count, MAX_BOOKMARKS_COUNT);
            for (int i = 0; i < count; i++)
            {
                BookmarkData bookmark = DEFAULT_BOOKMARKS[i];
                MyBookmark b = CreateSearchBookmark(i + 1, bookmark, bookmark.Icons != null ? bookmark.Icons[0] : null);
                m_bookmarks.Add(b);
            }

            if (m_bookmarks.Count < MAX_BOOKMARKS_COUNT)
                m_bookmarks.Add(m_addBookmark);

            OnBookmarksChanged();
        }
        #endregion

        #region events

        /// <summary>
        /// Main search path: trims and remembers the text, returns to page 0, queries the search
        /// system, filters and sorts the results, then recomputes the page count and the add tab's
        /// state before redrawing.
        /// </summary>
        private void OnSearchTextChanged(string newText)
        {
            newText = newText.Trim();
            m_failReason = SearchFailReason.None;
            m_lastSearch = newText;
            m_currentPage = 0;

            // Without a search system, the method returns before the results, page count or grid
            // are touched; only the fail reason changes.
            if (m_searchSystem == null)
            {
                m_failReason = SearchFailReason.SearchNotAvailable;
                return;
            }

            m_searchResults.Clear();
            m_searchResults.AddRange(m_searchSystem.Search(newText));

            if (m_searchResults.Count == 0)
            {
                m_failReason = SearchFailReason.NoResultsReturned;
            }
            else
            {
                // Filtering and sorting run only when the search returned something, so an empty
                // result keeps the NoResultsReturned reason.
                FilterResults();    //filter search results via categories and filters
                m_searchResults.Sort(Comparer);
            }

            // For example, 25 results with 12 per page give ceil(2.08) = 3 pages. Zero results
            // still give 1 page, so the label reads page 1 of 1.
            m_maxPages = (int)Math.Max(Math.Ceiling(m_searchResults.Count / (float)(m_itemsPerPage)), 1);
            m_addBookmark.Button.Enabled = !string.IsNullOrWhiteSpace(newText) && m_searchResults.Count > 0 && !CheckDuplicateBookmarks(newText);
            OnPageChanged(m_currentPage);
        }

        /// <summary>
        /// Adds a toolbar item only when a drag from outside the toolbar lands on toolbar slots 0
        /// to 8. Every drop is then passed to the toolbar control, so it can also handle its own
        /// drags.
        /// </summary>
        private void OnDraggedItemDropped(object sender, MyDragAndDropEventArgs eventArgs)
        {
            if (m_toolbarControl == null)
                return;

            if (eventArgs.DropTo.Grid != null && eventArgs.DropTo.ItemIndex.HasValue 
                && !m_toolbarControl.IsToolbarGrid(eventArgs.DragFrom.Grid) && m_toolbarControl.IsToolbarGrid(eventArgs.DropTo.Grid)
                && eventArgs.DropTo.ItemIndex >= 0 && eventArgs.DropTo.ItemIndex < 9)
            {
                MyDefinitionBase definition = eventArgs.Item.UserData as MyDefinitionBase;
                if (definition == null)
                    return;

                // A definition with no toolbar form or no toolbar item ends the handler without
                // telling the toolbar control.
                MyObjectBuilder_ToolbarItemDefinition def = MyToolbarItemFactory.ObjectBuilderFromDefinition(definition);
                if (def == null)
                    return;

                MyToolbarItem item = MyToolbarItemFactory.CreateToolbarItem(def);

                if (item == null)
                    return;

                MyToolbarHelper.DropItemToToolbar(item, eventArgs.DropTo.ItemIndex.Value, false);
            }

            m_toolbarControl.HandleDragAndDrop(sender, eventArgs);
        }

        /// <summary>
        /// Primary click opens the details page, or, with Ctrl held, starts a usage search for
        /// inventory items and small-grid blocks. Secondary click puts the definition on the
        /// current local toolbar.
        /// </summary>
        private void OnGridItemClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            MyGrid.Item item = grid.TryGetItemAt(args.RowIndex, args.ColumnIndex);
            if (item == null)
                return;

            if (!item.Enabled)
                return;

            VRage.Game.Definitions.MyVisualDefinitionBase visual = item.UserData as MyVisualDefinitionBase;
            if (visual == null)
                return;

            if (args.Action == MyGuiConstants.ACTION_PRIMARY_CLICK)
            {
                if (MyInput.Static.IsAnyCtrlKeyDown())
                {
                    //special handling to show blocks that this item is used in, this also ensures small blocks will not show up for an inventory item
                    bool isSmallBlock = false;
                    if (visual is MyBlockDefinition blockDef)
                        isSmallBlock = MyDefinitionManager.Get<MyGridFamilyDefinition>(blockDef.GridDataDefinitionId).SizeTag == MyGridFamilyDefinition.SmallGridTag;

                    if (visual is MyInventoryItemDefinition || isSmallBlock)
                    {
                        // Prefixing the display name with the usage character turns it into a
                        // usage query, which runs through the search box's text change.
                        m_searchBox.SearchText = $"{m_usageSearchPrefix}{visual.DisplayNameText}";
                    }
                }
                else
                    OpenPage(visual);
            }
            else if (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK)
            {
                MyObjectBuilder_ToolbarItemDefinition toolbarItemDefinition = MyToolbarItemFactory.ObjectBuilderFromDefinition(visual);

                if (toolbarItemDefinition == null)
                    return;

                MyToolbarItem toolbarItem = MyToolbarItemFactory.CreateToolbarItem(toolbarItemDefinition);

                MyToolbarHelper.AddItemToToolbar(MyLocalToolbar.Current, toolbarItem);
            }
        }

        /// <summary>
        /// Works only in creative or admin mode. Any exception thrown while adding to the inventory
        /// is swallowed.
        /// </summary>
        private void OnGridItemDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
        {
            if (!MySession.Static.CreativeMode && !MySession.Static.IsAdminModeEnabled(Sync.MyId))
                return;

            try
            {
                MyGrid.Item item = grid.TryGetItemAt(args.RowIndex, args.ColumnIndex);
                if (item == null)
                    return;

                AddGridItemToInventory(item.UserData as MyVisualDefinitionBase);
            }
            catch
            {
                //ignored because it's double click and it is not an actual error.
                return;
            }
        }

        private void OnGridItemDragged(MyGrid grid, MyGrid.EventArgs args)
        {
            StartDragging(MyDropHandleType.HandleDrag, grid, ref args);
        }

        /// <summary>
        /// Toolbar drags use the same drag control, so a toolbar item that is dropped also goes
        /// through OnDraggedItemDropped.
        /// </summary>
        private void OnToolbarItemDragged(MyGrid grid, MyGrid.EventArgs args)
        {
            StartDragging(MyDropHandleType.HandleDrag, grid, ref args);
        }

        private void OnGridMouseOverIndexChanged(MyGrid grid, MyGrid.EventArgs args)
        {
        }

        /// <summary>
        /// Selection hides every detail page and the help page, clears the history and opens the
        /// selected definition, so each selection starts a fresh history.
        /// </summary>
        private void OnGridItemSelected(MyGrid grid, MyGrid.EventArgs args)
        {
            m_blockInfo.Visible = false;
            m_blockGroupInfo.Visible = false;
            m_itemInfo.Visible = false;
            m_tagInfo.Visible = false;
            m_helpPage.Visible = false;
            OpenPage(GetSelectedDefinition(grid, args), clearStack: true);
        }

        /// <summary>
        /// Redraws the view for the given page: the error label, the page buttons, the page counter
        /// and the grid slice.
        /// </summary>
        private void OnPageChanged(int page)
        {
            m_currentPage = page;
            m_errorLabel.Visible = m_failReason != SearchFailReason.None;

            if (m_failReason != SearchFailReason.None)
            {
                StringBuilder errorText = new StringBuilder();
                switch (m_failReason)
                {
                    case SearchFailReason.SearchNotAvailable:
                        errorText.Append(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Error_SearchSystemUnavailable));
                        break;

                    case SearchFailReason.NoResultsReturned:
                        errorText.Append(string.Format(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Error_NoResultReturned), m_lastSearch));
                        break;

                    case SearchFailReason.NotAvailableInSurvival:
                        errorText.Append(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Error_NotAvailableInSurvival));
                        break;

                    case SearchFailReason.NotResearched:
                        errorText.Append(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Error_NotResearched));
                        break;
                }

                // Wrapped to the grid width so that long messages, such as one quoting a long
                // search, stay on the page.
                errorText.Autowrap(m_itemGrid.Size.X, m_errorLabel.Font, m_errorLabel.TextScale);
                m_errorLabel.Text = errorText.ToString();
            }

            // With a single page both buttons are disabled, so wrapping only happens when there
            // are two or more pages.
            m_prevButton.Enabled = m_maxPages > 1;
            m_nextButton.Enabled = m_maxPages > 1;

            string pageLabel = MyTexts.GetString(MyMedievalTexts.ScreenSearch_PageLabel);
            // Page numbers are shown starting at 1.
            m_pageLabel.Text = string.Format(pageLabel, m_currentPage + 1, m_maxPages);

            PopulateItemGrid();
        }

        /// <summary>
        /// Asks for a name, then saves the current search text, with the first result's icons, as a
        /// new tab placed just before the add tab. The add tab is enabled only when there are
        /// results, which this lookup needs.
        /// </summary>
        private void OnCreateBookmarkClicked(MyBookmark bookmark)
        {
            if (m_bookmarks.Count > MAX_BOOKMARKS_COUNT)
                return;

            // The default name is numbered with the current tab count, which includes the add tab.
            string defaultName = string.Format(MyTexts.GetString(MyMedievalTexts.ScreenSearch_DefaultBookmarkName), m_bookmarks.Count);
            var bookmarkNameDialog = new MyTextInputDialog(MyMedievalTexts.ScreenSearch_BookmarkNameDialog_Caption.String, defaultName, 512);
            bookmarkNameDialog.ResultCallback += (string text) =>
            {
                BookmarkData data = new BookmarkData()
                {
                    Name = text,
                    Address = m_searchBox.SearchText,
                    Icons = m_searchResults[0].Icons,
                };
                MyBookmark newBookmark = CreateSearchBookmark(m_bookmarks.Count, data, data.Icons != null ? data.Icons[0] : null);
                newBookmark.OnBookmarkClicked += (MyBookmark _) => { OnBookmarkClicked(newBookmark); };

                // Inserting before the add tab keeps it last. Once the list exceeds the cap the
                // add tab is removed, and if it was missing it is added back.
                int index = m_bookmarks.IndexOf(m_addBookmark);
                if (index != -1)
                    m_bookmarks.Insert(index, newBookmark);

                if (m_bookmarks.Count > MAX_BOOKMARKS_COUNT)
                    m_bookmarks.Remove(m_addBookmark);
                else if (index == -1)
                    m_bookmarks.Add(m_addBookmark);

                OnBookmarksChanged();
            };
            MyScreenManager.AddScreen(bookmarkNameDialog);
        }

        /// <summary>
        /// Shift-click deletes the tab and restores the add tab if it had been removed at the cap.
        /// A plain click loads the tab's address into the search box, or clears the box for a tab
        /// without an address.
        /// </summary>
        private void OnBookmarkClicked(MyBookmark bookmark)
        {
            if (MyInput.Static.IsAnyShiftKeyDown())
            {
                m_bookmarks.Remove(bookmark);

                if (!m_bookmarks.Contains(m_addBookmark))
                    m_bookmarks.Add(m_addBookmark);

                OnBookmarksChanged();
            }
            else
            {
                BookmarkData data = bookmark.Button.UserData as BookmarkData;
                if (data != null && !string.IsNullOrEmpty(data.Address))
                    m_searchBox.SearchText = data.Address;
                else
                    m_searchBox.SearchText = string.Empty;
            }
        }

        #endregion

        #region overridable
        /// <summary>
        /// Fills out the search box with a specific set of text.
        /// </summary>
        /// <param name="text">The text to fill out</param>
        public void SetSearchText(string text)
        {
            m_searchBox.SearchText = text;
            // Also focuses the box so the player can keep typing right after the text is filled
            // in.
            FocusSearchBar();
        }

        /// <summary>
        /// Opens a page that displays details of a specific definition.
        /// </summary>
        /// <param name="definition">The definition to display details of.</param>
        /// <param name="matchSearch">Determines if the searchbox input should be updated to match the specified definition, false if no.</param>
        /// <param name="clearStack">Determines if the navigation stack should be cleared.</param>
        public void OpenPage(VRage.Game.Definitions.MyVisualDefinitionBase definition, bool matchSearch = false, bool clearStack = false)
        {
            // Clearing first makes the definition opened below the only entry in the history.
            if (clearStack)
                m_navigationStack.Clear();

            // Null clears the right page, which is how selecting an empty cell ends.
            if (definition == null)
            {
                Book.SetRightPage(null);
                return;
            }

            // clear new research highlight
            if (m_researchComponent != null)
                m_researchComponent.ClearRecent(definition.Id);

            if (matchSearch)
                m_searchBox.SearchText = $"{m_phraseSearchPrefix}{definition.DisplayNameText}";

            // The checks run in this order and the first match wins. A variant group with no
            // blocks, or any other definition type, ends on the help page without being added to
            // the history.
            if (definition is MyBuildableBlockDefinition block)
            {
                MySearchDetailPage page = m_blockInfo;
                page.Visible = true;
                AddToNavigationStack(definition);
                page.SetDisplayedDefinition(block);
                Book.SetRightPage(page);
                return;
            }

            if (definition is MyBlockVariantsDefinition variants && variants.Blocks != null && variants.Blocks.Count > 0)
            {
                MySearchDetailPage page = m_blockGroupInfo;
                page.Visible = true;
                AddToNavigationStack(definition);
                page.SetDisplayedDefinition(variants);
                Book.SetRightPage(page);
                return;
            }

            if (definition is MyInventoryItemDefinition item)
            {
                m_itemInfo.Visible = true;
                AddToNavigationStack(definition);
                m_itemInfo.SetDisplayedDefinition(item);
                Book.SetRightPage(m_itemInfo);
                return;
            }

            if (definition is MyItemTagDefinition tag)
            {
                m_tagInfo.Visible = true;
                AddToNavigationStack(definition);
                m_tagInfo.SetDisplayedDefinition(tag);
                Book.SetRightPage(m_tagInfo);
                return;
            }

            m_helpPage.Visible = true;
            Book.SetRightPage(m_helpPage);
        }

        /// <summary>
        /// Goes back the navigation stack.
        /// </summary>
        public void PreviousDetailPage()
        {

            // Needs at least two entries: the top is the page being shown, and the one below it is
            // where the view goes back to.
            if (m_navigationStack.Count <= 1)
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.Click);
            m_navigationStack.RemoveAt(m_navigationStack.Count - 1);
            // Reopening the new top does not push it again, because AddToNavigationStack skips a
            // repeat of the top.
            OpenPage(m_navigationStack[m_navigationStack.Count - 1], matchSearch: false);
        }

        /// <summary>
        /// Changing the filter reruns the current search, so FilterResults applies the new setting.
        /// </summary>
        public void ShowAvailableItemOnly(bool show)
        {
            if (show == Settings.ShowAvailableOnly)
                return;

            Settings.ShowAvailableOnly = show;
            m_searchBox.SearchText = m_searchBox.SearchText;  // trigger a new search
        }

        /// <summary>
        /// Tooltips are built in PopulateItemGrid, so the search is rerun to rebuild them with or
        /// without the advanced information.
        /// </summary>
        public void ShowAdvancedTooltips(bool show)
        {
            if (show == Settings.ShowAdvancedTooltips)
                return;

            Settings.ShowAdvancedTooltips = show;
            m_searchBox.SearchText = m_searchBox.SearchText;  // trigger a new search
        }

        public void ShowHelpPage()
        {
            MyGuiAudio.PlaySound(MyGuiSounds.Click);
            // Used by the help key action bound in SetupInput.
            Book.SetRightPage(m_helpPage);
        }

        #endregion
    }


}
