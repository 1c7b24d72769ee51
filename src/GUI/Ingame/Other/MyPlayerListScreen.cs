/*
 * Builds and runs the in-game multiplayer player list: a decorated panel with a lobby type combo,
 * a column of action buttons, player count and max-players controls, and a four-column table of
 * players showing name, faction, a mute checkbox and a promotion marker. The constructor
 * subscribes to join, leave, faction, promotion and lobby events, and OnClosed removes each of
 * those subscriptions. Join and leave callbacks patch single rows, while faction and promotion
 * changes go through the static Refresh, which rebuilds the whole open screen through
 * RecreateControls. UpdateButtonsEnabledState runs after every rebuild, selection, removal and
 * lobby update, and decides which actions are enabled from the promotion levels of the local and
 * selected players. Promotion goes through the networked static Promote event, whose sender is
 * checked before any level changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.SessionComponents;
using VRage;
using VRage.Game;
using VRage.GameServices;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRage.Input;
using Sandbox.Game.Players;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage.Library.Extensions;

using Sandbox.Engine.Multiplayer;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.VoiceChat;
using VRage.Input.Devices.Keyboard;
using Medieval.GUI.Hud;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Sandbox.Game.GUI.Controls;

namespace Medieval.GUI.Ingame.Other
{
    /// <summary>
    /// Marks the class as the owner of static network events, so Promote below can be raised
    /// through MyMultiplayer.RaiseStaticEvent.
    /// </summary>
    [VRage.Network.StaticEventOwner]
    internal class MyPlayerListScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Column indices. AddPlayer adds cells in exactly this order, so the indices must match
        /// that order. The table always has four columns. When muting is disabled, the mute column
        /// keeps index 2 and only its width drops to zero.
        /// </summary>
        protected int PlayerNameColumn = 0;
        protected int PlayerFactionNameColumn = 1;
        protected int PlayerMutedColumn = 2;
        protected int GameAdminColumn = 3;

        /// <summary>
        /// These defaults are replaced with localized text in the constructor before any row is
        /// built. Matchmaking_LobbyDataUpdate finds the owner row by comparing cell text length
        /// with GAME_OWNER_MARKER.
        /// </summary>
        protected string GAME_OWNER_MARKER = "Admin";
        protected string GAME_MASTER_MARKER = "Moderator";

        /// <summary>
        /// Every row stores the player's ulong id as its UserData. Selection, removal, kick, ban,
        /// promote and message handlers all cast it back to ulong.
        /// </summary>
        protected MyGuiControlTable m_playersTable;

        protected MyGuiControlImageButton m_inviteButton;
        protected MyGuiControlImageButton m_promoteButton;
        protected MyGuiControlImageButton m_demoteButton;
        protected MyGuiControlImageButton m_kickButton;
        protected MyGuiControlImageButton m_banButton;
        protected MyGuiControlImageButton m_messageButton;

        /// <summary>
        /// The selected key is a MyLobbyType value stored as long. UpdateButtonsEnabledState reads
        /// it back to decide whether the invite button is enabled.
        /// </summary>
        protected MyGuiControlCombobox m_lobbyTypeCombo = null;

        protected MyGuiControlSlider m_maxPlayersSlider;
        /// <summary>
        /// Points to the set loaded from the game config. MutePlayer and UnmutePlayer change it and
        /// assign it back before saving.
        /// </summary>
        protected HashSet<ulong> m_mutedPlayers;

        protected MyGuiControlImageButton m_factionsButton;

        /// <summary>
        /// Read from the current skin on every RecreateControls call. The button style falls back
        /// to the skin's default button when the decorated style is missing.
        /// </summary>
        private MyGuiControlImageButton.StyleDefinition m_buttonStyle;
        private MyGuiControlTable.StyleDefinition m_tableStyle;
        private MyGuiControlCombobox.StyleDefinition m_comboStyle;
        private MyGuiControlLabel.StyleDefinition m_labelStyle;
        private MyGuiControlSliderBase.StyleDefinition m_sliderStyle;

        /// <summary>
        /// The order matters here. Event subscriptions and the localized markers are set up first,
        /// and RecreateControls(true) runs last, because AddPlayer writes the marker strings into
        /// rows while the table is filled.
        /// </summary>
        public MyPlayerListScreen()
        :   base()
        {
            CanHideOthers = true;
            EnabledBackgroundFade = true;
            m_isTopScreen = true;

            MyMultiplayer.Static.ClientJoined += Multiplayer_PlayerJoined;
            MyMultiplayer.Static.ClientLeft += Multiplayer_PlayerLeft;
            MyFactionManager.OnFactionCreated += MyFactionManager_OnFactionCreated;
            MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
            MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
            MyPlayerAdministrationSystem.Static.OnPlayerPromoted += Static_OnPlayerPromoted;

            // Lobby data updates are only subscribed when the multiplayer session also implements
            // IMyMultiplayerLobby. OnClosed applies the same test when it unsubscribes.
            var lobby = MyMultiplayer.Static as IMyMultiplayerLobby;
            if (lobby != null)
            {
                lobby.OnLobbyDataUpdated += Matchmaking_LobbyDataUpdate;
            }

            // Add Mute option column in the table

            if (MyPerGameSettings.EnableMutePlayer)
            {
                GameAdminColumn = 3;
            }

            // Gets the list of Muted Players
            m_mutedPlayers = MySandboxGame.Config.MutedPlayers;

            // Gets the localized game master and game owner markers from language
            GAME_OWNER_MARKER = MyTexts.GetString(MyMedievalTexts.PlayerListScreen_Marker_Admin);
            GAME_MASTER_MARKER = MyTexts.GetString(MyMedievalTexts.PlayerListScreen_Marker_Moderator);

            // Builds every control and fills the table from the current player list.
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenPlayersMedieval";
        }

        /// <summary>
        /// Removes every handler added in the constructor. Without this, the static events would
        /// keep referencing a closed screen and keep adding rows to its table. Join and leave are
        /// skipped when the multiplayer session has already gone.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            if (MyMultiplayer.Static != null)
            {
                MyMultiplayer.Static.ClientJoined -= Multiplayer_PlayerJoined;
                MyMultiplayer.Static.ClientLeft -= Multiplayer_PlayerLeft;
            }
            MyFactionManager.OnFactionCreated -= MyFactionManager_OnFactionCreated;
            MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
            MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
            MyPlayerAdministrationSystem.Static.OnPlayerPromoted -= Static_OnPlayerPromoted;

            var lobby = MyMultiplayer.Static as IMyMultiplayerLobby;
            if (lobby != null)
            {
                lobby.OnLobbyDataUpdated -= Matchmaking_LobbyDataUpdate;
            }
        }

        /// <summary>
        /// Rebuilds the whole layout from scratch. It runs from the constructor and again from
        /// Refresh, so the control fields, their event hookups and the table rows are all recreated
        /// rather than patched. The left column stacks the combo, buttons, labels and slider, each
        /// one placed under the previous; the table fills the space to the right.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            const float panelMargin = 0.01f;
            const float buttonSpacing = 0.0045f;

            MyGuiCompositeTexture scrollbarThumbTexture = null;
            // Each scrollbar texture is taken from the skin by name when present, and otherwise
            // from the built-in constants.
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollbarThumbTexture))
            {
                scrollbarThumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }
            MyGuiCompositeTexture scrollbarThumbHighlightTexture = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollbarThumbHighlightTexture))
            {
                scrollbarThumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }
            MyGuiCompositeTexture m_defaultScrollbarBkTexture = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out m_defaultScrollbarBkTexture))
            {
                m_defaultScrollbarBkTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }

            if (MyGuiSkinManager.Skin != null)
            {
                if (!MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button"), out m_buttonStyle))
                    m_buttonStyle = MyGuiSkinManager.Skin.DefaultButton;

                m_tableStyle = MyGuiSkinManager.Skin.DefaultTable;
                m_comboStyle = MyGuiSkinManager.Skin.DefaultCombobox;
                m_labelStyle = MyGuiSkinManager.Skin.DefaultLabel;
                m_sliderStyle = MyGuiSkinManager.Skin.DefaultSlider;
            }

            var panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Sovjet);
            // The panel is the standard screen background scaled by 1.1, plus extra width.
            panel.Size = MyGuiConstants.TEXTURE_SCREEN_BACKGROUND.SizeGui * 1.1f + new Vector2(0.1f, 0f);
            panel.Title = MyTexts.GetString(MyCommonTexts.ScreenCaptionPlayers);
            panel.OnTopRightButtonClicked += HandleCloseScreen;
            Controls.Add(panel);

            // The panel is centred on the origin, so half its size negated, shifted by the
            // padding, gives the inner top-left corner that the rest of the layout is measured
            // from.
            Vector2 panelTopLeftCorner = -0.5f * panel.Size + panel.Padding.TopLeftOffset;

            // Lobby Type

            Vector2 m_lobbyTypeControlPosition = new Vector2(-panelTopLeftCorner.X, panelTopLeftCorner.Y + buttonSpacing);

            // A small width offset in normalized GUI units. The combo is narrowed by it, while the
            // slider and table are widened by it.
            float sizeToChange = 0.5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;

            m_lobbyTypeCombo = new MyGuiControlCombobox(
                position: m_lobbyTypeControlPosition,
                openAreaItemsCount: 3,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);

            // After switching to a right-top origin, the combo's position (the mirrored X of the
            // inner top-left corner) becomes its top-right corner at the panel's right inner edge.
            m_lobbyTypeCombo.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
            // Keys are the MyLobbyType values cast to long, so GetSelectedKey can later be cast
            // straight back to MyLobbyType.
            m_lobbyTypeCombo.AddItem((long)MyLobbyType.Private, MyCommonTexts.ScreenPlayersLobby_Private);
            m_lobbyTypeCombo.AddItem((long)MyLobbyType.FriendsOnly, MyCommonTexts.ScreenPlayersLobby_Friends);
            m_lobbyTypeCombo.AddItem((long)MyLobbyType.Public, MyCommonTexts.ScreenPlayersLobby_Public);
            m_lobbyTypeCombo.SetToolTip(MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModeToolTip));
            // Starts the combo on the lobby type the multiplayer session currently reports.
            m_lobbyTypeCombo.SelectItemByKey((int)MyMultiplayer.Static.GetLobbyType());
            m_lobbyTypeCombo.ApplyStyle(m_comboStyle);
            m_lobbyTypeCombo.Size -= new Vector2(sizeToChange, 0f);

            // Buttons

            m_inviteButton = new MyGuiControlImageButton(
                "Button",
                new Vector2(-m_lobbyTypeCombo.Position.X, m_lobbyTypeCombo.Position.Y + m_lobbyTypeCombo.Size.Y + buttonSpacing),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null,
                MyTexts.Get(MyCommonTexts.ScreenPlayers_Invite),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);

            // The invite button sits at the left inner edge (the combo's X negated), just under
            // the combo. Each later control is placed one previous height plus buttonSpacing below
            // the one before it.
            MyGuiControlBase previousButton = m_inviteButton;
            m_promoteButton = new MyGuiControlImageButton(
                "Button",
                previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null,
                MyTexts.Get(MyCommonTexts.ScreenPlayers_Promote),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);

            previousButton = m_promoteButton;
            m_demoteButton = new MyGuiControlImageButton(
                "Button",
                previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null,
                MyTexts.Get(MyCommonTexts.ScreenPlayers_Demote),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);

            previousButton = m_demoteButton;
            m_kickButton = new MyGuiControlImageButton(
                "Button",
                previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null,
                MyTexts.Get(MyCommonTexts.ScreenPlayers_Kick),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);

            previousButton = m_kickButton;
            m_banButton = new MyGuiControlImageButton(
                "Button",
                previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null,
                MyTexts.Get(MyCommonTexts.ScreenPlayers_Ban),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);

            previousButton = m_banButton;
            // Unlike the other action buttons, the message button also gets a tooltip.
            m_messageButton = new MyGuiControlImageButton("Button", new Vector2?(previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing)), null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, MyTexts.GetString(MyMedievalTexts.PlayerListScreen_Message_Tooltip), MyTexts.Get(MyMedievalTexts.PlayerListScreen_Message), 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER, style: m_buttonStyle);

            previousButton = m_messageButton;

            // Current and max players labels
            MyGuiControlLabel currentPlayersLabel = new MyGuiControlLabel(
                position: previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing + panelMargin),
                text: string.Format(MyTexts.GetString(MyMedievalTexts.PlayerListScreen_CurrentPlayers), 0));
            // Shows 0 for now; the text is rewritten with the real row count once the table has
            // been filled.
            currentPlayersLabel.ApplyStyle(m_labelStyle);

            previousButton = currentPlayersLabel;
            MyGuiControlLabel m_maxPlayersLabel = new MyGuiControlLabel(
                position: previousButton.Position + new Vector2(0f, previousButton.Size.Y + buttonSpacing + panelMargin),
                text: MyTexts.GetString(MyCommonTexts.MaxPlayers));
            m_maxPlayersLabel.ApplyStyle(m_labelStyle);

            // The slider runs from 2 up to the session's MaxPlayers, or up to 16 when there is no
            // multiplayer session, and snaps to whole numbers.
            previousButton = m_maxPlayersLabel;

            // Max players slider

            m_maxPlayersSlider = new MyGuiControlSlider(
                position: previousButton.Position + new Vector2(0f, previousButton.Size.Y),
                minValue: 2f,
                maxValue: MyMultiplayer.Static != null ? MyMultiplayer.Static.MaxPlayers : 16,
                width: m_banButton.Size.X + sizeToChange,
                defaultValue: 4f,
                labelText: new StringBuilder("{0}").ToString(),
                labelDecimalPlaces: 0,
                labelScale: 1f,
                labelSpaceWidth: 0.03f,
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
                intValue: true);
            m_maxPlayersSlider.ApplyStyle(m_sliderStyle);
            m_maxPlayersSlider.ApplyLabelStyle(m_labelStyle);
            // The server reads the limit from the session, and clients read the lobby's member
            // limit. The handlers are attached only after this assignment, so the initial value is
            // not pushed back through SetMemberLimit.
            m_maxPlayersSlider.Value = Sync.IsServer ? MySession.Static.MaxPlayers : MyMultiplayer.Static.MemberLimit;
            m_maxPlayersSlider.ValueChanged += MaxPlayersSlider_Changed;
            m_maxPlayersSlider.SliderClicked += MaxPlayersSlider_Clicked;

            previousButton = m_maxPlayersSlider;

            // The table starts 20 pixels (converted to GUI units) to the right of the button
            // column, level with the invite button's top. Its size is the panel's inner size minus
            // the button column plus gap, and minus the combo height plus a small margin.
            Vector2 position = new Vector2(m_inviteButton.Position.X + m_inviteButton.Size.X + (20f / MyGuiConstants.GUI_OPTIMAL_SIZE.X), m_inviteButton.Position.Y);
            Vector2 size = panel.Size - panel.Padding.SizeChange;
            size.X -= m_inviteButton.Size.X + (20f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
            size.Y -= m_lobbyTypeCombo.Size.Y + (5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

            m_playersTable = new MyGuiControlTable();
            m_playersTable.Position = position;
            m_playersTable.Size = size;
            // FitSizeToRows is off, so the table keeps the size set here and scrolls once there
            // are more than 22 rows.
            m_playersTable.VisibleRowsCount = 22;
            m_playersTable.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_playersTable.ColumnsCount = 4;
            m_playersTable.FitSizeToRows = false;
            float nameRatio = 0.33f;
            float factionRatio = 0.3f;
            // The widths are fractions of the table width, and the admin column takes the rest.
            // With muting on, that is 1 - 0.33 - 0.3 - 0.13 = 0.24. With muting off, the mute
            // column gets 0 and admin gets 0.37.
            float mutedRatio = MyPerGameSettings.EnableMutePlayer ? 0.13f : 0f;
            m_playersTable.SetCustomColumnWidths(new float[]
            {
                nameRatio,
                factionRatio,
                mutedRatio,
                1.00f - nameRatio - factionRatio - mutedRatio
            });
            m_playersTable.SetColumnName(PlayerNameColumn, MyTexts.Get(MyCommonTexts.ScreenPlayers_PlayerName));
            m_playersTable.SetColumnName(PlayerFactionNameColumn, MyTexts.Get(MyCommonTexts.ScreenPlayers_FactionName));
            m_playersTable.SetColumnName(PlayerMutedColumn, new StringBuilder(MyTexts.GetString(MyCommonTexts.ScreenPlayers_Muted)));
            m_playersTable.SetColumnName(GameAdminColumn, MyTexts.Get(MyCommonTexts.ScreenPlayers_GameAdmin));
            // Only the name column has a comparison, which sorts names without regard to case.
            m_playersTable.SetColumnComparison(PlayerNameColumn, (a, b) => a.Text.CompareToIgnoreCase(b.Text));
            m_playersTable.ApplyStyle(m_tableStyle);
            m_playersTable.ItemSelected += playersTable_ItemSelected;
            // The final size is set after the style is applied. It is widened by sizeToChange and
            // made 20 pixels shorter, and the factions button below is anchored to this bottom
            // edge.
            m_playersTable.Size = size + new Vector2(sizeToChange, -(20f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y));
            m_playersTable.ApplyScrollbarStyle(scrollbarThumbTexture, scrollbarThumbHighlightTexture, m_defaultScrollbarBkTexture, new Color(255, 225, 178));

            // Uses a bottom-left origin at the table's bottom Y, so the button's bottom lines up
            // with the table's bottom in the left column.
            m_factionsButton = new MyGuiControlImageButton(
                "Button",
                new Vector2(m_inviteButton.Position.X, m_playersTable.Position.Y + m_playersTable.Size.Y),
                null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, null,
                MyTexts.Get(MyMedievalTexts.ScreenFaction_Factions),
                1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                style: m_buttonStyle);
            // Replaces the faction column header set above with the faction text used by the
            // factions screens.
            m_playersTable.SetColumnName(PlayerFactionNameColumn, MyTexts.Get(MyMedievalTexts.ScreenFaction_Faction));
            m_factionsButton.ButtonClicked += factionsButton_ButtonClicked;
            m_factionsButton.Enabled = true;

            // AddPlayer is called for every player MyPlayers knows about. AddPlayer itself drops
            // players whose display name is empty.
            foreach (var playerPair in MyPlayers.Static.GetAllPlayers())
            {
                var player = playerPair.Value;
                for (int i = 0; i < m_playersTable.RowsCount; i++)
                {
                    var row = m_playersTable.GetRow(i);
                    if (row.UserData is ulong)
                    {
                        ulong steamId = (ulong)row.UserData;
                        if (player.Id.SteamId == steamId)
                        {
                            break;
                        }
                    }
                }
                AddPlayer(player);
            }

            // The count comes from the table rows, so players skipped by AddPlayer for lacking a
            // name are not counted.
            currentPlayersLabel.Text = string.Format(MyTexts.GetString(MyMedievalTexts.PlayerListScreen_CurrentPlayers), m_playersTable.RowsCount);

            // Click and selection handlers are wired only after all controls exist, because the
            // handlers read the table, combo and slider fields.
            m_inviteButton.ButtonClicked += inviteButton_ButtonClicked;
            m_promoteButton.ButtonClicked += promoteButton_ButtonClicked;
            m_demoteButton.ButtonClicked += demoteButton_ButtonClicked;
            m_kickButton.ButtonClicked += kickButton_ButtonClicked;
            m_banButton.ButtonClicked += banButton_ButtonClicked;
            m_messageButton.ButtonClicked += messageButton_ButtonClicked;
            m_lobbyTypeCombo.ItemSelected += lobbyTypeCombo_OnSelect;

            panel.Controls.Add(m_inviteButton);
            panel.Controls.Add(m_promoteButton);
            panel.Controls.Add(m_demoteButton);
            panel.Controls.Add(m_kickButton);
            panel.Controls.Add(m_banButton);
            panel.Controls.Add(m_messageButton);
            panel.Controls.Add(m_playersTable);
            panel.Controls.Add(m_lobbyTypeCombo);
            panel.Controls.Add(m_maxPlayersSlider);
            panel.Controls.Add(currentPlayersLabel);
            panel.Controls.Add(m_maxPlayersLabel);
            panel.Controls.Add(m_factionsButton);

            // Sets the initial enabled state, since no row is selected yet after a rebuild.
            UpdateButtonsEnabledState();
        }

        private void HandleCloseScreen(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// The set ignores an id that is already present. The config is written back and saved on
        /// every change, and then voice chat is asked to mute the player.
        /// </summary>
        protected void MutePlayer(ulong mutedUserId)
        {
            m_mutedPlayers.Add(mutedUserId);
            MySandboxGame.Config.MutedPlayers = m_mutedPlayers;
            MySandboxGame.Config.Save();

            MyVoiceChatSessionComponent.MutePlayerRequest(mutedUserId, true);
        }

        /// <summary>
        /// Mirrors MutePlayer: removing an id that is not present changes nothing, but the config
        /// is still saved and an unmute request is still sent.
        /// </summary>
        protected void UnmutePlayer(ulong mutedUserId)
        {
            m_mutedPlayers.Remove(mutedUserId);
            MySandboxGame.Config.MutedPlayers = m_mutedPlayers;
            MySandboxGame.Config.Save();

            MyVoiceChatSessionComponent.MutePlayerRequest(mutedUserId, false);
        }

        /// <summary>
        /// The checkbox's UserData is the player's ulong id, set in AddPlayer. The checked state
        /// decides between muting and unmuting.
        /// </summary>
        protected void IsMuteCheckedChanged(MyGuiControlCheckbox obj)
        {
            var playerId = (ulong)obj.UserData;
            if (obj.IsChecked)
            {
                MutePlayer(playerId);
            }
            else
            {
                UnmutePlayer(playerId);
            }
        }

        /// <summary>
        /// Besides the base input handling, pressing F3 plays the HUD close sound and closes the
        /// screen.
        /// </summary>
        public override void HandleInput(bool receivedFocusInThisUpdate)
        {
            base.HandleInput(receivedFocusInThisUpdate);

            if (MyInput.Static.IsKeyPressed(MyKeys.F3))
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudClose);
                CloseScreen();
            }
        }

        /// <summary>
        /// Builds one row whose UserData is the player's id, with cells added in column order:
        /// name, faction, mute and admin marker. When the display name is null or empty, no row is
        /// added.
        /// </summary>
        protected void AddPlayer(MyPlayer player)
        {
            var userId = player.Id.SteamId;
            var name = player.Identity.DisplayName;

            if (string.IsNullOrEmpty(name)) return;

            var promotionLevel = MyPlayerAdministrationSystem.GetPromotionLevel(userId);

            MyGuiControlTable.Row row = new MyGuiControlTable.Row(userId);
            row.AddCell(new MyGuiControlTable.Cell(new StringBuilder(name), name));

            // The faction is looked up through the identity of the player with this id. Rows for
            // players without a faction get an empty faction cell.
            var faction = MyFactionManager.GetPlayerFaction(MyPlayers.Static.GetIdentity(new MyPlayer.PlayerId(userId)).Id);

            if (faction != null)
            {
                row.AddCell(new MyGuiControlTable.Cell(new StringBuilder("[" + faction.FactionTag + "] " + faction.FactionName), null));
            }
            else
            {
                row.AddCell(new MyGuiControlTable.Cell(new StringBuilder(""), null));
            }

            // The mute cell always exists so the admin marker stays in column 3. It only gets a
            // checkbox when muting is enabled and the row is not the local player.
            var mutedCell = new MyGuiControlTable.Cell(new StringBuilder(""), null);
            row.AddCell(mutedCell);

            // Add Mute option for everyone but the local player

            if (MyPerGameSettings.EnableMutePlayer && userId != Sync.MyId)
            {
                MyGuiControlCheckbox muteCheckbox = new MyGuiControlCheckbox(visualStyle: MyGuiControlCheckboxStyleEnum.Muted);
                muteCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
                muteCheckbox.Size = new Vector2(0.02315625f, 0.02925f);
                // The initial check state comes from the saved muted set. The id is stored on the
                // checkbox so IsMuteCheckedChanged knows whom to toggle.
                muteCheckbox.IsChecked = MySandboxGame.Config.MutedPlayers.Contains(userId);
                muteCheckbox.OnCheckedChanged += IsMuteCheckedChanged;
                muteCheckbox.UserData = userId;
                mutedCell.Control = muteCheckbox;
                // The checkbox is put in the cell and also added to the table's own control
                // collection.
                m_playersTable.Controls.Add(muteCheckbox);
            }

            // Moderator rows get the localized moderator marker, Admin rows get the owner marker,
            // and every other level leaves the cell empty.
            string adminText = string.Empty;
            switch (promotionLevel)
            {
                case PromotionLevel.Moderator:
                    adminText = GAME_MASTER_MARKER;
                    break;
                case PromotionLevel.Admin:
                    adminText = GAME_OWNER_MARKER;
                    break;
            }
            row.AddCell(new MyGuiControlTable.Cell(new StringBuilder(adminText), null));

            m_playersTable.Add(row);
        }

        /// <summary>
        /// Removes every row whose stored id matches. The buttons are then re-evaluated, because
        /// the removed row may have been the selected one.
        /// </summary>
        protected void RemovePlayer(ulong userId)
        {
            m_playersTable.Remove(row => (ulong)row.UserData == userId);

            // Selected row is removed if it is gone from the server. 
            UpdateButtonsEnabledState();
        }

        // Updates buttons based on the clientside status.
        protected void UpdateButtonsEnabledState()
        {
            // With no multiplayer session, the buttons keep whatever state they already had.
            if (MyMultiplayer.Static == null)
            {
                return;
            }

            bool isRowOwnerSelected = m_playersTable.SelectedRow != null;
            ulong localPlayerId = MyGameService.UserId;
            ulong serverPlayerId = MyMultiplayer.Static.GetOwner();
            // Uses 0 when nothing is selected. In that case the promotion checks below are skipped
            // by isRowOwnerSelected.
            ulong selectedRowPlayerId = isRowOwnerSelected ? (ulong)m_playersTable.SelectedRow.UserData : 0;
            bool isLocalPlayerChosen = localPlayerId == selectedRowPlayerId;
            // "Game owner" here means the Admin promotion level, while "server admin" means any
            // level other than None, so it includes Moderators.
            bool isLocalPlayerGameOwner = MyPlayerAdministrationSystem.GetPromotionLevel(MyGameService.UserId) == PromotionLevel.Admin;
            // As game's ownership can be delegated (like in pvp mode), let's check if the local player is the administrator of the server they play
            bool isLocalPlayerServerAdmin = MyPlayerAdministrationSystem.GetPromotionLevel(MyGameService.UserId) != PromotionLevel.None;
            // Server owner means the lobby owner reported by GetOwner, which is separate from the
            // promotion levels.
            bool isLocalPlayerServerOwner = localPlayerId == serverPlayerId;
            bool isRowPlayerGameOwner = isRowOwnerSelected && MyPlayerAdministrationSystem.GetPromotionLevel(selectedRowPlayerId) == PromotionLevel.Admin;
            bool isRowPlayerServerAdmin = isRowOwnerSelected && MyPlayerAdministrationSystem.GetPromotionLevel(selectedRowPlayerId) != PromotionLevel.None;

            var onlineMode = (MyLobbyType)m_lobbyTypeCombo.GetSelectedKey();

            // Admin actions need a selected row, a promoted local player, a target other than
            // yourself, and a target that is not Admin. For example, a Moderator selecting an
            // unpromoted player can kick and ban but not promote. An Admin selecting a Moderator
            // can only demote.
            if (isRowOwnerSelected && isLocalPlayerServerAdmin && !isLocalPlayerChosen && !isRowPlayerGameOwner)
            {
                m_promoteButton.Enabled = isLocalPlayerGameOwner && !isRowPlayerServerAdmin;
                m_demoteButton.Enabled = isLocalPlayerGameOwner && isRowPlayerServerAdmin;
                m_kickButton.Enabled = !isRowPlayerServerAdmin;
                m_banButton.Enabled = !isRowPlayerServerAdmin;
            }
            else
            {
                m_promoteButton.Enabled = false;
                m_demoteButton.Enabled = false;
                m_kickButton.Enabled = false;
                m_banButton.Enabled = false;
            }

            // Messaging needs just a selection, including your own row.
            m_messageButton.Enabled = isRowOwnerSelected;

            // The ban button is shown only when the multiplayer session is a MyMultiplayerClient.
            m_banButton.Visible = MyMultiplayer.Static is MyMultiplayerClient;

            // Uses the combo's selected lobby type. The host can invite in friends-only or public
            // lobbies, while everyone else can only invite in public ones.
            if (MyMultiplayer.Static.IsServer)
            {
                m_inviteButton.Enabled = onlineMode == MyLobbyType.FriendsOnly || onlineMode == MyLobbyType.Public;
            }
            else
            {
                m_inviteButton.Enabled = onlineMode == MyLobbyType.Public;
            }

            // Only the lobby owner may change the lobby type. The player limit can also be changed
            // by anyone the session grants admin rights.
            m_lobbyTypeCombo.Enabled = isLocalPlayerServerOwner;
            m_maxPlayersSlider.Enabled = isLocalPlayerServerOwner || MySession.Static.HasPlayerAdminRights(Sync.MyId);
        }

        /// <summary>
        /// Players not yet known to MyPlayers are ignored, so no row is added for them.
        /// </summary>
        protected void Multiplayer_PlayerJoined(ulong userId)
        {
            var player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(userId));
            if (player == null) return;
            AddPlayer(player);
        }

        protected void Multiplayer_PlayerLeft(ulong userId, VRage.GameServices.MyChatMemberStateChangeEnum arg2)
        {
            RemovePlayer(userId);
        }

        /// <summary>
        /// Failed updates are ignored. Otherwise the owner marker moves to the lobby's current
        /// owner, the combo and session online mode follow the lobby type, and clients copy the
        /// lobby's member limit.
        /// </summary>
        protected void Matchmaking_LobbyDataUpdate(bool success, IMyLobby lobby, ulong memberOrLobby)
        {
            if (!success)
            {
                return;
            }

            ulong newOwnerId = lobby.OwnerId;

            // The old owner row is the first row whose admin cell text has the same length as the
            // owner marker, since that cell only ever holds the owner marker, the moderator marker
            // or nothing.
            var oldOwnerRow = m_playersTable.Find(row => row.GetCell(GameAdminColumn).Text.Length == GAME_OWNER_MARKER.Length); // should be only "Admin" and "Moderator" in row for GameAdminColumn
            var newOwnerRow = m_playersTable.Find(row => (ulong)row.UserData == newOwnerId);
            if (oldOwnerRow != null)
            {
                oldOwnerRow.GetCell(GameAdminColumn).Text.Clear();
            }
            if (newOwnerRow != null)
            {
                newOwnerRow.GetCell(GameAdminColumn).Text.Clear().Append(GAME_OWNER_MARKER);
            }

            var lobbyType = lobby.LobbyType;
            // Shows the type the lobby actually reports, and maps it to the session's online mode
            // setting.
            m_lobbyTypeCombo.SelectItemByKey((int)lobbyType, false);
            MySession.Static.Settings.OnlineMode = GetOnlineMode(lobbyType);

            UpdateButtonsEnabledState();

            // On clients, the slider handlers are detached while the lobby's limit is copied in,
            // so the update does not call SetMemberLimit again. They are reattached straight
            // afterwards.
            if (!Sync.IsServer)
            {
                m_maxPlayersSlider.ValueChanged -= MaxPlayersSlider_Changed;
                m_maxPlayersSlider.SliderClicked -= MaxPlayersSlider_Clicked;
                MySession.Static.Settings.MaxPlayers = (short)MyMultiplayer.Static.MemberLimit;
                m_maxPlayersSlider.Value = MySession.Static.MaxPlayers;
                m_maxPlayersSlider.ValueChanged += MaxPlayersSlider_Changed;
                m_maxPlayersSlider.SliderClicked += MaxPlayersSlider_Clicked;
            }
        }

        /// <summary>
        /// Any promotion change rebuilds the open screen so the markers and button states follow.
        /// </summary>
        private void Static_OnPlayerPromoted(PromotionData promotionData)
        {
            Refresh();
        }

        /// <summary>
        /// Maps lobby types one-to-one onto online modes. Any value outside the three known types
        /// becomes PUBLIC.
        /// </summary>
        protected MyOnlineModeEnum GetOnlineMode(MyLobbyType lobbyType)
        {
            switch (lobbyType)
            {
                case MyLobbyType.Private:
                    return MyOnlineModeEnum.PRIVATE;
                case MyLobbyType.FriendsOnly:
                    return MyOnlineModeEnum.FRIENDS;
                case MyLobbyType.Public:
                    return MyOnlineModeEnum.PUBLIC;
                default:
                    return MyOnlineModeEnum.PUBLIC;
            }
        }

        /// <summary>
        /// Each change of selection re-evaluates which actions are enabled.
        /// </summary>
        protected void playersTable_ItemSelected(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
        {
            UpdateButtonsEnabledState();
        }

        /// <summary>
        /// Checks the lobby type reported by the session rather than the combo. A private game
        /// shows an error box; otherwise the platform invite overlay opens.
        /// </summary>
        protected void inviteButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            if (MyMultiplayer.Static.GetLobbyType() == MyLobbyType.Private)
            {
                MyMessageBox.Show(
                    MyMedievalTexts.PlayerListScreen_Invite_GameIsPrivate,
                    MyCommonTexts.MessageBoxCaptionError,
                    MyMessageBoxButtons.OK,
                    MyMessageBoxIcon.Error);
            }
            else
            {
                MyGameService.OpenInviteOverlay();
            }
        }

        /// <summary>
        /// Hands lobby ownership to the player in the selected row. Nothing happens when no row is
        /// selected.
        /// </summary>
        protected void makeOwnerButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            if (m_playersTable.SelectedRow != null)
            {
                ulong oldOwnerId = MyMultiplayer.Static.GetOwner();
                ulong newOwnerId = (ulong)m_playersTable.SelectedRow.UserData;
                MyMultiplayer.Static.SetOwner(newOwnerId);
            }
        }

        protected void promoteButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            var item = m_playersTable.SelectedRow;
            if (item != null)
            {
                var id = (ulong)item.UserData;
                // Raises the networked Promote event for the selected player with promote set to
                // true. The demote handler below sends false.
                MyMultiplayer.RaiseStaticEvent(x => Promote, id, true);
            }
        }

        protected void demoteButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            var item = m_playersTable.SelectedRow;
            if (item != null)
            {
                var id = (ulong)item.UserData;
                MyMultiplayer.RaiseStaticEvent(x => Promote, id, false);
            }
        }

        /// <summary>
        /// A reliable network event marked for the server with broadcast. It changes a player's
        /// promotion and then refreshes any open player list.
        /// </summary>
        [VRage.Network.Event, VRage.Network.Reliable, VRage.Network.Server, VRage.Network.Broadcast]
        protected static void Promote(ulong steamId, bool promote)
        {
            var sender = MyEventContext.Current.Sender.Value;
            var senderPromoteLevel = MyPlayerAdministrationSystem.GetPromotionLevel(sender);
            // Calls that arrive over the network are accepted only from senders at the Admin
            // level. Anything else is reported as a failed validation and ignored.
            if (!MyEventContext.Current.IsLocallyInvoked && senderPromoteLevel != PromotionLevel.Admin)
            {
                MyEventContext.ValidationFailed();
                return;
            }

            if (MyPlayerAdministrationSystem.Static == null) return;
            var promoteLevel = MyPlayerAdministrationSystem.GetPromotionLevel(steamId);
            // Promotion only lifts a player with no level, and demotion only lowers a Moderator.
            // So a repeated or mismatched request, such as demoting an Admin, changes nothing.
            if (promote)
            {
                if (promoteLevel == PromotionLevel.None)
                    MyPlayerAdministrationSystem.Static.PromotePlayer(steamId);
            }
            else
            {
                if (promoteLevel == PromotionLevel.Moderator)
                    MyPlayerAdministrationSystem.Static.DemotePlayer(steamId);
            }

            Refresh();
        }

        /// <summary>
        /// Dedicated servers have no UI, so they skip the rebuild. Elsewhere, the first open player
        /// list is rebuilt completely, and nothing happens when none is open.
        /// </summary>
        protected static void Refresh()
        {
            if (!Sandbox.Engine.Platform.Game.IsDedicated)
            {
                var screen = MyScreenManager.GetFirstScreenOfType<MyPlayerListScreen>();
                if (screen != null)
                {
                    screen.RecreateControls(false);
                }
            }
        }

        /// <summary>
        /// Kicks the player in the selected row through the multiplayer session.
        /// </summary>
        protected void kickButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            var item = m_playersTable.SelectedRow;
            if (item != null)
            {
                MyMultiplayer.Static.KickClient((ulong)item.UserData);
            }
        }

        /// <summary>
        /// Bans the selected player through the administration system, with a fixed reason text.
        /// </summary>
        protected void banButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            var item = m_playersTable.SelectedRow;
            if (item != null)
            {
                MyPlayerAdministrationSystem.Static.BanPlayer((ulong)item.UserData, null, "Player Screen Ban");
            }
        }

        /// <summary>
        /// Stops when the row or the player's identity cannot be found. Otherwise it closes this
        /// screen and opens a private message to the player's display name on the HUD.
        /// </summary>
        protected void messageButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            var item = m_playersTable.SelectedRow;
            if (item == null) return;

            var player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId((ulong)item.UserData));
            if (player == null || player.Identity == null) return;

            CloseScreen();
            Medieval.GUI.Hud.MyGuiScreenHudMedieval.Static.StartPrivateMessage(player.Identity.DisplayName);
        }

        protected void lobbyTypeCombo_OnSelect(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            // The combo is first put back to the lobby's current type, and then the change is
            // requested. The combo shows the new type once Matchmaking_LobbyDataUpdate reports it.
            m_lobbyTypeCombo.SelectItemByKey((int)MyMultiplayer.Static.GetLobbyType(), false);
            MyMultiplayer.Static.SetLobbyType((MyLobbyType)selectedItemKey);
        }

        /// <summary>
        /// Stores the slider value in the session settings as a short, then applies the session's
        /// MaxPlayers as the lobby member limit.
        /// </summary>
        protected void MaxPlayersSlider_Changed(MyGuiControlSliderBase control)
        {
            MySession.Static.Settings.MaxPlayers = (short)m_maxPlayersSlider.Value;
            MyMultiplayer.Static.SetMemberLimit(MySession.Static.MaxPlayers);
        }

        /// <summary>
        /// A Ctrl-click opens a whole-number dialog limited to the slider's range and starting at
        /// its current value. Its result is written to the slider's Value. Returns true only when
        /// the dialog was opened.
        /// </summary>
        protected bool MaxPlayersSlider_Clicked(MyGuiControlSliderBase obj)
        {
            var slider = obj as MyGuiControlSlider;

            // Show the input dialog if a keyboard modifier is held while clicking the slider
            if (MyInput.Static.IsAnyCtrlKeyDown())
            {
                var dialog = new MyIntInputDialog(
                    MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption),
                    (int)slider.MinValue,
                    (int)slider.MaxValue,
                    (int)slider.Value);
                dialog.ResultCallback += (v) => slider.Value = v;
                MyGuiSandbox.AddScreen(dialog);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Creating a faction can change the faction column, so the screen is rebuilt.
        /// </summary>
        private void MyFactionManager_OnFactionCreated(MyFactionManager factionManager, long creatingPlayerId, MyFactionManager.FactionCreationResult result, MyFaction createdFaction)
        {
            Refresh();
        }

        private void MyFaction_OnLeaveFaction(MyFaction faction, MyFaction.LeaveFactionResult result, long memberId)
        {
            Refresh();
        }

        /// <summary>
        /// Only accepted applications change membership, so only those trigger a rebuild.
        /// </summary>
        private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, MyFaction.ProcessApplicationResult result, long applicantId)
        {
            if (result == MyFaction.ProcessApplicationResult.Accepted)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Opens the handbook on its Houses page and closes this screen.
        /// </summary>
        protected void factionsButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            MyGuiSandbox.AddScreen(new Medieval.GUI.Ingame.Common.MyHandbookScreen(MyHandbookScreen.InitialPage.Houses));
            CloseScreen();
        }
    }
}
