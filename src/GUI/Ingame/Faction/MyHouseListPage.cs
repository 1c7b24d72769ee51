/*
 * Shows the factions held by the faction manager as a three-column table (alert marker, tag,
 * name), colored by the local player's diplomatic status toward each one. From this page the
 * player can select a faction, apply to join one, or found a new one. The base page builds its
 * rows through GetNumberOfRows and GetRowAtIndex whenever RefreshContents runs, and this page
 * calls RefreshContents on every faction or diplomacy event it subscribes to while open. The
 * current choice is kept in m_selectedFaction and passed to listeners through OnFactionSelected.
 * Founding takes two steps: the edit screen's settings are cached and creation is requested, then
 * the cached settings are applied when the creation event reports Ok for a faction the local
 * player leads.
 */
using Medieval.GameSystems.Factions;
using Sandbox.Game.GUI;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Library.Extensions;
using VRage.Utils;
using VRageMath;
using Medieval.GUI.Ingame.Common;
using Medieval.Definitions.GameSystems.Factions;

namespace Medieval.GUI.Ingame.Faction
{
	public class MyHouseListPage : MyBookTablePage
    {
        /// <summary>
        /// Listeners receive the newly selected faction, or null when the selection is cleared. It
        /// is raised on page open, on table selection, on bookmark clicks and after the local
        /// player founds a faction.
        /// </summary>
        public delegate void FactionSelectedDelegate(MyFaction faction);
        public event FactionSelectedDelegate OnFactionSelected;

        /// <summary>
        /// The local player's faction, read in OnPageOpened and again after the player's own
        /// faction is created. Both comparers use it to pin that faction to the top; when it is
        /// null no row is pinned.
        /// </summary>
        protected MyFaction m_userFaction;
        /// <summary>
        /// Kept while the page is closed, so OnPageOpened can select the same faction again and
        /// announce it.
        /// </summary>
        protected MyFaction m_selectedFaction;

        private MyGuiControlImageButton m_foundNewFactionButton;

        /// <summary>
        /// The faction creation request only carries a tag and a name, so the other edit-screen
        /// settings wait here until MyFactionManager_OnFactionCreated can apply them to the new
        /// faction.
        /// </summary>
        private string m_cachedPublicInfo;
        private string m_cachedPrivateInfo;
        private bool m_cachedAcceptMembers;
        private bool m_cachedAutoAcceptMembers;

        // Extra pages to switch to
        public MyHouseOverviewPage HouseOverviewPage { get; set; }

