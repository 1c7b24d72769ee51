/*
 * Builds a join-world screen that collects servers from five game-service server lists plus
 * client-hosted lobbies, shows a filtered, sortable table of them, and lets the player inspect,
 * favourite or join one. The constructor creates the filters, builds the controls, subscribes to
 * the five list-response events and calls RefreshList. RefreshList clears the cache, reissues
 * every request and starts a lobby request. Each response handler merges its server into
 * m_serversCache by id and adds a row only if the server passes the active filter and the name
 * search. Update polls the lobby request and hands finished results to EndGetLobbies. Changing the
 * filter or search text rebuilds the table from the cache without a new network request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Game;
using VRage.Utils;
using VRage.ParallelWorkers;

//  This class displays a table of all available servers and leaves choosing to the player.
//  The player can then chose to view info about the server or join it directly.

using VRageMath;
using VRage.GameServices;
using VRage.Audio;
using VRage.Library.Utils;
using VRage.Input;
using Sandbox.Definitions;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Gui.Skins;
using Sandbox.Engine.Utils;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using Sandbox;
using Sandbox.Game.GUI.Controls;
using Medieval.GUI.Controls;

namespace Medieval.GUI.MainMenu.JoinWorld
{
    public class MyJoinWorldScreen : MyGuiScreenBase
    {
        #region Fields

        /// <summary>
        /// Filter choices in combobox order: item key i selects m_filters[i]. The last entry is the
        /// same object as m_customFilter.
        /// </summary>
        private MyServerFilter[] m_filters;
        /// <summary>
        /// Filter that AddMyServerItem applies to each server before adding a row. Its
        /// VersionMatches value is also passed to the lobby request. UpdateList replaces it, and a
        /// null filter becomes MyServerFilter.EmptyFilter.
        /// </summary>
        private MyServerFilter m_activeFilter;
        /// <summary>
        /// Shared with the last slot of m_filters, so when OnFilterUpdated copies settings into
        /// this object, the custom combobox entry applies them.
        /// </summary>
        private MyServerFilter m_customFilter;

        /// <summary>
        /// Lower-cased search text, matched as a substring of lower-cased server names. An empty
        /// string turns name filtering off.
        /// </summary>
        private string m_serverNameMask = string.Empty;

        private MyDecoratedPanel m_panel;
        private MyGuiControlCombobox m_filterCombobox;
        private MyGuiControlTable m_serverList;
        private MyGuiControlMultilineText m_serverInfo;
        private MyGuiControlImageButton m_toggleServerFavoriteButton;
        private MyGuiControlImageButton m_joinServerButton;

        /// <summary>
        /// Width of the details column, computed in RecreateControls as the space to the right of
        /// the table after the content gap.
        /// </summary>
        private float m_serverInfoDescWidth;

        /// <summary>
        /// Every server and lobby received since the last RefreshList, unfiltered and keyed by
        /// server id. The table shows a filtered view that UpdateList rebuilds from this cache.
        /// </summary>
        Dictionary<ulong, MyServerItem> m_serversCache = new Dictionary<ulong, MyServerItem>();

        /// <summary>
        /// Server whose details are shown and that the join and favourite buttons act on. It is
        /// null when nothing is selected.
        /// </summary>
        MyServerItem m_selectedServer;
        /// <summary>
        /// Pending lobby request. It is non-null while waiting and polled each Update;
        /// EndGetLobbies sets it back to null. After a failed request IsCompleted stays false, so
        /// the object stays pending until RefreshList clears it.
        /// </summary>
        LoadLobbyListResult m_getLobbiesResult;
        /// <summary>
        /// Buffer reused by EndGetLobbies. It is cleared before each fill so lobbies from earlier
        /// requests are not added again.
        /// </summary>
        List<IMyLobby> m_lobbies = new List<IMyLobby>();

        #endregion

        /// <summary>
        /// Tracks one lobby-list request: creating the object starts the request, and the service
        /// callback sets IsCompleted for the screen to poll.
        /// </summary>
        private class LoadLobbyListResult : IMyAsyncResult
        {
            public bool IsCompleted { get; private set; }
            public WorkHandle Task { get; private set; }

            /// <summary>
            /// Issues the request as soon as it is constructed, so each new instance starts exactly
            /// one lobby-list request.
            /// </summary>
            public LoadLobbyListResult(bool showOnlyCompatible)
            {
                MySandboxGame.Log.WriteLine("Requesting dedicated servers");

                MySandboxGame.Log.WriteLine("Requesting worlds, only compatible: " + showOnlyCompatible);
                MyGameService.RequestLobbyList(LobbiesCompleted);
            }

            /// <summary>
            /// On failure, shows an error box and leaves IsCompleted false, so Update never calls
            /// EndGetLobbies for this request. On success, it sets IsCompleted, and the next Update
            /// picks up the lobbies.
            /// </summary>
            private void LobbiesCompleted(bool success)
            {
                if (!success)
                {
                    MyMessageBox.Show(
                        MyTexts.GetString(MyCommonTexts.JoinWorldScreen_LobbyFailMessage),
                        MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                        MyMessageBoxButtons.OK,
                        MyMessageBoxIcon.Error,
                        MyMessageBoxDefaultButton.Button1,
                        null);
                }
                else
                {
                    MySandboxGame.Log.WriteLine("Enumerate worlds successful.");
                    IsCompleted = true;
                }
            }

            public void Cancel()
            {
            }
        }

        /// <summary>
        /// The order matters. RecreateControls builds the combobox items from m_filters, so the
        /// filters must exist first. RefreshList clears m_serverList and calls ShowServer, so the
        /// controls must exist first. The events are subscribed before RefreshList so responses to
        /// the new requests are caught.
        /// </summary>
        public MyJoinWorldScreen()
            : base(new Vector2(0.5f, 0.5f))
        {
            EnabledBackgroundFade = true;
            m_isTopScreen = true;

            // The custom filter starts with the same requirements as the basic filter until the
            // customize screen copies other settings into it.
            m_customFilter = new MyServerFilter("JoinWorldScreen_ServerFilter_Custom", "JoinWorldScreen_ServerFilter_Custom_Tooltip")
            {
                VersionMatches = true,
                GameDataMatches = true,
                IsInServerGroup = true,
            };

            // Seven entries: six presets, then the custom filter. Every preset requires a matching
            // version, matching game data and server-group membership. Survival and Creative also
            // restrict the game mode; Favorite, History and LAN restrict the host type.
            m_filters = new MyServerFilter[] 
            {
                new MyServerFilter("JoinWorldScreen_ServerFilter_Basic", "JoinWorldScreen_ServerFilter_Basic_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                },
                new MyServerFilter("JoinWorldScreen_ServerFilter_Survival", "JoinWorldScreen_ServerFilter_Survival_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                    ServerGameMode = MyServerFilter.GameMode.Survival,
                },
                new MyServerFilter("JoinWorldScreen_ServerFilter_Creative", "JoinWorldScreen_ServerFilter_Creative_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                    ServerGameMode = MyServerFilter.GameMode.Creative,
                },
                new MyServerFilter("JoinWorldScreen_ServerFilter_Favorite", "JoinWorldScreen_ServerFilter_Favorite_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                    ServerHostType = MyServerFilter.ServerType.Favourite,
                },
                new MyServerFilter("JoinWorldScreen_ServerFilter_History", "JoinWorldScreen_ServerFilter_History_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                    ServerHostType = MyServerFilter.ServerType.History,
                },
                new MyServerFilter("JoinWorldScreen_ServerFilter_LAN", "JoinWorldScreen_ServerFilter_LAN_Tooltip")
                {
                    VersionMatches = true,
                    GameDataMatches = true,
                    IsInServerGroup = true,
                    ServerHostType = MyServerFilter.ServerType.LAN
                },
                m_customFilter
            };

            // Matches the combobox, which RecreateControls sets to index 0.
            m_activeFilter = m_filters[0];

            RecreateControls(constructor: true);

            // These handlers stay attached until CloseRequest removes them when the screen closes.
            MyGameService.OnDedicatedServerListResponded += OnDedicatedServerListResponded;
            MyGameService.OnFavoritesServerListResponded += OnFavoritesServerListResponded;
            MyGameService.OnFriendsServerListResponded += OnFriendsServerListResponded;
            MyGameService.OnHistoryServerListResponded += OnHistoryServerListResponded;
            MyGameService.OnLANServerListResponded += OnLANServerListResponded;

            RefreshList();
        }

        /// <summary>
        /// Removes the server-list handlers and cancels outstanding list requests after the base
        /// close logic runs.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();

            CloseRequest();
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenJoinWorld";
        }

        /// <summary>
        /// Creates every control and replaces the stored fields on each call. Positions are in
        /// panel coordinates centred on the panel, measured from its padded inner edges. The
        /// combobox selects item 0 before ItemSelected is hooked, so that selection does not run
        /// filterBox_ItemSelected.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            MyGuiCompositeTexture scrollbarThumbTex = null;
            // Each scrollbar texture comes from the skin when it defines one, otherwise from the
            // default GUI constant.
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollbarThumbTex))
            {
                scrollbarThumbTex = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }

            MyGuiCompositeTexture scrollbarThumbHighlightTex = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollbarThumbHighlightTex))
            {
                scrollbarThumbHighlightTex = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }

            MyGuiCompositeTexture scrollbarBackgroundTex = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTex))
            {
                scrollbarBackgroundTex = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }

            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SlimGradient);
            m_panel.Title = MyTexts.GetString(MyCommonTexts.JoinGame_Title);
            m_panel.Size = new Vector2(0.99f, 0.9f);
            m_panel.OnTopRightButtonClicked += HandleCloseClicked;
            Controls.Add(m_panel);

            var contentPaddingX = 0.02f;
            float rowPadding = 0.02f;

            // Inner edges of the panel, which is centred at the origin. For example, with the 0.99
            // width, left is -0.495 plus the left padding.
            var left = -0.5f * m_panel.Size.X + m_panel.Padding.Left;
            var right = 0.5f * m_panel.Size.X - m_panel.Padding.Right;
            var top = -0.5f * m_panel.Size.Y + m_panel.Padding.Top;
            var bottom = 0.5f * m_panel.Size.Y - m_panel.Padding.Bottom;

            // Half a screen-size unit converted to normalized width. It shifts the combobox left
            // and the customize button right.
            var panelPaddingX = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(0.5f, 0f)).X;
            // Shared width of the search box and the table, equal to four back-button widths.
            var listWidth = 4f * MyGuiConstants.BACK_BUTTON_SIZE.X;

            // A 250 by 48 size in optimal-resolution pixels, converted to normalized units by
            // dividing by the optimal GUI size.
            var buttonSize = new Vector2(250f, 48f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            // The filter row starts to the right of the list column, level with the search box.
            var startFilterButton = new Vector2(left + listWidth + contentPaddingX - panelPaddingX, top);

            // add filter combobox
            m_filterCombobox = new MyGuiControlCombobox(
                startFilterButton,
                buttonSize,
                null,
                null,
                10);
            m_filterCombobox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCombobox);
            // Uses the array index as the item key, which filterBox_ItemSelected relies on to
            // index m_filters.
            for (int i = 0; i < m_filters.Length; i++)
            {
                m_filterCombobox.AddItem(i, MyStringId.GetOrCompute(m_filters[i].FilterName), toolTip: new MyStringId?(MyStringId.GetOrCompute(m_filters[i].FilterTooltip)));
            }
            m_filterCombobox.SelectItemByIndex(0);
            m_filterCombobox.ItemSelected += filterBox_ItemSelected;
            m_panel.Controls.Add(m_filterCombobox);

            // Takes the remaining width from just right of the combobox to the right edge, with
            // the same height as the combobox.
            var customizeButton = new MyGuiControlImageButton(
                "Button",
                position: new Vector2(m_filterCombobox.Position.X + m_filterCombobox.Size.X + contentPaddingX * 0.5f + panelPaddingX,
                    top),
                size: new Vector2(
                    right - (m_filterCombobox.Position.X + m_filterCombobox.Size.X + contentPaddingX * 0.5f),
                    m_filterCombobox.Size.Y),
                color: null,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
                toolTip: MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_Custom_Tooltip),
                text: MyTexts.Get(MyMedievalTexts.JoinWorldScreen_ServerFilter_Custom))
            {
                TextScale = 1f,
                TextAlignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            };
            customizeButton.ApplyStyle("DecoratedPanel_Button");
            customizeButton.ButtonClicked += customizeButton_ButtonClicked;
            m_panel.Controls.Add(customizeButton);

            // search box
            var searchBox = new MySearchBox(new Vector2(left, top), new Vector2(listWidth, 0.04f), MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            // The search box goes into the screen's own control list, unlike the other controls,
            // which go into the panel.
            searchBox.OnTextChanged += OnSearchTextChanged;
            Controls.Add(searchBox);

            var refreshButton = new MyGuiControlImageButton(
                "Button",
                position: new Vector2(left, bottom),
                size: null,
                color: null,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM,
                toolTip: MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_Refresh_Tooltip),
                text: MyTexts.Get(MyMedievalTexts.JoinWorldScreen_Refresh))
            {
                TextScale = 1f,
                TextAlignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            };
            refreshButton.ApplyStyle("DecoratedPanel_Button");
            refreshButton.ButtonClicked += refreshButton_ButtonClicked;
            m_panel.Controls.Add(refreshButton);

            // add table
            m_serverList = new MyGuiControlTable();
            m_serverList.ApplyStyle(MyGuiSkinManager.Skin.DefaultTable);
            m_serverList.FitSizeToRows = false;
            m_serverList.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            // The table fills the vertical space between the search box and the refresh button,
            // leaving rowPadding on both sides.
            m_serverList.Position = new Vector2(left,
                searchBox.Position.Y + searchBox.Size.Y + rowPadding);
            // The refresh button is bottom-aligned, so its Y position minus its height is its top
            // edge.
            m_serverList.Size = new Vector2(listWidth,
                refreshButton.PositionY - refreshButton.Size.Y - m_serverList.Position.Y - rowPadding
                );
            m_serverList.ColumnsCount = 5;
            // The widths add up to 1.0 (0.45+0.20+0.15+0.10+0.10), in the same column order as the
            // cells built in AddMyServerItem.
            m_serverList.SetCustomColumnWidths(new float[] { 0.45f, 0.20f, 0.15f, 0.10f, 0.10f });
            m_serverList.SetColumnName(0, MyTexts.Get(MyCommonTexts.JoinGame_ColumnTitle_Server));
            // Each comparison reads the MyServerItem from the row's UserData, not the cell text.
            // This way players and ping sort by number, so "10/20" and "9/20" are not compared as
            // strings.
            m_serverList.SetColumnComparison(0, CompareServerName);
            m_serverList.SetColumnName(1, MyTexts.Get(MyCommonTexts.JoinGame_ColumnTitle_GameMode));
            m_serverList.SetColumnComparison(1, CompareGameMode);
            m_serverList.SetColumnName(2, MyTexts.Get(MyCommonTexts.JoinGame_ColumnTitle_Players));
            m_serverList.SetColumnComparison(2, ComparePlayerCount);
            m_serverList.SetColumnName(3, MyTexts.Get(MyCommonTexts.JoinGame_ColumnTitle_Ping));
            m_serverList.SetColumnComparison(3, ComparePing);
            m_serverList.SetColumnName(4, MyTexts.Get(MyCommonTexts.JoinGame_ColumnTitle_Mods));
            m_serverList.SetColumnComparison(4, CompareModCount);
            m_serverList.VisibleRowsCount = 18;
            // Initial order: most players first.
            m_serverList.SortByColumn(2, defaultSortingState: MyGuiControlTable.SortStateEnum.Descending, keepPreviousSortDirection: true);
            m_serverList.ItemSelected += serverList_ItemSelected;
            m_serverList.ItemDoubleClicked += serverList_ItemDoubleClicked;
            m_panel.Controls.Add(m_serverList);

            m_serverInfoDescWidth = right - 
                (left + m_serverList.Size.X + contentPaddingX);

            // add server info box
            m_serverInfo = new MyGuiControlMultilineText(
                new Vector2(left + m_serverList.Size.X + contentPaddingX, m_serverList.Position.Y),
                new Vector2(m_serverInfoDescWidth,
                    m_serverList.Size.Y - refreshButton.Size.Y - rowPadding),
                null,
                null,
                null,
                1f,
                MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
                null,
                true,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                null,
                false,
                false,
                null,
                null)
            {
                Visible = false,
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
            };
            m_serverInfo.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
            m_serverInfo.TextBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_serverInfo.ApplyScrollbarStyle(scrollbarThumbTex,
                scrollbarThumbHighlightTex, scrollbarBackgroundTex,
                new Color(255, 225, 178));
            m_serverInfo.ScrollbarPositionOffset = new Vector2(0.01f, 0);
            m_panel.Controls.Add(m_serverInfo);

            // add join button
            m_joinServerButton = new MyGuiControlImageButton(
                "Button",
                position: new Vector2(
                    right,
                    bottom),
                size: new Vector2(
                    m_serverInfo.Size.X,
                    refreshButton.Size.Y),
                color: null,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM,
                toolTip: MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_JoinWorld_Tooltip),
                text: MyTexts.Get(MyMedievalTexts.JoinWorldScreen_JoinWorld))
            {
                TextScale = 1f,
                TextAlignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            };
            m_joinServerButton.ApplyStyle("DecoratedPanel_Button");
            m_joinServerButton.Enabled = false;
            m_joinServerButton.ButtonClicked += joinButton_ButtonClicked;
            m_panel.Controls.Add(m_joinServerButton);

            // add favourites button
            m_toggleServerFavoriteButton = new MyGuiControlImageButton(
                "Button",
                position: new Vector2(
                    m_serverInfo.Position.X,
                    m_serverList.Position.Y + m_serverList.Size.Y
                    ),
                size: new Vector2(
                    m_serverInfo.Size.X,
                    refreshButton.Size.Y),
                color: null,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM,
                toolTip: null,
                text: null)
            {
                TextScale = 1f,
                TextAlignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            };
            m_toggleServerFavoriteButton.ApplyStyle("DecoratedPanel_Button");
            m_toggleServerFavoriteButton.Enabled = false;
            // Lets the tooltip that explains why player-hosted servers cannot be added still show
            // while the button is disabled.
            m_toggleServerFavoriteButton.ShowTooltipWhenDisabled = true;
            m_toggleServerFavoriteButton.ButtonClicked += toggleServerFavoriteButton_ButtonClicked;
            m_panel.Controls.Add(m_toggleServerFavoriteButton);
        }

        /// <summary>
        /// Rebuilds the table from the cache under the given filter and the current search text,
        /// then re-sorts and scrolls to the top. No server request is made.
        /// </summary>
        private void UpdateList(MyServerFilter filter)
        {
            if (filter == null)
            {
                filter = MyServerFilter.EmptyFilter;
            }

            m_activeFilter = filter;

            // The old selection's row is about to be removed, so details and buttons are reset
            // first.
            ShowServer(null);
            m_serverList.Clear();

            foreach (KeyValuePair<ulong, MyServerItem> pair in m_serversCache)
            {
                AddMyServerItem(pair.Value);
            }

            m_serverList.Sort(false);
            m_serverList.ScrollToTop();
        }

        /// <summary>
        /// Prefers a dedicated server entry over a lobby, and joins a lobby as client-hosted. A
        /// null item, or one with neither entry, does nothing.
        /// </summary>
        private void JoinServer(MyServerItem server)
        {
            if (server == null)
            {
                return;
            }

            if (server.Server != null)
            {
                MyJoinGameHelper.JoinGame(server.Server);
            }
            else if (server.Lobby != null)
            {
                MyJoinGameHelper.JoinGame(server.Lobby, isClientHosted: true);
            }
        }

        /// <summary>
        /// Updates the details visibility, the join button, the selection and the favourite button
        /// together, then rewrites the details text. Passing null only resets this state.
        /// </summary>
        private void ShowServer(MyServerItem server)
        {
            m_serverInfo.Visible = server != null;
            m_joinServerButton.Enabled = server != null;
            m_selectedServer = server;
            UpdateToggleServerFavoriteButton(server);

            if (server == null)
                return;

            var nextline = "\n";
            m_serverInfo.Clear();
            
            m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo) + nextline, MyStringId.GetOrCompute("BodyBold"));
            m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo_Name) + server.Name + nextline);
            m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo_World) + server.WorldName + nextline);
            m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo_GameMode) + server.GameMode + nextline);
            m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo_Version) + server.GameVersionString + nextline);
            // The mods heading and list appear only when the server reports at least one mod.
            if (server.ModCount > 0)
            {
                m_serverInfo.AppendLine();
                m_serverInfo.AppendText(MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ServerInfo_Mods)+ nextline, MyStringId.GetOrCompute("BodyBold"));

                foreach (var mod in server.Mods)
                {
                    m_serverInfo.AppendText("- " + mod + nextline);
                }
            }

            // if missing data, we request it here.
            if (!server.IsLoaded)
            {
                // The handler is attached before the data request, so a completion raised during
                // UpdateServerData is not missed. When loading finishes, the handler re-renders
                // the details.
                server.OnServerItemLoaded += server_OnServerItemLoaded;
                server.UpdateServerData();
            }
        }

        /// <summary>
        /// Hides the button when nothing is selected. Client-hosted entries are checked first, so
        /// an entry that also carries the Favourite flag still gets a disabled "add" button with
        /// the explaining tooltip. Other servers get a remove or add label based on their Favourite
        /// flag.
        /// </summary>
        private void UpdateToggleServerFavoriteButton(MyServerItem server)
        {
            m_toggleServerFavoriteButton.Visible = server != null;

            if (server == null)
            {
                return;
            }

            if (server.ServerType.HasFlag(MyServerFilter.ServerType.ClientHosted))
            {
                m_toggleServerFavoriteButton.Enabled = false;
                m_toggleServerFavoriteButton.Text = MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_Add);
                // Keep this tooltip to show it when disabled
                m_toggleServerFavoriteButton.SetToolTip(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_CannotAddPlayerHosted_Tooltip);
            }
            else
            {
                m_toggleServerFavoriteButton.Enabled = true;

                if (server.ServerType.HasFlag(MyServerFilter.ServerType.Favourite))
                {
                    m_toggleServerFavoriteButton.Text = MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_Remove);
                    m_toggleServerFavoriteButton.SetToolTip(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_Remove_Tooltip);
                }
                else
                {
                    m_toggleServerFavoriteButton.Text = MyTexts.GetString(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_Add);
                    m_toggleServerFavoriteButton.SetToolTip(MyMedievalTexts.JoinWorldScreen_ToggleFavourites_Add_Tooltip);
                }
            }
        }

        /// <summary>
        /// One-shot handler: it detaches itself, then redraws the details only if the loaded item
        /// is still the selected row, so a late load for another server cannot overwrite the panel.
        /// The table row keeps the values it was built with.
        /// </summary>
        private void server_OnServerItemLoaded(MyServerItem serverItem, bool succeeded)
        {
            // remove callback
            serverItem.OnServerItemLoaded -= server_OnServerItemLoaded;

            if (m_serverList.SelectedRow != null && m_serverList.SelectedRow.UserData == serverItem)
            {
                // if this was the selected server
                // reload server info
                ShowServer(serverItem);
            }
        }

        /// <summary>
        /// Adds a row only if the server passes the active filter and the name search. For example,
        /// the mask "castle" matches "My Castle Server" after lower-casing. The row's UserData
        /// holds the server for the sort comparisons and the selection handlers. The cells follow
        /// the column order set in RecreateControls.
        /// </summary>
        private void AddMyServerItem(MyServerItem server)
        {
            if (!m_activeFilter.MatchesGameMyServerItem(server))
                return;

            if (!String.IsNullOrEmpty(m_serverNameMask) && !server.Name.ToLower().Contains(m_serverNameMask))
                return;

            var serverName = server.Name;
            var modCount = server.ModCount;
            var gameMode = server.GameMode;
            var row = new MyGuiControlTable.Row(server);
            row.AddCell(new MyGuiControlTable.Cell(serverName, server.ServerId));
            row.AddCell(new MyGuiControlTable.Cell(gameMode.ToString()));
            // Shown as current over maximum, for example "3/10".
            row.AddCell(new MyGuiControlTable.Cell(server.Players + "/" + server.MaxPlayers));

            // A ping of -1 displays as "-". Sorting still uses the raw value, so these servers
            // sort below any measured ping in ascending order.
            var ping = (server.Ping != -1) ? server.Ping.ToString() : "-";
            row.AddCell(new MyGuiControlTable.Cell(ping));

            // Zero mods displays as "---", while sorting uses the numeric count.
            var modText = (modCount > 0) ? modCount.ToString() : "---";
            row.AddCell(new MyGuiControlTable.Cell(modText));

            m_serverList.Add(row);
        }

        #region Event Handling

        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        private void refreshButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            RefreshList();
        }

        /// <summary>
        /// Opens a screen where the user can create their own custom filter criteria.
        /// </summary>
        /// <param name="obj"></param>
        private void customizeButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            // The ActiveFilter may not be the m_customFilter so make one just for this.
            var dummyFilter = new MyServerFilter("JoinWorldScreen_ServerFilter_Custom", "JoinWorldScreen_ServerFilter_Custom_Tooltip");
            // The customize screen edits this copy, so the active and custom filters change only
            // when OnFilterUpdated copies the result back.
            dummyFilter.CopyFilterSettings(m_activeFilter);

            MyGuiSandbox.AddScreen(new MyCustomizeServerFilterScreen(dummyFilter, OnFilterUpdated));
        }

        private void filterBox_ItemSelected(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            // Index into the filter array
            var newFilter = m_filters[selectedItemKey];
            // Only rebuilds the table from the cache. The lobby request keeps the VersionMatches
            // value it was started with.
            UpdateList(newFilter);
        }

        /// <summary>
        /// Does not call UpdateList itself. It relies on the combobox selection change to route
        /// through filterBox_ItemSelected and apply the custom filter.
        /// </summary>
        private void OnFilterUpdated(MyServerFilter filter)
        {
            // Copy the selected filter
            m_customFilter.CopyFilterSettings(filter);

            // m_customFilter is the last item in the array so we swap to it in the combobox
            m_filterCombobox.SelectItemByIndex(m_filters.Length - 1);
        }

        private void OnSearchTextChanged(string newText)
        {
            // Compares lower-cased text, so a change of letter case alone, for example "Castle" to
            // "castle", skips the rebuild.
            if (m_serverNameMask == newText.ToLower())
            {
                return;
            }
            m_serverNameMask = newText.ToLower();
            UpdateList(m_activeFilter);
        }

        private void joinButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            JoinServer(m_selectedServer);
        }

        /// <summary>
        /// Toggles based on the current Favourite flag, then refreshes only the button from the
        /// item's state after the call. The table is not rebuilt, so the Favorite filter view
        /// changes on the next UpdateList.
        /// </summary>
        private void toggleServerFavoriteButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            if (m_selectedServer == null)
            {
                return;
            }

            if (m_selectedServer.ServerType.HasFlag(MyServerFilter.ServerType.Favourite))
            {
                m_selectedServer.RemoveFromFavourites();
            }
            else
            {
                m_selectedServer.AddToFavourites();
            }

            UpdateToggleServerFavoriteButton(m_selectedServer);
        }

        /// <summary>
        /// Sets the selection directly and joins without calling ShowServer. A missing row only
        /// clears the details.
        /// </summary>
        private void serverList_ItemDoubleClicked(MyGuiControlTable table, MyGuiControlTable.EventArgs eventArgs)
        {
            var row = table.GetRow(eventArgs.RowIndex);

            if (row == null)
            {
                ShowServer(null);
                return;
            }

            m_selectedServer = row.UserData as MyServerItem;
            JoinServer(m_selectedServer);
        }

        private void serverList_ItemSelected(MyGuiControlTable table, MyGuiControlTable.EventArgs eventArgs)
        {
            // A missing row resets the details and buttons instead of leaving a stale selection.
            var row = table.GetRow(eventArgs.RowIndex);

            if (row == null)
            {
                ShowServer(null);
                return;
            }

            ShowServer(row.UserData as MyServerItem);
        }

        #region  Table Sorting

        /// <summary>
        /// Orders by name using the string's own CompareTo. Every other column uses this comparison
        /// to break ties.
        /// </summary>
        private int CompareServerName(MyGuiControlTable.Cell a, MyGuiControlTable.Cell b)
        {
            MyServerItem serverA = a.Row.UserData as MyServerItem;
            MyServerItem serverB = b.Row.UserData as MyServerItem;
            return serverA.Name.CompareTo(serverB.Name);
        }

        private int CompareGameMode(MyGuiControlTable.Cell a, MyGuiControlTable.Cell b)
        {
            MyServerItem serverA = a.Row.UserData as MyServerItem;
            MyServerItem serverB = b.Row.UserData as MyServerItem;

            int response = serverA.GameMode.CompareTo(serverB.GameMode);

            // Rows with the same game mode fall back to name order.
            return (response != 0) ? response : CompareServerName(a, b);
        }

        private int ComparePlayerCount(MyGuiControlTable.Cell a, MyGuiControlTable.Cell b)
        {
            MyServerItem serverA = a.Row.UserData as MyServerItem;
            MyServerItem serverB = b.Row.UserData as MyServerItem;

            // Rows with the same player count fall back to name order; for example, two servers
            // with 5 players are ordered by name.
            int response = serverA.Players.CompareTo(serverB.Players);
            return (response != 0) ? response : CompareServerName(a, b);
        }

        private int ComparePing(MyGuiControlTable.Cell a, MyGuiControlTable.Cell b)
        {
            MyServerItem serverA = a.Row.UserData as MyServerItem;
            MyServerItem serverB = b.Row.UserData as MyServerItem;

            // Unknown pings (-1) sort before all measured pings when ascending; equal pings fall
            // back to name order.
            int response = serverA.Ping.CompareTo(serverB.Ping);
            return (response != 0) ? response : CompareServerName(a, b);
        }

        private int CompareModCount(MyGuiControlTable.Cell a, MyGuiControlTable.Cell b)
        {
            MyServerItem serverA = a.Row.UserData as MyServerItem;
            MyServerItem serverB = b.Row.UserData as MyServerItem;

            // Rows with the same mod count fall back to name order.
            int response = serverA.ModCount.CompareTo(serverB.ModCount);
            return (response != 0) ? response : CompareServerName(a, b);
        }

        #endregion

        #endregion

        #region Server List Pulling Logic

        /// <summary>
        /// Starts over. It empties the cache and the table, clears the selection, and cancels each
        /// outstanding list request before reissuing it, so responses to older requests do not
        /// arrive alongside the new ones.
        /// </summary>
        void RefreshList()
        {
            m_serversCache.Clear();
            m_serverList.Clear();

            m_serverInfo.Visible = false;
            m_joinServerButton.Enabled = false;
            m_selectedServer = null;
            ShowServer(null);

            // No tag filter is sent with the internet, favourites, friends or history requests.
            string gameTags = String.Empty;

            MyGameService.CancelInternetServersRequest();
            MyGameService.CancelFavoritesServersRequest();
            MyGameService.CancelFriendsServersRequest();
            MyGameService.CancelHistoryServersRequest();
            MyGameService.CancelLANServersRequest();

            MyGameService.RequestInternetServerList(gameTags);
            MyGameService.RequestFavoritesServerList(gameTags);
            MyGameService.RequestFriendsServerList(gameTags);
            MyGameService.RequestHistoryServerList(gameTags);
            MyGameService.RequestLANServerList();

            // requesting lobbies
            m_getLobbiesResult = null;
            BeginGetLobbies();
        }

        /// <summary>
        /// Fetches the reported server's details by index. A server already cached from another
        /// list only gains the dedicated flag, so it keeps one row with several types. A new server
        /// is cached, added if it passes the filter, and the table re-sorted.
        /// </summary>
        private void OnDedicatedServerListResponded(object sender, int serverIndex)
        {
            var gameServerItem = MyGameService.GetDedicatedServerDetails(serverIndex);
            MyServerItem myServerItem;

            if (m_serversCache.TryGetValue(gameServerItem.SteamID, out myServerItem))
            {
                myServerItem.AddServerType(MyServerFilter.ServerType.DedicatedServer);
                return;
            }

            myServerItem = new MyServerItem(MyServerFilter.ServerType.DedicatedServer, gameServerItem);
            m_serversCache[myServerItem.ServerId] = myServerItem;
            AddMyServerItem(myServerItem);
            m_serverList.Sort(false);
        }

        /// <summary>
        /// Same merge as the dedicated handler, using the Favourite flag.
        /// </summary>
        private void OnFavoritesServerListResponded(object sender, int serverIndex)
        {
            var gameServerItem = MyGameService.GetFavoritesServerDetails(serverIndex);
            MyServerItem myServerItem;

            if (m_serversCache.TryGetValue(gameServerItem.SteamID, out myServerItem))
            {
                myServerItem.AddServerType(MyServerFilter.ServerType.Favourite);
                return;
            }

            myServerItem = new MyServerItem(MyServerFilter.ServerType.Favourite, gameServerItem);
            m_serversCache[myServerItem.ServerId] = myServerItem;
            AddMyServerItem(myServerItem);
            m_serverList.Sort(false);
        }

        /// <summary>
        /// Same merge as the dedicated handler, using the Friends flag.
        /// </summary>
        private void OnFriendsServerListResponded(object sender, int serverIndex)
        {
            var gameServerItem = MyGameService.GetFriendsServerDetails(serverIndex);
            MyServerItem myServerItem;

            if (m_serversCache.TryGetValue(gameServerItem.SteamID, out myServerItem))
            {
                myServerItem.AddServerType(MyServerFilter.ServerType.Friends);
                return;
            }

            myServerItem = new MyServerItem(MyServerFilter.ServerType.Friends, gameServerItem);
            m_serversCache[myServerItem.ServerId] = myServerItem;
            AddMyServerItem(myServerItem);
            m_serverList.Sort(false);
        }

        /// <summary>
        /// Same merge as the dedicated handler, using the History flag.
        /// </summary>
        private void OnHistoryServerListResponded(object sender, int serverIndex)
        {
            var gameServerItem = MyGameService.GetHistoryServerDetails(serverIndex);
            MyServerItem myServerItem;

            if (m_serversCache.TryGetValue(gameServerItem.SteamID, out myServerItem))
            {
                myServerItem.AddServerType(MyServerFilter.ServerType.History);
                return;
            }

            myServerItem = new MyServerItem(MyServerFilter.ServerType.History, gameServerItem);
            m_serversCache[myServerItem.ServerId] = myServerItem;
            AddMyServerItem(myServerItem);
            m_serverList.Sort(false);
        }

        /// <summary>
        /// Same merge as the dedicated handler, using the LAN flag.
        /// </summary>
        private void OnLANServerListResponded(object sender, int serverIndex)
        {
            var gameServerItem = MyGameService.GetLANServerDetails(serverIndex);
            MyServerItem myServerItem;

            if (m_serversCache.TryGetValue(gameServerItem.SteamID, out myServerItem))
            {
                myServerItem.AddServerType(MyServerFilter.ServerType.LAN);
                return;
            }

            myServerItem = new MyServerItem(MyServerFilter.ServerType.LAN, gameServerItem);
            m_serversCache[myServerItem.ServerId] = myServerItem;
            AddMyServerItem(myServerItem);
            m_serverList.Sort(false);
        }

        /// <summary>
        /// Removes the five list handlers and cancels the matching requests.
        /// </summary>
        private void CloseRequest()
        {
            MyGameService.OnDedicatedServerListResponded -= OnDedicatedServerListResponded;
            MyGameService.OnFavoritesServerListResponded -= OnFavoritesServerListResponded;
            MyGameService.OnFriendsServerListResponded -= OnFriendsServerListResponded;
            MyGameService.OnHistoryServerListResponded -= OnHistoryServerListResponded;
            MyGameService.OnLANServerListResponded -= OnLANServerListResponded;
            MyGameService.CancelInternetServersRequest();
            MyGameService.CancelFavoritesServersRequest();
            MyGameService.CancelFriendsServersRequest();
            MyGameService.CancelHistoryServersRequest();
            MyGameService.CancelLANServersRequest();
        }

        #endregion

        #region Lobby Managemnt

        /// <summary>
        /// Starts a lobby request only when none is pending. It passes the VersionMatches value of
        /// the filter active at that moment.
        /// </summary>
        void BeginGetLobbies()
        {
            if (m_getLobbiesResult == null)
            {
                m_getLobbiesResult = new LoadLobbyListResult(m_activeFilter.VersionMatches);
            }
        }

        /// <summary>
        /// Gathers friend lobbies, then public lobbies, into the buffer. For each one it requests
        /// data and stores a client-hosted item under its id. Unlike the server handlers, an
        /// existing cache entry is replaced rather than merged. Clearing the result afterwards
        /// stops Update from processing the same request again.
        /// </summary>
        void EndGetLobbies()
        {
            m_lobbies.Clear();
            MyGameService.AddFriendLobbies(m_lobbies);
            MyGameService.AddPublicLobbies(m_lobbies);

            foreach (var lobby in m_lobbies)
            {
                lobby.RequestData();
                var myServerItem = new MyServerItem(MyServerFilter.ServerType.ClientHosted, lobby);
                m_serversCache[myServerItem.ServerId] = myServerItem;
                AddMyServerItem(myServerItem);
                m_serverList.Sort(false);
            }

            m_getLobbiesResult = null;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Polled every frame. Completed lobby requests are handled here on the screen's update
        /// path, not in the service callback.
        /// </summary>
        public override bool Update(bool hasFocus)
        {
            if (m_getLobbiesResult != null && m_getLobbiesResult.IsCompleted)
            {
                EndGetLobbies();
            }

            return base.Update(hasFocus);
        }

        #endregion
    }
}
