/*
 * Shows one faction (house) in a single-column table, with each rank as a header row followed by
 * the members who hold it, then an optional add-rank row, then any applicants. Each row's UserData
 * tells what it is: a MyFaction.Rank, a long player identity, or null for the add-rank and
 * applicants headers. Selecting a row rewires two shared action buttons (left and right) to rank,
 * member or applicant actions, but only when the local player's rank grants the needed permission.
 * Actions go to MyFaction after a confirmation or selection dialog, and the result events from
 * MyFaction and MyFactionManager refresh the table or show an error box. When no faction is shown
 * and the local player has none, a header and a create button start the faction-creation flow.
 */
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Faction
{
	/// <summary>
	/// A book page listing the ranks, members and applicants of DisplayedFaction; it keeps faction
	/// event subscriptions only between OnPageOpened and OnPageClosed.
	/// </summary>
	public class MyHouseMembersAndRanksPage : MyBookPage
	{
		/// <summary>
		/// The faction currently shown, or null; it changes only through DisplayFaction, which also
		/// rebuilds the table and resets the buttons.
		/// </summary>
		public MyFaction DisplayedFaction { get; private set; }

		/// <summary>
		/// Rows hold rank headers, member and applicant rows, the add-rank row and the applicants
		/// header, told apart by their UserData.
		/// </summary>
		protected MyGuiControlTable m_tableMembers;

		private MyGuiControlTable.StyleDefinition m_tableStyle;

		private MyGuiControlImageButton m_buttonLeft;
		private MyGuiControlImageButton m_buttonRight;
		
		private MyGuiControlImageButton m_buttonAddRank;

		/// <summary>
		/// The add-rank row from the latest RefreshMemberList; it is compared by reference in the
		/// selection and double-click handlers to spot a click on it.
		/// </summary>
		private MyGuiControlTable.Row m_addRankRow;

		private MyGuiControlLabel m_notInFactionHeader;

		private MyGuiControlImageButton m_buttonCreate;

		/// <summary>
		/// Values from the house edit screen, kept until the creation result arrives so
		/// MyFactionManager_OnFactionCreated can apply them to the new faction.
		/// </summary>
		private string m_cachedPublicInfo;
		private string m_cachedPrivateInfo;
		private bool m_cachedAcceptMembers;
		private bool m_cachedAutoAcceptMembers;

		/// <summary>
		/// Every button starts hidden; the left and right buttons get no click handler here,
		/// because OnMembersTableItemSelected attaches one for each selection.
		/// </summary>
		public MyHouseMembersAndRanksPage() : base(true)
		{
			if (MyGuiSkinManager.Skin != null)
				m_tableStyle = MyGuiSkinManager.Skin.DefaultTable;

			// A single column; rank, member and applicant rows are set apart by cell text and font
			// styles, not by extra columns.
			m_tableMembers = new MyGuiControlTable()
			{
				Position = Vector2.Zero,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				VisibleRowsCount = 12,
				ColumnsCount = 1
			};
			m_tableMembers.SetColumnName(0, MyTexts.Get(MyMedievalTexts.ScreenFaction_Members));
			Controls.Add(m_tableMembers);
			m_tableMembers.SetCustomColumnWidths(new float[] { 1f });
			// Single selection decides which actions the two shared buttons offer, and a double
			// click runs the default action for the row.
			m_tableMembers.ItemSelected += OnMembersTableItemSelected;
			m_tableMembers.ItemDoubleClicked += OnMembersTableItemDoubleClicked;
			m_tableMembers.ApplyStyle(MyStringId.GetOrCompute("FactionMembersTable"));

			// Left
			m_buttonLeft = new MyGuiControlImageButton("Button", new Vector2(-0.005f, Size.Y / 2), originAlign: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM, highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
			// The left, add-rank and right buttons share a bottom position; the selection handler
			// never shows add-rank together with left or right, so they never appear at once.
			m_buttonLeft.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonLeft.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_buttonLeft.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_AcceptJoinRequest);
			m_buttonLeft.Visible = false;
			Controls.Add(m_buttonLeft);

			// Add rank
			m_buttonAddRank = new MyGuiControlImageButton("Button", new Vector2(0f, Size.Y / 2), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM, highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
			m_buttonAddRank.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonAddRank.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_buttonAddRank.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Ranks_AddRank_Button);
			m_buttonAddRank.Visible = false;
			m_buttonAddRank.ButtonClicked += OnAddRankButtonClicked;
			Controls.Add(m_buttonAddRank);

			// Right
			m_buttonRight = new MyGuiControlImageButton("Button", new Vector2(0.005f, Size.Y / 2), originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
			m_buttonRight.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonRight.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_buttonRight.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_DenyJoinRequest);
			m_buttonRight.Visible = false;
			Controls.Add(m_buttonRight);

			m_notInFactionHeader = new MyGuiControlLabel()
			{
				Position = new Vector2(0, -0.01f),
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM
			};
			m_notInFactionHeader.ApplyStyle(MyStringId.GetOrCompute("HouseHeaderLabel"));
			m_notInFactionHeader.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_NotInAHouse);
			m_notInFactionHeader.Visible = false;
			Controls.Add(m_notInFactionHeader);

			m_buttonCreate = new MyGuiControlImageButton("Button", new Vector2(0, 0.01f), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP, highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
			m_buttonCreate.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonCreate.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_buttonCreate.ButtonClicked += OnEditClicked;
			m_buttonCreate.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Create);
			m_buttonCreate.Visible = false;
			Controls.Add(m_buttonCreate);
		}

		/// <summary>
		/// Lays the table out below the title and anchors the buttons to the bottom edge; Size.Y /
		/// 2 is the bottom when the page origin is at its center.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			// The table starts 0.01 below the title label's lower edge.
			m_tableMembers.Position = new Vector2(0, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);
			m_tableMembers.Size = Size;

			// The left button is right-aligned at -0.01 and the right button left-aligned at
			// +0.01, leaving a 0.02 gap centered between them.
			m_buttonLeft.Position = new Vector2(-0.01f, Size.Y / 2);
			m_buttonRight.Position = new Vector2(0.01f, Size.Y / 2);
			m_buttonAddRank.Position = new Vector2(0, Size.Y / 2);
			m_notInFactionHeader.Size = new Vector2(Size.X, 0.03f);
		}

		/// <summary>
		/// Sizes the table, fills it, subscribes to the faction result events, then forces a full
		/// redisplay of the current faction.
		/// </summary>
		public override void OnPageOpened()
		{
			base.OnPageOpened();

			// Space left after the title, a 0.01 margin and 0.04 for the buttons; for example
			// Size.Y 0.8 and title 0.05 give 0.7, which with RowHeight 0.03 truncates to 23 rows.
			float height = Size.Y - m_titleLabel.Size.Y - 0.01f - 0.04f;

			m_tableMembers.VisibleRowsCount = (int)(height / m_tableMembers.RowHeight);

			RefreshMemberList();
			m_tableMembers.SortByColumn(1);

			// These are static events, so each handler keeps this page reachable from them;
			// OnPageClosed must remove exactly the same set, or a closed page keeps reacting to
			// faction changes.
			MyFactionManager.OnFactionDeleted += MyFactionManager_OnFactionDeleted;
			MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
			MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
			MyFaction.OnKickMember += MyFaction_OnKickMember;
			MyFaction.OnSetMemberRank += MyFaction_OnSetMemberRank;
			MyFaction.OnAddRank += MyFaction_OnAddRank;
			MyFaction.OnRemoveRank += MyFaction_OnRemoveRank;
			MyFaction.OnEditRank += MyFaction_OnEditRank;

			// Passing true forces a rebuild even when DisplayedFaction is unchanged, so a reopened
			// page shows current data; DisplayFaction also resets the row count computed above.
			DisplayFaction(DisplayedFaction, true);
		}

		/// <summary>
		/// Removes the eight handlers added in OnPageOpened, one for one.
		/// </summary>
		public override void OnPageClosed()
		{
			base.OnPageClosed();

			MyFactionManager.OnFactionDeleted -= MyFactionManager_OnFactionDeleted;
			MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
			MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
			MyFaction.OnKickMember -= MyFaction_OnKickMember;
			MyFaction.OnSetMemberRank -= MyFaction_OnSetMemberRank;
			MyFaction.OnAddRank -= MyFaction_OnAddRank;
			MyFaction.OnRemoveRank -= MyFaction_OnRemoveRank;
			MyFaction.OnEditRank -= MyFaction_OnEditRank;
		}

		public void DisplayFaction(MyFaction faction)
		{
			DisplayFaction(faction, false);
		}

		/// <summary>
		/// Rebuilds the page for a faction; without forceRefresh, showing the same faction again
		/// does nothing, so callers that know the faction changed pass true.
		/// </summary>
		public void DisplayFaction(MyFaction faction, bool forceRefresh)
		{
			// Reference comparison: passing the same MyFaction instance again is a no-op unless
			// forced.
			if (DisplayedFaction == faction && !forceRefresh)
				return;

			DisplayedFaction = faction;

			SetTitle(DisplayedFaction != null ? DisplayedFaction.FactionName : string.Empty);

			// Row count after the title, a 0.016 margin, the add-rank button height, a 0.02 margin
			// and one extra row height; for example Size.Y 0.8, title 0.05, button 0.04 and
			// RowHeight 0.03 leave 0.644, which truncates to 21 rows.
			m_tableMembers.VisibleRowsCount = (int)((Size.Y - m_titleLabel.Size.Y - 0.016f - m_buttonAddRank.Size.Y - 0.02f - m_tableMembers.RowHeight) / m_tableMembers.RowHeight);

			m_tableMembers.Clear();
			m_tableMembers.Visible = DisplayedFaction != null;
			m_buttonAddRank.Visible = false;
			m_buttonLeft.Visible = false;
			m_buttonRight.Visible = false;

			// With no faction the table is already cleared and hidden and all action buttons are
			// off; the page then either stays empty or offers creation.
			if (DisplayedFaction == null)
			{
				// The header and create button appear only when the local player belongs to no
				// faction; if they do belong to one but it is not shown, the page stays blank.
				MyFaction playerFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
				m_notInFactionHeader.Visible = DisplayedFaction == null && playerFaction == null;
				m_buttonCreate.Visible = DisplayedFaction == null && playerFaction == null;
				return;
			}
			else
			{
				m_notInFactionHeader.Visible = false;
				m_buttonCreate.Visible = false;
			}

			// Only reached with a non-null faction, after the create controls have been hidden.
			RefreshMemberList();
		}

		/// <summary>
		/// Clears the table and refills it in rank order: a header row per rank with the members
		/// who hold it, then an add-rank row when the local player may manage ranks, then an
		/// applicants section when there are applicants.
		/// </summary>
		private void RefreshMemberList()
		{
			m_tableMembers.Clear();
			m_tableMembers.ScrollToTop();

			if (DisplayedFaction == null)
				return;

			// Ranks are listed in DisplayedFaction.Ranks order, and that same order gives the
			// indices used by the promote dialog.
			foreach (MyFaction.Rank rank in DisplayedFaction.Ranks)
			{
				string rankName = string.Format("[{0}]", rank.Title);
				// The Rank object itself is the row's UserData, which is how the selection and
				// edit handlers find the rank behind a header row.
				MyGuiControlTable.Row rankRow = new MyGuiControlTable.Row(rank);
				MyGuiControlTable.Cell rankNameCell = new MyGuiControlTable.Cell(rankName, userData: null, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
				MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("FactionMembersTable_RankNormal"), out rankNameCell.FontStyleNormal);
				MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("FactionMembersTable_RankHighlight"), out rankNameCell.FontStyleHighlight);
				rankRow.AddCell(rankNameCell);
				m_tableMembers.Add(rankRow);

				// Every member is tested against every rank, so a member whose rank matches none
				// of the listed ranks gets no row.
				foreach (var member in DisplayedFaction.Members)
				{
					if (DisplayedFaction.GetMemberRank(member.Key) == rank)
						AddRow(member.Key);
				}
			}

			// Only players whose rank has ManageRanks see the add-rank entry; a local player with
			// no rank in this faction gets null and no entry.
			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);
			if (localMembersRank != null && localMembersRank.HasPermission(FactionPermission.ManageRanks))
			{
				// Null UserData makes the selection handler hide the left and right buttons, while
				// the reference kept in m_addRankRow shows the add-rank button.
				m_addRankRow = new MyGuiControlTable.Row(null);
				MyGuiControlTable.Cell addRankCell = new MyGuiControlTable.Cell(MyTexts.GetString(MyMedievalTexts.ScreenFaction_Ranks_AddRank_ListEntry), userData: null, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
				MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("FactionMembersTable_RankNormal"), out addRankCell.FontStyleNormal);
				MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("FactionMembersTable_RankHighlight"), out addRankCell.FontStyleHighlight);

				m_addRankRow.AddCell(addRankCell);

				m_tableMembers.Add(m_addRankRow);
			}

			// The applicants header also has null UserData, so selecting it hides every action
			// button.
			if (DisplayedFaction.Applicants.Count > 0)
			{
				string applicantsName = string.Format("[{0}]", MyTexts.GetString(MyCommonTexts.Applicant));
				// This header gets no rank font styles, unlike the rank header rows.
				MyGuiControlTable.Row applicantsRow = new MyGuiControlTable.Row(null);
				applicantsRow.AddCell(new MyGuiControlTable.Cell(applicantsName, userData: null, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
				m_tableMembers.Add(applicantsRow);

				foreach (var member in DisplayedFaction.Applicants)
				{
					AddRow(member);
				}
			}
		}

		/// <summary>
		/// Appends one indented row for a member or applicant, keyed by the player identity id
		/// stored as a long in UserData.
		/// </summary>
		private void AddRow(long playerId)
		{
			if (DisplayedFaction == null)
				return;
			if (m_tableMembers == null)
				return;
			// The selection handler later unboxes this UserData with a long cast, so it must stay
			// a long.
			MyGuiControlTable.Row memberRow = new MyGuiControlTable.Row(playerId);
			MyIdentity identity = MyIdentities.Static.GetIdentity(playerId);
			if (identity != null)
			{
				// The four leading spaces indent names beneath their rank or applicants header in
				// the right-aligned column.
				memberRow.AddCell(new MyGuiControlTable.Cell("    " + identity.DisplayName, userData: null, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
			}
			else
			{
				memberRow.AddCell(new MyGuiControlTable.Cell("    Unknown member", userData: null, align: MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP));
			}
			m_tableMembers.Add(memberRow);
		}

		/// <summary>
		/// Rewires the two shared buttons for the selected row: a rank row gives edit and remove, a
		/// member row gives kick and promote, and an applicant row gives accept and deny, each side
		/// shown only when the local rank (or admin mode, for promote) allows it.
		/// </summary>
		private void OnMembersTableItemSelected(MyGuiControlTable membersTable, MyGuiControlTable.EventArgs eventArgs)
		{
			MyGuiControlTable.Row row = membersTable.GetRow(eventArgs.RowIndex);

			// Every handler either button might carry is removed first, so a button never runs the
			// action of an earlier selection; removing a handler that is not attached leaves the
			// event unchanged.
			m_buttonLeft.ButtonClicked -= OnKickMemberClicked;
			m_buttonLeft.ButtonClicked -= OnAcceptApplicantClicked;
			m_buttonLeft.ButtonClicked -= OnEditRankClicked;
			m_buttonRight.ButtonClicked -= OnPromoteMemberClicked;
			m_buttonRight.ButtonClicked -= OnRejectApplicantClicked;
			m_buttonRight.ButtonClicked -= OnRemoveRankClicked;

			// The add-rank button is shown only for the add-rank row and hidden for every other
			// selection.
			m_buttonAddRank.Visible = row == m_addRankRow;

			// Null rows, headers without UserData (add-rank and applicants) and an empty page all
			// hide both buttons.
			if (row == null || row.UserData == null || DisplayedFaction == null)
			{
				m_buttonLeft.Visible = false;
				m_buttonRight.Visible = false;
				return;
			}

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);
			// A non-rank UserData is assumed to be the long player id set by AddRow.
			MyFaction.Rank tableRankEntry = row.UserData as MyFaction.Rank;
			if (tableRankEntry != null)
			{
				if (localMembersRank != null && localMembersRank.HasPermission(FactionPermission.ManageRanks))
				{
					m_buttonLeft.Visible = true;
					m_buttonRight.Visible = true;

					// Edit rank button
					m_buttonLeft.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Ranks_EditRank_Button);
					m_buttonLeft.ButtonClicked += OnEditRankClicked;
					m_buttonLeft.UserData = tableRankEntry;

					// Remove rank button
					m_buttonRight.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Ranks_RemoveRanks_Button);
					m_buttonRight.ButtonClicked += OnRemoveRankClicked;
					m_buttonRight.UserData = tableRankEntry;
				}
				else
				{
					m_buttonLeft.Visible = false;
					m_buttonRight.Visible = false;
				}
			}
			else
			{
				// A player who is neither a member nor an applicant, for example after a change
				// that has not yet refreshed the table, gets no buttons.
				long playerId = (long)row.UserData;

				if (DisplayedFaction.IsMember(playerId))
				{
					if (localMembersRank != null && localMembersRank.HasPermission(FactionPermission.Kick))
					{
						m_buttonLeft.Visible = true;
						m_buttonLeft.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Kick);
						m_buttonLeft.ButtonClicked += OnKickMemberClicked;
						m_buttonLeft.UserData = playerId;
					}
					else
					{
						m_buttonLeft.Visible = false;
					}

					// Admin mode shows promote even when the local player has no rank in this
					// faction.
					if ((localMembersRank != null && localMembersRank.HasPermission(FactionPermission.PromoteDemote)) || MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId))
					{
						m_buttonRight.Visible = true;
						m_buttonRight.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Promote);
						m_buttonRight.ButtonClicked += OnPromoteMemberClicked;
						m_buttonRight.UserData = playerId;
					}
					else
					{
						m_buttonRight.Visible = false;
					}
				}
				else if (DisplayedFaction.IsApplicant(playerId))
				{
					if (localMembersRank != null && localMembersRank.HasPermission(FactionPermission.AcceptDeny))
					{
						m_buttonLeft.Visible = true;
						m_buttonRight.Visible = true;

						m_buttonLeft.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_AcceptJoinRequest);
						m_buttonLeft.ButtonClicked += OnAcceptApplicantClicked;
						m_buttonLeft.UserData = playerId;

						m_buttonRight.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_DenyJoinRequest);
						m_buttonRight.ButtonClicked += OnRejectApplicantClicked;
						m_buttonRight.UserData = playerId;
					}
					else
					{
						m_buttonLeft.Visible = false;
						m_buttonRight.Visible = false;
					}
				}
				else
				{
					m_buttonLeft.Visible = false;
					m_buttonRight.Visible = false;
				}
			}
		}

		/// <summary>
		/// Runs the default action for a row: the add-rank row opens the new-rank dialog, a rank
		/// row opens rank editing and any other row with UserData opens the promote dialog.
		/// </summary>
		private void OnMembersTableItemDoubleClicked(MyGuiControlTable membersTable, MyGuiControlTable.EventArgs eventArgs)
		{
			MyGuiControlTable.Row row = membersTable.GetRow(eventArgs.RowIndex);

			// Checked before the UserData test because the add-rank row has null UserData.
			if (row == m_addRankRow)
			{
				OnAddRankButtonClicked(m_buttonAddRank);
				return;
			}

			if (row == null || row.UserData == null)
				return;

			// Promote reads the player id from m_buttonRight.UserData, which the selection handler
			// set for this row; the promote handler repeats its own permission checks, so the
			// shortcut grants no extra rights.
			if (row.UserData is MyFaction.Rank)
				OnEditRankClicked(m_buttonLeft);
			else
				OnPromoteMemberClicked(m_buttonRight);
		}

		/// <summary>
		/// Opens the house edit screen only when no faction is shown and the local player belongs
		/// to none.
		/// </summary>
		private void OnEditClicked(MyGuiControlImageButton obj)
		{
			if (DisplayedFaction == null)
			{
				if (MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId) == null)
				{
					MyHouseEditScreen screen = new MyHouseEditScreen();
					screen.OnFactionEditCompleted += OnFactionEditCompleted;
					MyGuiSandbox.AddScreen(screen);
				}
			}
		}

		/// <summary>
		/// Called when the edit screen finishes; it stores the extra settings and requests creation
		/// with only the tag and name, leaving the stored settings for the creation event.
		/// </summary>
		void OnFactionEditCompleted(string tag, string name, string publicInfo, string privateInfo, bool acceptsMembers, bool autoAcceptMembers)
		{
			if (DisplayedFaction == null)
			{
				MyFactionManager factionManager = MyFactionManager.Instance;
				if (factionManager == null)
					return;

				// Stored before the request so the created handler can read them if the event is
				// raised during RequestCreateFaction.
				m_cachedPublicInfo = publicInfo;
				m_cachedPrivateInfo = privateInfo;
				m_cachedAcceptMembers = acceptsMembers;
				m_cachedAutoAcceptMembers = autoAcceptMembers;

				// The handler is attached only around the request call, so this page sees only
				// creation events raised during RequestCreateFaction itself.
				MyFactionManager.OnFactionCreated += MyFactionManager_OnFactionCreated;
				factionManager.RequestCreateFaction(MySession.Static.LocalIdentityId, tag, name);
				MyFactionManager.OnFactionCreated -= MyFactionManager_OnFactionCreated;
			}
		}

		/// <summary>
		/// Applies the cached settings to a newly created faction and shows it, with the local
		/// identity as the acting player.
		/// </summary>
		private void MyFactionManager_OnFactionCreated(MyFactionManager factionManager, long creatingPlayerId, MyFactionManager.FactionCreationResult result, MyFaction createdFaction)
		{
			// A failed creation, or one whose leader is another player, is ignored and the cached
			// values stay untouched.
			if (result == MyFactionManager.FactionCreationResult.Ok && createdFaction.FactionLeaderId == MySession.Static.LocalIdentityId)
			{
				createdFaction.SetPublicInformation(MySession.Static.LocalIdentityId, m_cachedPublicInfo);
				createdFaction.SetPrivateInformation(MySession.Static.LocalIdentityId, m_cachedPrivateInfo);
				createdFaction.SetAcceptsMembers(MySession.Static.LocalIdentityId, m_cachedAcceptMembers);
				createdFaction.SetAutoAcceptMembers(MySession.Static.LocalIdentityId, m_cachedAutoAcceptMembers);
				DisplayFaction(createdFaction, true);
			}
		}

		/// <summary>
		/// Kicks the member whose id is on the clicked button after a Yes confirmation; the
		/// permission is checked again here because the rank may have changed since the row was
		/// selected.
		/// </summary>
		private void OnKickMemberClicked(MyGuiControlImageButton clickedButton)
		{
			if (DisplayedFaction == null)
				return;

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.Kick))
				return;

			// The id is read before the dialog opens, so a later reselection that changes the
			// button's UserData does not change which member is kicked.
			long playerId = (long)clickedButton.UserData;
			ShowConfirmBox(MyMedievalTexts.ScreenFaction_ConfirmKickMember, () =>
			{
				DisplayedFaction.KickMember(MySession.Static.LocalIdentityId, playerId);
			});
		}

		/// <summary>
		/// Opens a list of the faction's ranks with the member's current rank preselected, and sets
		/// the chosen rank when the dialog returns; admin mode skips the permission check.
		/// </summary>
		private void OnPromoteMemberClicked(MyGuiControlImageButton clickedButton)
		{
			if (DisplayedFaction == null)
				return;

			// The permission check runs only outside admin mode, matching the button's visibility
			// rule.
			if (!MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId))
			{
				MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

				if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.PromoteDemote))
					return;
			}

			long playerId = (long)clickedButton.UserData;

			// Promoting yourself is refused locally by passing a CannotPromoteSelf result straight
			// to the result handler, which shows the same error box a server result would; the -1
			// rank index there is never read.
			if (playerId == MySession.Static.LocalIdentityId && !MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId))
			{
				MyFaction_OnSetMemberRank(DisplayedFaction, MyFaction.SetMemberRankResult.CannotPromoteSelf, playerId, -1);
				return;
			}

			// The dialog should behave like a selection list (and show the ranks in order).
			MyFaction.Rank originalRank = DisplayedFaction.GetMemberRank(playerId);
			// Stays 0 when the member's rank is not in the list, so the first rank is preselected.
			long selectedEntryIndex = 0;

			// The entry id is the position in Ranks; with ranks Lord, Knight, Peasant and a Knight
			// member, the entries are 0, 1, 2 and 1 is preselected.
			var entryList = new List<Tuple<long, string, string>>(DisplayedFaction.Ranks.Count);
			long entryIndex = 0;
			foreach (MyFaction.Rank rank in DisplayedFaction.Ranks)
			{
				if (rank == originalRank)
					selectedEntryIndex = entryIndex;

				entryList.Add(new Tuple<long, string, string>(entryIndex++, rank.Title, null));
			}

			var newScreen = new MySelectionDialog(entryList)
			{
				SelectedValue = selectedEntryIndex
			};
			// The chosen entry id is cast back to int and used as the rank index, which holds only
			// while Ranks keeps the order it had when the list was built.
			newScreen.ResultCallback += (result) =>
			{
				DisplayedFaction.SetMemberRank(MySession.Static.LocalIdentityId, playerId, (int)result);
			};
			MyGuiSandbox.AddScreen(newScreen);
		}

		private void OnAcceptApplicantClicked(MyGuiControlImageButton clickedButton)
		{
			if (DisplayedFaction == null)
				return;

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.AcceptDeny))
				return;

			long playerId = (long)clickedButton.UserData;

			ShowConfirmBox(MyMedievalTexts.ScreenFaction_ConfirmAcceptingMember, () =>
			{
				DisplayedFaction.ProcessApplication(MySession.Static.LocalIdentityId, playerId, true);
			});
		}

		private void OnRejectApplicantClicked(MyGuiControlImageButton clickedButton)
		{
			if (DisplayedFaction == null)
				return;

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.AcceptDeny))
				return;

			long playerId = (long)clickedButton.UserData;

			ShowConfirmBox(MyMedievalTexts.ScreenFaction_ConfirmRejectMember, () =>
			{
				DisplayedFaction.ProcessApplication(MySession.Static.LocalIdentityId, playerId, false);
			});
		}

		/// <summary>
		/// Opens the rank editor for the rank of the selected row; it reads the table selection
		/// rather than the button's UserData.
		/// </summary>
		private void OnEditRankClicked(MyGuiControlImageButton obj)
		{
			if(DisplayedFaction == null || m_tableMembers == null || m_tableMembers.SelectedRow == null)
				return;

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.ManageRanks))
				return;

			MyFaction.Rank selectedRank = m_tableMembers.SelectedRow.UserData as MyFaction.Rank;
			if (selectedRank == null)
				return;

			// The editor gets the rank's current index, title and permissions and reports back
			// through newScreen_OnRankEdited.
			MyHouseRankEditScreen newScreen = new MyHouseRankEditScreen(DisplayedFaction.GetRankIndex(selectedRank), selectedRank.Title, selectedRank.Permissions);
			newScreen.OnRankEdited += newScreen_OnRankEdited;
			MyGuiSandbox.AddScreen(newScreen);
		}

		/// <summary>
		/// Index -1 comes from OnAddRankButtonClicked and means a new rank; any other index edits
		/// that rank, with results arriving through MyFaction_OnAddRank or MyFaction_OnEditRank.
		/// </summary>
		private void newScreen_OnRankEdited(int rankIndex, string newName, FactionPermission permissions)
		{
			if (rankIndex == -1)
				DisplayedFaction.AddRank(MySession.Static.LocalIdentityId, newName, permissions);
			else
				DisplayedFaction.EditRank(MySession.Static.LocalIdentityId, rankIndex, newName, permissions);
		}

		/// <summary>
		/// Removes the selected rank after a Yes confirmation; results arrive through
		/// MyFaction_OnRemoveRank.
		/// </summary>
		private void OnRemoveRankClicked(MyGuiControlImageButton obj)
		{
			if (DisplayedFaction == null || m_tableMembers == null || m_tableMembers.SelectedRow == null)
				return;

			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.ManageRanks))
				return;

			MyFaction.Rank selectedRank = m_tableMembers.SelectedRow.UserData as MyFaction.Rank;
			if (selectedRank == null)
				return;

			// The index is taken before the confirmation dialog, so the removal uses the rank's
			// position at click time.
			int rankIndex = DisplayedFaction.GetRankIndex(selectedRank);

			ShowConfirmBox(MyMedievalTexts.ScreenFaction_Ranks_Delete_Dialog, () =>
			{
				DisplayedFaction.RemoveRank(MySession.Static.LocalIdentityId, rankIndex);
			});
		}

		/// <summary>
		/// Opens an empty rank editor with index -1 and no permissions, which
		/// newScreen_OnRankEdited treats as adding a rank.
		/// </summary>
		private void OnAddRankButtonClicked(MyGuiControlImageButton obj)
		{
			MyFaction.Rank localMembersRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);

			if (localMembersRank == null || !localMembersRank.HasPermission(FactionPermission.ManageRanks))
				return;

			MyHouseRankEditScreen newScreen = new MyHouseRankEditScreen(-1, string.Empty, FactionPermission.None);
			newScreen.OnRankEdited += newScreen_OnRankEdited;
			MyGuiSandbox.AddScreen(newScreen);
		}

		/// <summary>
		/// Only a successful leave from the shown faction refreshes the table; failures are ignored
		/// here.
		/// </summary>
		private void MyFaction_OnLeaveFaction(MyFaction faction, MyFaction.LeaveFactionResult result, long memberId)
		{
			if (faction != DisplayedFaction)
				return;

			if(result != MyFaction.LeaveFactionResult.Ok)
				return;
			
			RefreshMemberList();
		}

		/// <summary>
		/// Refreshes after an accept or reject of the shown faction and shows an error box for the
		/// failure results listed.
		/// </summary>
		private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, MyFaction.ProcessApplicationResult result, long applicantId)
		{
			if (DisplayedFaction != appliedFaction)
				return;

			switch (result)
			{
				case MyFaction.ProcessApplicationResult.Accepted:
				case MyFaction.ProcessApplicationResult.Rejected:
					RefreshMemberList();
					break;

				case MyFaction.ProcessApplicationResult.AdminNotAMember:
				case MyFaction.ProcessApplicationResult.NoPermission:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_ProcessNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.ProcessApplicationResult.AlreadyAcceptedElsewhere:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_ProcessAlreadyAcceptedElsewhere_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				// Besides the error box, the page is fully redisplayed, which also hides the
				// buttons still pointing at the former applicant.
				case MyFaction.ProcessApplicationResult.NotAnApplicant:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_ProcessNotAnApplicant_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					DisplayFaction(DisplayedFaction, true);
					break;
			}
		}

		/// <summary>
		/// When the shown faction is deleted, the page falls back to its no-faction state, which
		/// offers creation if the local player now belongs to none.
		/// </summary>
		private void MyFactionManager_OnFactionDeleted(MyFactionManager factionManager, long factionId)
		{
			if (DisplayedFaction == null)
				return;

			if (factionId == DisplayedFaction.FactionId)
			{
				DisplayFaction(null);
			}
		}

		/// <summary>
		/// On success the whole page is redisplayed, which also hides the action buttons; each
		/// failure result maps to its own error box.
		/// </summary>
		private void MyFaction_OnSetMemberRank(MyFaction faction, MyFaction.SetMemberRankResult result, long memberId, int rankIndex)
		{
			if (DisplayedFaction != faction)
				return;

			// Results not listed in the switch produce no feedback.
			switch (result)
			{
				case MyFaction.SetMemberRankResult.Ok:
					DisplayFaction(DisplayedFaction, true);
					break;

				case MyFaction.SetMemberRankResult.AdminNotAMember:
				case MyFaction.SetMemberRankResult.NoPermission:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.SetMemberRankResult.CannotPromoteSelf:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankCannotPromoteSelf_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.SetMemberRankResult.NotAMember:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankNotAMember_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.SetMemberRankResult.TargetRankInvalid:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankTargetRankInvalid_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.SetMemberRankResult.TargetRankTooHigh:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankTargetRankTooHigh_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.SetMemberRankResult.TooHighRank:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_SetRankTooHighRank_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Refreshes the table after a successful rank edit and shows an error box for each failure
		/// result listed.
		/// </summary>
		private void MyFaction_OnEditRank(MyFaction faction, MyFaction.EditRankResult result, int rankIndex)
		{
			if (faction != DisplayedFaction)
				return;

			switch (result)
			{
				case MyFaction.EditRankResult.Ok:
					RefreshMemberList();
					break;

				case MyFaction.EditRankResult.AdminNotAMember:
				case MyFaction.EditRankResult.NoPermission:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_EditNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.EditRankResult.DuplicateName:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_EditDuplicateName_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.EditRankResult.RankTooHigh:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_EditRankTooHigh_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.EditRankResult.InvalidPermissions:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_EditInvalidPermissions, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.EditRankResult.InvalidRank:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_EditInvalidRank, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Refreshes the table after a successful rank removal; failures such as a rank that still
		/// has members each show their own error box.
		/// </summary>
		private void MyFaction_OnRemoveRank(MyFaction faction, MyFaction.RemoveRankResult result, int rankIndex)
		{
			if (faction != DisplayedFaction)
				return;

			switch (result)
			{
				case MyFaction.RemoveRankResult.Ok:
					RefreshMemberList();
					break;

				case MyFaction.RemoveRankResult.AdminNotAMember:
				case MyFaction.RemoveRankResult.NoPermission:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.RemoveRankResult.CannotDeleteMaster:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveCannotDeleteMaster_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.RemoveRankResult.CannotDeleteMember:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveCannotDeleteMember_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.RemoveRankResult.InvalidRankIndex:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveInvalidRankIndex_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.RemoveRankResult.RankHasMembers:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveRankHasMembers_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.RemoveRankResult.RankTooHigh:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_RemoveRankTooHigh_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Refreshes the table after a rank is added to the shown faction and shows an error box
		/// for each failure result listed.
		/// </summary>
		private void MyFaction_OnAddRank(MyFaction faction, MyFaction.AddRankResult result, int rankIndex)
		{
			if (faction != DisplayedFaction)
				return;

			switch (result)
			{
				case MyFaction.AddRankResult.Ok:
					RefreshMemberList();
					break;

				case MyFaction.AddRankResult.AdminNotAMember:
				case MyFaction.AddRankResult.NoPermission:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_AddNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.AddRankResult.DuplicateName:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_AddDuplicateName_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.AddRankResult.InvalidPermissions:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_AddInvalidPermissions, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Refreshes the table after a successful kick; NoPermission and NotAMember share one error
		/// message.
		/// </summary>
		private void MyFaction_OnKickMember(MyFaction faction, MyFaction.KickMemberResult result, long memberId)
		{
			switch (result)
			{
				case MyFaction.KickMemberResult.Ok:
					RefreshMemberList();
					break;

				case MyFaction.KickMemberResult.NoPermission:
				case MyFaction.KickMemberResult.NotAMember:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_KickNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.KickMemberResult.CannotKickSelf:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_KickCannotKickSelf_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;

				case MyFaction.KickMemberResult.TooHighRank:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Ranks_KickTooHighRank_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Shows a Yes/No box and runs the callback only on Yes; a null callback is skipped.
		/// </summary>
		private void ShowConfirmBox(MyStringId text, Action callback)
		{
			MyMessageBox.Show(text, MyCommonTexts.MessageBoxCaptionPleaseConfirm, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, callback: (result) =>
			{
				if (result == MyDialogResult.Yes)
					callback?.Invoke();
			});
		}
	}
}