        // Bookmarks
        private List<MyBookmark> m_bookmarks = new List<MyBookmark>();
        /// <summary>
        /// The base gets three columns, which must match the three widths below and the three cells
        /// added in GetRowAtIndex.
        /// </summary>
        public MyHouseListPage(bool addTitleLabel = true) :
            base(3, addTitleLabel)
        {
            SetTitle(MyTexts.GetString(MyMedievalTexts.ScreenHandbook_HousesBookmark));

            // Widths are fractions of the table width and add up to 1.0 (0.07 + 0.2 + 0.73).
            // Column 0 holds the alert marker and is left without a header name.
            Table.SetCustomColumnWidths(new float[] { 0.07f, 0.2f, 0.73f });

            Table.SetColumnName(1, MyTexts.Get(MyCommonTexts.ScreenPlayers_FactionTag));
            Table.SetColumnName(2, MyTexts.Get(MyMedievalTexts.ScreenFaction_Faction));

            // Only the tag and name columns get comparers, so column 0 is never used as a sort key
            // here.
            Table.SetColumnComparison(1, CompareFactionTag);
            Table.SetColumnComparison(2, CompareFactionName);
            Table.ItemSelected += OnFactionsTableItemSelected;
            Table.ItemDoubleClicked += OnFactionsTableItemDoubleClicked;

            Table.ApplyStyle(MyStringId.GetOrCompute("FactionTable"));

            // left bookmarks
            MyBookmark localHouse = new MyBookmark(MyStringHash.GetOrCompute("LocalPlayerHouse"))
            {
                LeftPage = null,
                RightPage = null,
                Style = MyBookmark.BookmarkStyle.Left,
                Position = new Vector2(-648, -200) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = new Color(186, 255, 0, 255),
                Tooltip = MyMedievalTexts.ScreenFaction_LocalPlayer_Bookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Book/SideTabIcon_House.png",
            };
            // Clicking this bookmark jumps to the local player's own house (see
            // bookmark_OnBookmarkClicked).
            localHouse.OnBookmarkClicked += bookmark_OnBookmarkClicked;
            m_bookmarks.Add(localHouse);

            // With bottom alignment, a Y of half the page height puts the button's bottom edge at
            // that point. OnSizeChanged recomputes the same position.
            m_foundNewFactionButton = new MyGuiControlImageButton(
            "Button",
            position: new Vector2(0, Size.Y/2),
            originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
            text: MyTexts.Get(MyMedievalTexts.ScreenFaction_CreateLong),
            highlightType: MyGuiControlHighlightType.WHEN_ACTIVE);
            m_foundNewFactionButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
            // Pixel sizes are divided by GUI_OPTIMAL_SIZE to get normalized GUI units, so the
            // button is 260 by 40 pixels at the optimal resolution.
            m_foundNewFactionButton.Size = new Vector2(260, 40) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_foundNewFactionButton.ButtonClicked += OnCreateHouseClicked;
            m_foundNewFactionButton.ShowTooltipWhenDisabled = true;
            // Sets the enabled state and tooltip at construction, so they are right even before
            // the page is first opened.
            UpdateFoundButton();

            Controls.Add(m_foundNewFactionButton);
        }
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            m_foundNewFactionButton.Position = new Vector2(0, Size.Y / 2);
        }
        public override void OnPageOpened()
        {
            base.OnPageOpened();

            // Read again on every open, because membership may have changed while the page was
            // closed and the comparers depend on this value.
            m_userFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            UpdateFoundButton();

            // Sorting by the tag column puts the player's own faction first, then factions without
            // an alert, then factions with one.
            Table.SortByColumn(1);

            // These handlers are attached to static events. They must be removed in OnPageClosed,
            // or the events keep this page alive and keep refreshing it while it is closed.
            MyFactionManager.OnFactionCreated += MyFactionManager_OnFactionCreated;
            MyFactionManager.OnFactionDeleted += MyFactionManager_OnFactionDeleted;
            MyFaction.OnFactionDataChanged += MyFaction_OnFactionDataChanged;
            MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
            MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
            MyDiplomacyManager.OnDiplomaticStatusChanged += MyDiplomacyManager_OnDiplomaticStatusChanged;

            // With no earlier selection, the first row is selected and the selection handler is
            // called directly, so listeners get a faction. An empty table returns early, and then
            // no event is raised.
            if (m_selectedFaction == null)
            {
                MyGuiControlTable.Row idx = Table.GetRow(0);
                if (idx == null)
                    return;

                Table.SelectedRow = idx;

                OnFactionsTableItemSelected(Table, new MyGuiControlTable.EventArgs
                {
                    RowIndex = 0
                });
            }
            else
            {
                // Select the row corresponding to the selected faction
                for (int i = 0; i < Table.RowsCount; ++i)
                {
                    MyGuiControlTable.Row row = Table.GetRow(i);
                    if (row.UserData == m_selectedFaction)
                    {
                        Table.SelectedRow = row;
                        break;
                    }
                }

                if (OnFactionSelected != null)
                    OnFactionSelected(m_selectedFaction);
            }
        }
        public override void OnPageClosed()
        {
            base.OnPageClosed();

            MyFactionManager.OnFactionCreated -= MyFactionManager_OnFactionCreated;
            MyFactionManager.OnFactionDeleted -= MyFactionManager_OnFactionDeleted;
            MyFaction.OnFactionDataChanged -= MyFaction_OnFactionDataChanged;
            MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
            MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
            MyDiplomacyManager.OnDiplomaticStatusChanged -= MyDiplomacyManager_OnDiplomaticStatusChanged;

        }
        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            return m_bookmarks;
        }
        /// <summary>
        /// Sort order, in turn: the player's faction first, then factions whose relationship has no
        /// alert before those with one, then tags compared without case. Example: tags "abc" and
        /// "ABD", both without alert, give a negative result, so "abc" comes first.
        /// </summary>
        private int CompareFactionTag(MyGuiControlTable.Cell factionACell, MyGuiControlTable.Cell factionBCell)
        {
            MyFaction factionA = factionACell.Row.UserData as MyFaction;
            MyFaction factionB = factionBCell.Row.UserData as MyFaction;

            if (m_userFaction != null)
            {
                if (factionA == m_userFaction)
                {
                    return -1;
                }
                if (factionB == m_userFaction)
                {
                    return 1;
                }
            }

            MyDiplomaticParty partyA = new MyDiplomaticParty(factionA);
            MyDiplomaticParty partyB = new MyDiplomaticParty(factionB);
            // Each relationship is looked up between the player's faction and the listed faction.
            // The alert flag checked is the one for the side opposite the listed faction: if the
            // listed faction is Party1, the Party2 flag is read.
            MyDiplomaticRelationship relationshipA = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(m_userFaction), partyA);
            MyDiplomaticRelationship relationshipB = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(m_userFaction), partyB);

            if (relationshipA != null && relationshipB != null)
            {
                bool alertA = false;
                bool alertB = false;
                if (relationshipA.StatusDefinition != null)
                {
                    alertA = relationshipA.StatusDefinition
                        .HasAlertForParty(relationshipA.Party1 == partyA ? MyDiplomaticAlertFlags.Party2 : MyDiplomaticAlertFlags.Party1);
                }
                if (relationshipB.StatusDefinition != null)
                {
                    alertB = relationshipB.StatusDefinition
                        .HasAlertForParty(relationshipB.Party1 == partyB ? MyDiplomaticAlertFlags.Party2 : MyDiplomaticAlertFlags.Party1);
                }
                // Boolean comparison puts false before true, so a row without an alert sorts ahead
                // of a row with one. The alert step is skipped unless both relationships exist.
                int cmp = alertA.CompareTo(alertB);
                if (cmp != 0)
                {
                    return cmp;
                }
            }

            // Cell UserData is the StringBuilder passed as the second Cell argument in
            // GetRowAtIndex. For the tag column, that is the tag text.
            StringBuilder builderA = factionACell.UserData as StringBuilder;
            StringBuilder builderB = factionBCell.UserData as StringBuilder;
            return builderA.CompareToIgnoreCase(builderB);
        }
        /// <summary>
        /// Works exactly like CompareFactionTag. The table hands it name-column cells, so the final
        /// tie-break compares faction names without case.
        /// </summary>
        private int CompareFactionName(MyGuiControlTable.Cell factionACell, MyGuiControlTable.Cell factionBCell)
        {
            MyFaction factionA = factionACell.Row.UserData as MyFaction;
            MyFaction factionB = factionBCell.Row.UserData as MyFaction;

            if (m_userFaction != null)
            {
                if (factionA == m_userFaction)
                {
                    return -1;
                }
                if (factionB == m_userFaction)
                {
                    return 1;
                }
            }

            MyDiplomaticParty partyA = new MyDiplomaticParty(factionA);
            MyDiplomaticParty partyB = new MyDiplomaticParty(factionB);
            MyDiplomaticRelationship relationshipA = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(m_userFaction), partyA);
            MyDiplomaticRelationship relationshipB = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(m_userFaction), partyB);

            if (relationshipA != null && relationshipB != null)
            {
                bool alertA = false;
                bool alertB = false;
                if (relationshipA.StatusDefinition != null)
                {
                    alertA = relationshipA.StatusDefinition
                        .HasAlertForParty(relationshipA.Party1 == partyA ? MyDiplomaticAlertFlags.Party2 : MyDiplomaticAlertFlags.Party1);
                }
                if (relationshipB.StatusDefinition != null)
                {
                    alertB = relationshipB.StatusDefinition
                        .HasAlertForParty(relationshipB.Party1 == partyB ? MyDiplomaticAlertFlags.Party2 : MyDiplomaticAlertFlags.Party1);
                }
                int cmp = alertA.CompareTo(alertB);
                if (cmp != 0)
                {
                    return cmp;
                }
            }

            StringBuilder builderA = factionACell.UserData as StringBuilder;
            StringBuilder builderB = factionBCell.UserData as StringBuilder;
            return builderA.CompareToIgnoreCase(builderB);
        }
        /// <summary>
        /// If the row index gives no row, the previous selection is kept and announced again.
        /// </summary>
        private void OnFactionsTableItemSelected(MyGuiControlTable factionsTable, MyGuiControlTable.EventArgs eventArgs)
        {
            MyGuiControlTable.Row selectedRow = factionsTable.GetRow(eventArgs.RowIndex);

            if (selectedRow != null)
            {
                m_selectedFaction = selectedRow.UserData as MyFaction;
            }
            if (OnFactionSelected != null)
                OnFactionSelected(m_selectedFaction);
        }
        /// <summary>
        /// Only a player without a faction can apply. After a Yes in the confirm box the
        /// application is sent, and its result comes back through MyFaction_OnApplicationProcessed.
        /// </summary>
        private void OnFactionsTableItemDoubleClicked(MyGuiControlTable factionsTable, MyGuiControlTable.EventArgs eventArgs)
        {
            MyGuiControlTable.Row selectedRow = factionsTable.GetRow(eventArgs.RowIndex);

            if (selectedRow == null)
                return;

            if (MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId) != null)
                return;

            MyFaction faction = selectedRow.UserData as MyFaction;
            if (faction == null)
                return;

            string confirmationText = MyTexts.GetString(MyMedievalTexts.ScreenFaction_ApplyToJoinFaction_Confirmation,
            faction.FactionName);

            // The lambda captures the faction read from the row, so the request goes to that
            // faction even if the selection changes while the box is open.
            ShowConfirmBox(confirmationText, () => faction.ApplyForFaction(MySession.Static.LocalIdentityId));
        }

        /// <summary>
        /// Shows a Yes/No box with Yes as the default button and runs the callback only on Yes. A
        /// null callback is allowed.
        /// </summary>
        private void ShowConfirmBox(string text, Action callback)
        {
            MyMessageBox.Show(
                text,
                MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                MyMessageBoxButtons.YesNo,
                MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.Button1,
                (result) =>
                {
                    if (result == MyDialogResult.Yes)
                    {
                        callback?.Invoke();
                    }
                });
        }

        #region Bookmarks

        /// <summary>
        /// For a player without a faction, this opens HouseOverviewPage on the right (if one is
        /// set), clears the selection and announces null. Otherwise it selects the player's faction
        /// row. If that row is missing, selection and listeners are left unchanged.
        /// </summary>
        private void bookmark_OnBookmarkClicked(MyBookmark bookmark)
        {
            // "My House"

            MyFaction playerFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            if (playerFaction == null)
            {
                if (HouseOverviewPage != null)
                    Book.SetRightPage(HouseOverviewPage);
                Table.SelectedRow = null;
                m_selectedFaction = null;
                if (OnFactionSelected != null)
                    OnFactionSelected(null);
                return;
            }

            for (int i = 0; i < Table.RowsCount; ++i)
            {
                MyGuiControlTable.Row row = Table.GetRow(i);
                if (row.UserData == playerFaction)
                {
                    Table.SelectedRow = row;
                    m_selectedFaction = playerFaction;
                    if (OnFactionSelected != null)
                        OnFactionSelected(playerFaction);
                    break;
                }
            }

        }
        #endregion

        /// <summary>
        /// Refreshes only when the local identity left, since the button state and the own-faction
        /// row depend on it.
        /// </summary>
        private void MyFaction_OnLeaveFaction(MyFaction faction, MyFaction.LeaveFactionResult result, long memberId)
        {
            if (memberId != MySession.Static.LocalIdentityId)
                return;

            RefreshContents();
        }

        /// <summary>
        /// Any processed application can change member counts and membership, so the table and
        /// button are rebuilt.
        /// </summary>
        private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, MyFaction.ProcessApplicationResult result, long applicantId)
        {
            RefreshContents();
        }

        /// <summary>
        /// Rebuilding drops the deleted faction's row.
        /// </summary>
        private void MyFactionManager_OnFactionDeleted(MyFactionManager factionManager, long factionId)
        {
            RefreshContents();
        }

        /// <summary>
        /// Any faction data change can alter tags, names, info or members shown in rows and
        /// tooltips.
        /// </summary>
        private void MyFaction_OnFactionDataChanged(MyFaction faction)
        {
            RefreshContents();
        }

        /// <summary>
        /// The cached settings are applied whenever creation succeeds for a faction the local
        /// player leads, before the creator check below. The rest of the handler runs only for the
        /// local creator: each failure result shows a warning box, and Ok selects the new faction.
        /// </summary>
        private void MyFactionManager_OnFactionCreated(MyFactionManager factionManager, long creatingPlayerId, MyFactionManager.FactionCreationResult result, MyFaction createdFaction)
        {
            // Apply the cached faction settings once the faction has been created
            if (result == MyFactionManager.FactionCreationResult.Ok &&
                createdFaction.FactionLeaderId == MySession.Static.LocalIdentityId)
            {
                createdFaction.SetPublicInformation(MySession.Static.LocalIdentityId, m_cachedPublicInfo);
                createdFaction.SetPrivateInformation(MySession.Static.LocalIdentityId, m_cachedPrivateInfo);
                createdFaction.SetAcceptsMembers(MySession.Static.LocalIdentityId, m_cachedAcceptMembers);
                createdFaction.SetAutoAcceptMembers(MySession.Static.LocalIdentityId, m_cachedAutoAcceptMembers);
            }

            if (creatingPlayerId != MySession.Static.LocalIdentityId)
                return;

            switch (result)
            {
                case MyFactionManager.FactionCreationResult.AlreadyInFaction:
                    MyMessageBox.Show(MyMedievalTexts.ScreenFaction_CreateFaction_AlreadyInFaction, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
                    break;

                case MyFactionManager.FactionCreationResult.DuplicateName:
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsNameAlreadyExists, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
                    break;

                case MyFactionManager.FactionCreationResult.DuplicateTag:
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsTagAlreadyExists, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
                    break;

                case MyFactionManager.FactionCreationResult.InvalidTagLength:
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsTag, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
                    break;

                case MyFactionManager.FactionCreationResult.NameTooShort:
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsNameTooShort, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
                    break;

                case MyFactionManager.FactionCreationResult.Ok:
                    // m_userFaction is set only when the local player is a member of the new
                    // faction, so the pinning comparers see the new faction from now on.
                    if (createdFaction.IsMember(MySession.Static.LocalIdentityId))
                    {
                        m_selectedFaction = createdFaction;
                        m_userFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
                    }

                    // Refreshes before the search below, so the new faction's row exists when the
                    // table is scanned.
                    RefreshContents();

                    if (result == MyFactionManager.FactionCreationResult.Ok &&
                        createdFaction.FactionLeaderId == MySession.Static.LocalIdentityId)
                    {
                        // Scans table rows for the new faction's row, selects it and scrolls it
                        // into view.
                        int count = GetNumberOfRows();
                        for (int i = 0; i < count; ++i)
                        {
                            MyFaction faction = Table.GetRow(i).UserData as MyFaction;
                            if (faction == createdFaction)
                            {
                                Table.SelectedRowIndex = i;
                                Table.ScrollToSelection();
                                break;
                            }
                        }
                        m_selectedFaction = createdFaction;

                        // Listeners get null first and then the new faction, so they receive two
                        // calls even when the same faction was already selected.
                        if (OnFactionSelected != null)
                        {
                            OnFactionSelected(null);
                            OnFactionSelected(m_selectedFaction);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Row colors, status names and alert markers all come from diplomatic statuses, so any
        /// status change rebuilds the table.
        /// </summary>
        private void MyDiplomacyManager_OnDiplomaticStatusChanged(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash oldStatus, MyStringHash newStatus)
        {
            RefreshContents();
        }

        /// <summary>
        /// Without a faction manager nothing is cached or requested. The cache is filled before the
        /// request, so the values are in place when the creation event arrives.
        /// </summary>
        private void OnFactionEditCompleted(string tag, string name, string publicInfo, string privateInfo, bool acceptsMembers, bool autoAcceptMembers)
        {
            MyFactionManager manager = MyFactionManager.Instance;
            if (manager == null)
                return;

            // Cache info until faction is created and we can apply
            m_cachedPublicInfo = publicInfo;
            m_cachedPrivateInfo = privateInfo;
            m_cachedAcceptMembers = acceptsMembers;
            m_cachedAutoAcceptMembers = autoAcceptMembers;

            manager.RequestCreateFaction(MySession.Static.LocalIdentityId, tag, name);
        }
        /// <summary>
        /// The button state is updated together with the rows, because every membership event goes
        /// through this method.
        /// </summary>
        protected override void RefreshContents()
        {
            base.RefreshContents();
            UpdateFoundButton();
        }
        /// <summary>
        /// One row per entry in the manager's faction dictionary, or zero when there is no manager.
        /// </summary>
        protected override int GetNumberOfRows()
        {
            MyFactionManager manager = MyFactionManager.Instance;
            if (manager == null)
                return 0;

            return manager.Factions.Count;
        }
        /// <summary>
        /// Maps an index to a faction by copying the dictionary keys into a list on each call and
        /// taking the key at that index. Different indices therefore depend on the key order
        /// staying the same between calls.
        /// </summary>
        protected override MyGuiControlTable.Row GetRowAtIndex(int index)
        {
            MyFactionManager manager = MyFactionManager.Instance;
            if (manager == null)
                return null;

            if (index < 0 || index >= manager.Factions.Count)
                return null;

            List<long> keys = new List<long>(manager.Factions.Keys);
            MyFaction faction = manager.Factions[keys[index]];
            if (faction == null)
                return null;

            if (Table == null)
                return null;

            // Faction Data

            string statusDisplayName = MyTexts.GetString(MyMedievalTexts.ScreenFaction_DiplomaticStatus_Neutral);
            Color statusColor = Color.Black;
            bool alert = false;
            MyDiplomacyManager diplomacyManager = MyDiplomacyManager.Instance;
            if (diplomacyManager != null)
            {
                // Unlike the comparers, which use the player's faction, the relationship here is
                // looked up between the local identity as a player and the listed faction.
                MyDiplomaticParty playerParty = new MyDiplomaticParty(DiplomaticPartyType.Player, MySession.Static.LocalIdentityId);
                MyDiplomaticParty factionParty = new MyDiplomaticParty(DiplomaticPartyType.Faction, faction.FactionId);
                MyDiplomaticRelationship relationship = diplomacyManager.GetRelationshipBetweenParties(playerParty, factionParty);

                MyDiplomaticStatusDefinition status = MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(relationship.Status, false);
                if (status != null)
                {
                    statusColor = status.Color;
                    statusDisplayName = status.DisplayNameText;
                    // If the faction is Party1, the player is Party2, so the Party2 alert flag is
                    // the one that concerns the player.
                    if (relationship.Party1 == factionParty)
                    {
                        alert = status.HasAlertForParty(MyDiplomaticAlertFlags.Party2);
                    }
                    else // assume it's the other way around
                    {
                        alert = status.HasAlertForParty(MyDiplomaticAlertFlags.Party1);
                    }
                }
            }

            string founderName = MyTexts.GetString(MyMedievalTexts.ScreenFaction_FounderNameUnknown);
            // The faction leader's identity supplies the founder name. When no identity is found,
            // the text for an unknown founder is kept.
            MyIdentity founder = MyIdentities.Static.GetIdentity(faction.FactionLeaderId);
            if (founder != null)
            {
                founderName = founder.DisplayName;
            }

            StringBuilder factionInfo = new StringBuilder(faction.PublicInformation);
            // Public info is wrapped to 750 pixels in the table's normal row font, so it stays
            // narrow inside the tooltip.
            factionInfo.Autowrap(750f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, Table.Style.RowFontNormal.Font, Table.Style.RowFontNormal.Size);

            // Format arguments are {0} name, {1} founder, {2} member count, {3} status name and
            // {4} wrapped public info. The same tooltip is used for the tag and name cells.
            string toolTip = String.Format(MyTexts.GetString(MyMedievalTexts.ScreenFaction_FactionTable_FactionToolTip),
                faction.FactionName,
                founderName,
                faction.Members.Count,
                statusDisplayName,
                factionInfo.ToString());

            // Row
            MyGuiControlTable.Row row = new MyGuiControlTable.Row(faction);

            // Tag Cell
            StringBuilder tagText = new StringBuilder(faction.FactionTag);

            // Faction Cell
            StringBuilder nameText = new StringBuilder(faction.FactionName);
            // Column 0 shows a red " !" with the alert tooltip when the player's side has an
            // alert. Otherwise an empty cell keeps each row at three cells.
            if (alert)
            {
                row.AddCell(new MyGuiControlTable.Cell(
                    new StringBuilder(" !"),
                    null,
                    MyTexts.GetString(MyMedievalTexts.ScreenFaction_HouseList_DiplomaticAlert_Tooltip),
                    Color.Red,
                    null,
                    MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
            }
            else
            {
                row.AddCell(new MyGuiControlTable.Cell(new StringBuilder(), null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
            }
            // The text object is also the cell's UserData, which the comparers read. Both cells
            // use the status color.
            row.AddCell(new MyGuiControlTable.Cell(tagText, tagText, toolTip, statusColor, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
            row.AddCell(new MyGuiControlTable.Cell(nameText, nameText, toolTip, statusColor, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));

            return row;
        }
        /// <summary>
        /// Completing the edit screen calls OnFactionEditCompleted, which caches the settings and
        /// requests creation.
        /// </summary>
        private void OnCreateHouseClicked(MyGuiControlImageButton obj)
        {
            MyHouseEditScreen editScreen = new MyHouseEditScreen();
            editScreen.OnFactionEditCompleted += OnFactionEditCompleted;
            MyGuiSandbox.AddScreen(editScreen);
        }

        /// <summary>
        /// The button is enabled only for a player without a faction. The tooltip switches to the
        /// disabled-reason text, and it stays visible while the button is disabled.
        /// </summary>
        private void UpdateFoundButton()
        {
            bool isInFaction = (MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId) != null);
            m_foundNewFactionButton.Enabled = !isInFaction;
            m_foundNewFactionButton.SetToolTip(isInFaction ? MyMedievalTexts.ScreenFaction_CreateDisabled_Tooltip : 
                                                  MyMedievalTexts.ScreenFaction_Create_Tooltip, showTooltipWhenDisabled: true);
        }
    }
}
