/*
 * Builds the house (faction) overview page of an in-game book. It shows a banner, the leader and
 * member count, public and private information, and buttons to join, leave, edit or create a
 * house. The constructor creates every control hidden. It also builds the members and diplomacy
 * pages and hooks their DisplayFaction methods to a private event, so each DisplayFaction call
 * here reaches them too. OnSizeChanged stacks the controls downward from the title label, and
 * DisplayFaction sets their text and visibility from the shown faction and the local identity's
 * membership and rank. OnPageOpened subscribes five static faction handlers and OnPageClosed
 * removes the same five, so the two lists must stay paired. Edit-screen results go to
 * OnFactionEditCompleted, which either requests a new house or sends one setter call per changed
 * field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Definitions;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Controls;
using Medieval.GUI.Ingame.Common;
using Sandbox.Game.World;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.Players;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Audio;
using VRage.Game;
using VRageMath;
using VRage.Utils;

namespace Medieval.GUI.Ingame.Faction
{
	public class MyHouseOverviewPage : MyBookPage
	{
		/// <summary>
		/// Created hidden with zero position; DisplayFaction assigns the shown faction's id and
		/// shows it only when a faction is displayed, and OnSizeChanged places it under the title.
		/// </summary>
		private MyGuiControlBanner m_factionBanner;
		/// <summary>
		/// Sized 0.002 taller than the banner (0.102 against 0.1), always moved to the banner's
		/// position, and its visibility is copied from the banner in DisplayFaction.
		/// </summary>
		private MyGuiControlImage m_bannerOverlay;
		private MyGuiControlLabel m_leaderLabel;
		private MyGuiControlLabel m_membersLabel;
		private MyGuiControlLabel m_publicInfoHeader;
		private MyGuiControlMultilineText m_publicInfoMessage;
		private MyGuiControlLabel m_privateInfoHeader;
		private MyGuiControlMultilineText m_privateInfoMessage;
		private MyGuiControlImageButton m_buttonJoinLeave;
		private MyGuiControlImageButton m_buttonEdit;
		private MyGuiControlLabel m_notInFactionHeader;
		private MyGuiControlImageButton m_buttonCreate;
		private MyBookmark m_diplomacyBookmark;
		/// <summary>
		/// Returned as-is by GetBookmarks, in insertion order: overview, members and ranks,
		/// diplomacy.
		/// </summary>
		private List<MyBookmark> m_bookmarks = new List<MyBookmark>();
		/// <summary>
		/// Null means no house is shown; DisplayFaction then hides the faction controls and may
		/// show the not-in-a-house header and create button instead.
		/// </summary>
		public MyFaction DisplayedFaction { get; private set; }
		/// <summary>
		/// Subscribers are the members and diplomacy pages made in the constructor; it is raised at
		/// the start of every DisplayFaction call, including calls that then return early.
		/// </summary>
		private event Action<MyFaction> OnDisplayedFactionChanged;
		
		/// <summary>
		/// These four hold edit-screen values between a create request and the creation handler,
		/// because RequestCreateFaction takes only the tag and the name.
		/// </summary>
		string m_cachedPublicInfo;
		string m_cachedPrivateInfo;
		bool m_cachedAcceptMembers;
		bool m_cachedAutoAcceptMembers;
		public MyHouseOverviewPage(bool managePlayerFaction = false) : base(false)
		{
			// Each skin texture lookup falls back to a built-in constant when the skin has no
			// entry with that name.
			MyGuiCompositeTexture scrollbarThumbTexture;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollbarThumbTexture))
			{
				scrollbarThumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
			}
			MyGuiCompositeTexture scrollbarThumbTextureHighlight;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollbarThumbTextureHighlight))
			{
				scrollbarThumbTextureHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
			}
			MyGuiCompositeTexture scrollbarBackgroundTexture;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
			{
				scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
			}
			m_factionBanner = new MyGuiControlBanner(Vector2.Zero, new Vector2(0.075f, 0.1f), 0L, scaleMultiplier: 1.4f);
			m_factionBanner.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_factionBanner.Visible = false;
			Controls.Add(m_factionBanner);

			m_bannerOverlay = new MyGuiControlImage(Vector2.Zero, new Vector2(0.075f, 0.102f));
			m_bannerOverlay.SetTexture(@"Textures/GUI/Book/Banner_Overlay.png");
			m_bannerOverlay.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_bannerOverlay.Visible = false;
			Controls.Add(m_bannerOverlay);

			// m_titleLabel comes from the base page; it is added here because OnSizeChanged uses
			// its position and size as the anchor for the whole layout.
			Controls.Add(m_titleLabel);

			m_leaderLabel = new MyGuiControlLabel();
			m_leaderLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_leaderLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTextLabel"));
			// Ellipsis works with the width set in OnSizeChanged and DisplayFaction, which makes
			// the label end at the page's right edge.
			m_leaderLabel.AutoEllipsis = true;
			m_leaderLabel.Visible = false;
			Controls.Add(m_leaderLabel);

			m_membersLabel = new MyGuiControlLabel();
			m_membersLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_membersLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTextLabel"));
			m_membersLabel.AutoEllipsis = true;
			m_membersLabel.Visible = false;
			Controls.Add(m_membersLabel);

			m_publicInfoHeader = new MyGuiControlLabel();
			m_publicInfoHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_publicInfoHeader.ApplyStyle(MyStringId.GetOrCompute("HouseHeaderLabel"));
			m_publicInfoHeader.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_PublicInfo);
			m_publicInfoHeader.Visible = false;
			Controls.Add(m_publicInfoHeader);
			
			MyGuiCompositeTexture elementBackground;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out elementBackground))
			{
				elementBackground = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
			}
			// The public and private text boxes are built with identical arguments and styling;
			// only their visibility rules differ in DisplayFaction.
			m_publicInfoMessage = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("HouseInfoText"), null, 0.8f,
				MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
				null, false, false, null, new MyGuiBorderThickness(0.01f));
			m_publicInfoMessage.ApplyFontStyle(MyStringId.GetOrCompute("HouseInfoText"));
			m_publicInfoMessage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_publicInfoMessage.Visible = false;
			// Moves the scrollbar 0.012 down and shortens it by 0.025 relative to the text box.
			m_publicInfoMessage.ScrollbarPositionOffset = new Vector2(0.0f, 0.012f);
			m_publicInfoMessage.ScrollbarSizeChange = new Vector2(0.0f, -0.025f);
			m_publicInfoMessage.ApplyScrollbarStyle(scrollbarThumbTexture, scrollbarThumbTextureHighlight,
				scrollbarBackgroundTexture, new Color(255, 225, 178));
			m_publicInfoMessage.BackgroundTexture = elementBackground;
			Controls.Add(m_publicInfoMessage);
		

			m_privateInfoHeader = new MyGuiControlLabel();
			m_privateInfoHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_privateInfoHeader.ApplyStyle(MyStringId.GetOrCompute("HouseHeaderLabel"));
			m_privateInfoHeader.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_PrivateInfo);
			m_privateInfoHeader.Visible = false;
			Controls.Add(m_privateInfoHeader);

			m_privateInfoMessage = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("HouseInfoText"), null, 0.8f,
				MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
				null, false, false, null, new MyGuiBorderThickness(0.01f));
			m_privateInfoMessage.ApplyFontStyle(MyStringId.GetOrCompute("HouseInfoText"));
			m_privateInfoMessage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_privateInfoMessage.Visible = false;
			m_privateInfoMessage.ScrollbarPositionOffset = new Vector2(0.0f, 0.012f);
			m_privateInfoMessage.ScrollbarSizeChange = new Vector2(0.0f, -0.025f);
			m_privateInfoMessage.BackgroundTexture = elementBackground;
			m_privateInfoMessage.ApplyScrollbarStyle(scrollbarThumbTexture, scrollbarThumbTextureHighlight,
				scrollbarBackgroundTexture, new Color(255, 225, 178));
			Controls.Add(m_privateInfoMessage);

			// Anchored by its right-bottom corner just left of centre, while the edit button is
			// anchored by its left-bottom corner just right of centre, so the pair sits side by
			// side at the page bottom; 180x40 optimal-size pixels are divided into normalized
			// units.
			m_buttonJoinLeave = new MyGuiControlImageButton("Button", new Vector2(-0.005f, Size.Y / 2), null, null,
				MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM, null, MyTexts.Get(MyMedievalTexts.ScreenFaction_Join), 1.08f,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
			m_buttonJoinLeave.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonJoinLeave.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// Starts with the Join caption; DisplayFaction and the apply and leave handlers switch
			// it between Join and Leave.
			m_buttonJoinLeave.ButtonClicked += OnJoinLeaveClicked;
			m_buttonJoinLeave.ShowTooltipWhenDisabled = true;
			m_buttonJoinLeave.Visible = false;
			Controls.Add(m_buttonJoinLeave);

			m_buttonEdit = new MyGuiControlImageButton("Button", new Vector2(0.005f, Size.Y / 2), null, null,
				MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, null, null, 1.08f,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
			m_buttonEdit.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonEdit.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_buttonEdit.ButtonClicked += OnEditClicked;
			m_buttonEdit.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Edit);
			m_buttonEdit.Visible = false;
			Controls.Add(m_buttonEdit);

			m_notInFactionHeader = new MyGuiControlLabel();
			// The header is anchored by its bottom-centre at y -0.01 and the create button by its
			// top-centre at y 0.01, so the two stack around the page centre.
			m_notInFactionHeader.Position = new Vector2(0f, -0.01f);
			m_notInFactionHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
			m_notInFactionHeader.ApplyStyle(MyStringId.GetOrCompute("HouseHeaderLabel"));
			m_notInFactionHeader.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_NotInAHouse);
			m_notInFactionHeader.Visible = false;
			Controls.Add(m_notInFactionHeader);

			m_buttonCreate = new MyGuiControlImageButton("Button", new Vector2(0f, 0.01f), null, null,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP, null, null, 1.08f,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
			m_buttonCreate.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			m_buttonCreate.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// Shares OnEditClicked with the edit button; with no faction displayed, that handler
			// opens a blank edit screen whose result becomes a create request.
			m_buttonCreate.ButtonClicked += OnEditClicked;
			m_buttonCreate.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Create);
			m_buttonCreate.Visible = false;
			Controls.Add(m_buttonCreate);

			// Bookmark tabs sit at x 648 and y -200, -100 and 0 optimal pixels, so they stack 100
			// pixels apart down the right side.
			MyBookmark houseOverview = new MyBookmark(MyStringHash.GetOrCompute("HouseOverview"));
			houseOverview.RightPage = this;
			houseOverview.Style = MyBookmark.BookmarkStyle.Right;
			houseOverview.Position = new Vector2(648f, -200f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			houseOverview.ColorMask = new Color(0.64705884f, 0.69803923f, 0.85490197f, 1f);
			houseOverview.Tooltip = MyMedievalTexts.ScreenFaction_Overview_Bookmark_Tooltip;
			houseOverview.ButtonIcon = @"Textures/GUI/Book/SideTabIcon_Info.png";
			m_bookmarks.Add(houseOverview);
			DefaultBookmark = houseOverview;

			// The members page gets each displayed faction only through OnDisplayedFactionChanged,
			// not from its own lookup.
			MyHouseMembersAndRanksPage membersPage = new MyHouseMembersAndRanksPage();
			OnDisplayedFactionChanged += membersPage.DisplayFaction;

			MyBookmark membersAndRanks = new MyBookmark(MyStringHash.GetOrCompute("HouseMembers"));
			membersAndRanks.RightPage = membersPage;
			membersAndRanks.Style = MyBookmark.BookmarkStyle.Right;
			membersAndRanks.Position = new Vector2(648f, -100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			membersAndRanks.ColorMask = new Color(0.64705884f, 0.69803923f, 0.85490197f, 1f);
			membersAndRanks.Tooltip = MyMedievalTexts.ScreenFaction_Members_Bookmark_Tooltip;
			membersAndRanks.ButtonIcon = @"Textures/GUI/Book/SideTabIcon_Members.png";
			m_bookmarks.Add(membersAndRanks);
			
			var diplomacyPage = new MyHouseDiplomacyPage();
			OnDisplayedFactionChanged += diplomacyPage.DisplayFaction;

			// Kept in a field, unlike the other bookmarks, because DisplayFaction enables or
			// disables its button.
			m_diplomacyBookmark = new MyBookmark(MyStringHash.GetOrCompute("HouseDiplomacy"));
			m_diplomacyBookmark.RightPage = diplomacyPage;
			m_diplomacyBookmark.Style = MyBookmark.BookmarkStyle.Right;
			m_diplomacyBookmark.Position = new Vector2(648f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_diplomacyBookmark.ColorMask = new Color(0.64705884f, 0.69803923f, 0.85490197f, 1f);
			m_diplomacyBookmark.Tooltip = MyMedievalTexts.ScreenFaction_Diplomacy_Bookmark_Tooltip;
			m_diplomacyBookmark.ButtonIcon = @"Textures/GUI/Book/SideTabIcon_Diplomacy.png";
			m_bookmarks.Add(m_diplomacyBookmark);
		}

		public override IReadOnlyList<MyBookmark> GetBookmarks()
		{
			return m_bookmarks;
		}

		/// <summary>
		/// Each control is placed from the one above it. Example: with the title at y -0.3 and
		/// height 0.03, the banner lands at -0.26, the public header at -0.26+0.1+0.02 = -0.14, the
		/// public text at -0.11, the private header at -0.11+0.19+0.02 = 0.10 and the private text
		/// at 0.13.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			m_factionBanner.Position = new Vector2(-Size.X / 2, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);
			m_bannerOverlay.Position = m_factionBanner.Position;
			m_leaderLabel.Position = new Vector2(m_factionBanner.Position.X + m_factionBanner.Size.X + 0.01f, m_factionBanner.Position.Y);
			// The label starts at -W/2 + 0.085 and is W - 0.085 wide, so its right edge meets the
			// page's right edge at W/2.
			m_leaderLabel.Size = new Vector2(Size.X - m_factionBanner.Size.X - 0.01f, 0.03f);
			m_membersLabel.Position = new Vector2(m_leaderLabel.Position.X, m_leaderLabel.Position.Y + m_leaderLabel.Size.Y);
			m_membersLabel.Size = m_leaderLabel.Size;
			m_publicInfoHeader.Position = new Vector2(m_factionBanner.Position.X, m_factionBanner.Position.Y + m_factionBanner.Size.Y + 0.02f);
			m_publicInfoHeader.Size = new Vector2(Size.X, 0.03f);
			m_publicInfoMessage.Position = new Vector2(m_publicInfoHeader.Position.X, m_publicInfoHeader.Position.Y + m_publicInfoHeader.Size.Y);
			m_publicInfoMessage.Size = new Vector2(Size.X, 0.19f);
			m_privateInfoHeader.Position = new Vector2(m_publicInfoMessage.Position.X, m_publicInfoMessage.Position.Y + m_publicInfoMessage.Size.Y + 0.02f);
			m_privateInfoHeader.Size = new Vector2(Size.X, 0.03f);
			m_privateInfoMessage.Position = new Vector2(m_privateInfoHeader.Position.X, m_privateInfoHeader.Position.Y + m_privateInfoHeader.Size.Y);
			m_privateInfoMessage.Size = new Vector2(Size.X, 0.19f);
			// Replaces the constructor's ±0.005 offsets with ±0.01 once the page size is known.
			m_buttonJoinLeave.Position = new Vector2(-0.01f, Size.Y / 2);
			m_buttonEdit.Position = new Vector2(0.01f, Size.Y / 2);
			m_notInFactionHeader.Size = new Vector2(Size.X, 0.03f);
		}
		
		/// <summary>
		/// Handlers are subscribed before the manager null check so that OnPageClosed's removals
		/// always match. With a faction already shown, it is fetched again by id and redrawn with
		/// force. A null result from that lookup drops the page to the empty state.
		/// </summary>
		public override void OnPageOpened()
		{
			base.OnPageOpened();
			MyFaction.OnAppliedToFaction += MyFaction_OnAppliedToFaction;
			MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
			MyFaction.OnFactionDataChanged += MyFaction_OnFactionDataChanged;
			MyFaction.OnKickMember += MyFaction_OnKickMember;
			MyFactionManager.OnFactionDeleted += MyFactionManager_OnFactionDeleted;
			MyFactionManager factionManager = MyFactionManager.Instance;
			if (factionManager == null) return;
			if (DisplayedFaction == null)
			{
				// Only when the static lookup finds no faction for the local identity is the
				// manager's GetFactionForPlayer asked. If that also finds none, the empty-state
				// header and create button are shown directly, without a DisplayFaction call.
				if (MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId) == null)
				{
					MyFaction faction = factionManager.GetFactionForPlayer(MySession.Static.LocalIdentityId);
					if(faction == null)
					{
						m_notInFactionHeader.Visible = true;
						m_buttonCreate.Visible = true;
						return;
					}
					DisplayFaction(faction);
				}				
				return;
			}
			MyFaction updatedFaction = factionManager.GetFactionById(DisplayedFaction.FactionId);
			DisplayFaction(updatedFaction, true);
		}

		/// <summary>
		/// Static events keep a reference to this page through its handlers, so each one added in
		/// OnPageOpened must be removed here or it keeps firing into a closed page.
		/// </summary>
		public override void OnPageClosed()
		{
			base.OnPageClosed();
			MyFaction.OnAppliedToFaction -= MyFaction_OnAppliedToFaction;
			MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
			MyFaction.OnFactionDataChanged -= MyFaction_OnFactionDataChanged;
			MyFaction.OnKickMember -= MyFaction_OnKickMember;
			MyFactionManager.OnFactionDeleted -= MyFactionManager_OnFactionDeleted;
		}

		/// <summary>
		/// Without force, showing the faction that is already displayed only notifies the child
		/// pages and redraws nothing here.
		/// </summary>
		public void DisplayFaction(MyFaction faction)
		{
			DisplayFaction(faction, false);
		}

		public void DisplayFaction(MyFaction faction, bool forceRefresh)
		{
			// Raised before the equality check, so the members and diplomacy pages are updated on
			// every call, even when this page skips its own redraw.
			OnDisplayedFactionChanged?.Invoke(faction);
			if (DisplayedFaction == faction && !forceRefresh)
			{
				return;
			}
			DisplayedFaction = faction;
			SetTitle(DisplayedFaction != null ? DisplayedFaction.FactionName : string.Empty);
			m_factionBanner.Visible = (DisplayedFaction != null);
			m_bannerOverlay.Visible = m_factionBanner.Visible;
			if (DisplayedFaction != null)
			{
				m_factionBanner.SetBanner(DisplayedFaction.FactionId);
			}
			// Falls back to the unknown-founder text when there is no faction or the leader's
			// identity cannot be found.
			string leaderName = MyTexts.GetString(MyMedievalTexts.ScreenFaction_FounderNameUnknown);
			if (DisplayedFaction != null)
			{
				MyIdentity identity = MyIdentities.Static.GetIdentity(DisplayedFaction.FactionLeaderId);
				if (identity != null)
				{
					leaderName = identity.DisplayName;
				}
			}
			m_leaderLabel.Text = string.Format(MyTexts.GetString(MyMedievalTexts.ScreenFaction_InfoPanel_Leader), leaderName);
			m_leaderLabel.Size = new Vector2(Size.X - m_factionBanner.Size.X - 0.01f, 0.03f);
			m_leaderLabel.Visible = (DisplayedFaction != null);
			int membersCount = 0;
			if (DisplayedFaction != null)
			{
				membersCount = DisplayedFaction.Members.Count;
			}
			m_membersLabel.Text = string.Format(MyTexts.GetString(MyMedievalTexts.ScreenFaction_InfoPanel_Members), membersCount);
			m_membersLabel.Size = m_leaderLabel.Size;
			m_membersLabel.Visible = (DisplayedFaction != null);
			m_publicInfoHeader.Visible = (DisplayedFaction != null);
			m_publicInfoMessage.Visible = (DisplayedFaction != null);
			if (DisplayedFaction != null)
			{
				// Text is replaced only when a faction is shown; with null, the previous text
				// stays but the control is hidden.
				m_publicInfoMessage.Text = new StringBuilder(DisplayedFaction.PublicInformation);
			}
			// Private information is visible only when the local identity is a member of the
			// displayed faction.
			m_privateInfoHeader.Visible = (DisplayedFaction != null && DisplayedFaction.IsMember(MySession.Static.LocalIdentityId));
			m_privateInfoMessage.Visible = (DisplayedFaction != null && DisplayedFaction.IsMember(MySession.Static.LocalIdentityId));
			if (DisplayedFaction != null && DisplayedFaction.IsMember(MySession.Static.LocalIdentityId))
			{
				m_privateInfoMessage.Text = new StringBuilder(DisplayedFaction.PrivateInformation);
			}

			if (DisplayedFaction == null)
			{
				m_buttonJoinLeave.Visible = false;
				m_buttonEdit.Visible = false;
			}
			else
			{
				// Edit is shown when the local identity has a rank in this faction and that rank
				// holds any of the three edit permissions; a null rank hides it.
				MyFaction.Rank displayerRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);
				if (displayerRank != null &&
					(displayerRank.HasPermission(FactionPermission.EditFactionNameAndTag) || displayerRank.HasPermission(FactionPermission.EditPublicInformation) || displayerRank.HasPermission(FactionPermission.EditPrivateInformation)))
				{
					m_buttonEdit.Visible = true;
				}
				else
				{
					m_buttonEdit.Visible = false;
				}
				// A member sees Leave. A non-member sees Join only if the manager finds no faction
				// for them. In every other case, including a missing manager, the button is
				// hidden.
				if (DisplayedFaction.IsMember(MySession.Static.LocalIdentityId))
				{
					m_buttonJoinLeave.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Leave);
					m_buttonJoinLeave.Visible = true;
				}
				else
				{
					MyFactionManager factionManager = MyFactionManager.Instance;
					if (factionManager != null)
					{
						if (factionManager.GetFactionForPlayer(MySession.Static.LocalIdentityId) == null)
						{
							m_buttonJoinLeave.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Join);
							m_buttonJoinLeave.Visible = true;
						}
						else
						{
							m_buttonJoinLeave.Visible = false;
						}
					}		
					else
					{
						m_buttonJoinLeave.Visible = false;
					}	
				}
			}
			// Diplomacy applies only to another house. Example: a player in house A viewing house
			// B gets an enabled tab, while viewing A or nothing disables it; the create prompt
			// shows only when nothing is displayed and the player has no house.
			MyFaction myFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
			m_diplomacyBookmark.Button.Enabled = DisplayedFaction != myFaction && DisplayedFaction != null;
			m_notInFactionHeader.Visible = DisplayedFaction == null && myFaction == null;
			m_buttonCreate.Visible = DisplayedFaction == null && myFaction == null;
		}

		/// <summary>
		/// Conditions are checked again at click time because membership can change after
		/// DisplayFaction set the caption. Leaving goes through a confirmation box to LeaveFaction,
		/// and joining goes through one to ApplyForFaction.
		/// </summary>
		private void OnJoinLeaveClicked(MyGuiControlImageButton obj)
		{
			if (DisplayedFaction == null)
				return;
			MyFactionManager factionManager = MyFactionManager.Instance;
			if (factionManager == null)
				return;
			if (DisplayedFaction.IsMember(MySession.Static.LocalIdentityId))
			{
				ShowConfirmBox(MyTexts.GetString(MyMedievalTexts.MessageBoxConfirmFactionsLeave, DisplayedFaction.FactionName), LeaveFaction);
				return;
			}
			if (factionManager.GetFactionForPlayer(MySession.Static.LocalIdentityId) != null)
				return;
			// The delegate reads DisplayedFaction when the player confirms, not when the box
			// opens, so it applies to whatever faction is shown at that moment.
			ShowConfirmBox(MyTexts.GetString(MyMedievalTexts.ScreenFaction_ApplyToJoinFaction_Confirmation, DisplayedFaction.FactionName), delegate
			{
				DisplayedFaction.ApplyForFaction(MySession.Static.LocalIdentityId, false);
			});
		}

		/// <summary>
		/// Events for other applicants are ignored. JoinedAsMember only switches the caption to
		/// Leave, the other listed results show a message box, and any unlisted result does
		/// nothing.
		/// </summary>
		private void MyFaction_OnAppliedToFaction(MyFaction appliedFaction, MyFaction.ApplyToFactionResult result, long applicantId)
		{
			if (applicantId != MySession.Static.LocalIdentityId)
			{
				return;
			}
			switch (result)
			{
				case MyFaction.ApplyToFactionResult.Ok:
					MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_Applied_Dialog, DisplayedFaction.FactionName), MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_AppliedTitle_Dialog), MyMessageBoxButtons.OK, MyMessageBoxIcon.Information);
					break;
				case MyFaction.ApplyToFactionResult.JoinedAsMember:
					m_buttonJoinLeave.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Leave);
					break;
				case MyFaction.ApplyToFactionResult.AlreadyApplied:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Overview_AppliedAlready_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
				case MyFaction.ApplyToFactionResult.AlreadyMember:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Overview_AppliedAlreadyMember_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
				case MyFaction.ApplyToFactionResult.InAnotherFaction:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Overview_AppliedInAnotherFaction_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
				case MyFaction.ApplyToFactionResult.FactionDoesNotAcceptMembers:
					MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Overview_AppliedFactionDoesNotAcceptMembers_Dialog, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Only the local identity's results matter. On success, the caption returns to Join if the
		/// left faction is still shown, and if the player now has no house the page is forced into
		/// the empty state.
		/// </summary>
		private void MyFaction_OnLeaveFaction(MyFaction faction, MyFaction.LeaveFactionResult result, long memberId)
		{
			if (memberId != MySession.Static.LocalIdentityId)
			{
				return;
			}
			switch (result)
			{
				case MyFaction.LeaveFactionResult.Ok:
				{
					MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_LeaveOk_Dialog, faction.FactionName), MyTexts.GetString(MyMedievalTexts.ScreenFaction_LeftFaction), MyMessageBoxButtons.OK, MyMessageBoxIcon.Information);
					if (faction == DisplayedFaction)
					{
						m_buttonJoinLeave.SetTextAndTooltip(MyMedievalTexts.ScreenFaction_Join);
					}
					if (MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId) == null)
						DisplayFaction(null, true);
					break;
				}
				case MyFaction.LeaveFactionResult.NotAMember:
					MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_LeaveNotAMember_Dialog, faction.FactionName), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError), MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
				case MyFaction.LeaveFactionResult.LeaderCannotLeave:
					MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_LeaveLeaderCannotLeave_Dialog, faction.FactionName), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError), MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// With no faction shown, a blank edit screen opens only if the player has no house.
		/// Otherwise the player needs a rank in the shown faction, and the screen receives the
		/// current values plus that rank's permissions.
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
				return;
			}
			MyFaction.Rank playerRank = DisplayedFaction.GetMemberRank(MySession.Static.LocalIdentityId);
			if (playerRank == null)
				return;

			MyHouseEditScreen editScreen = new MyHouseEditScreen(DisplayedFaction.FactionTag, DisplayedFaction.FactionName, DisplayedFaction.PublicInformation, DisplayedFaction.PrivateInformation, DisplayedFaction.AcceptsMembers, DisplayedFaction.AutoAcceptMembers, playerRank.Permissions);
			editScreen.OnFactionEditCompleted += OnFactionEditCompleted;
			MyGuiSandbox.AddScreen(editScreen);
		}

		/// <summary>
		/// With no faction shown, the result is a create request. Otherwise each field is compared
		/// and only changed ones are sent. Example: renaming alone makes one SetFactionName call.
		/// </summary>
		private void OnFactionEditCompleted(string tag, string name, string publicInfo, string privateInfo, bool acceptsMembers, bool autoAcceptMembers)
		{
			if (DisplayedFaction == null)
			{
				MyFactionManager myFactionManager = MyFactionManager.Instance;
				if (myFactionManager == null)
					return;

				// Tag and name go in the create request; the other four values wait here for the
				// creation handler.
				m_cachedPublicInfo = publicInfo;
				m_cachedPrivateInfo = privateInfo;
				m_cachedAcceptMembers = acceptsMembers;
				m_cachedAutoAcceptMembers = autoAcceptMembers;

				// The handler stays subscribed only while RequestCreateFaction runs, so it
				// receives only a creation event raised during that call.
				MyFactionManager.OnFactionCreated += MyFactionManager_OnFactionCreated;
				myFactionManager.RequestCreateFaction(MySession.Static.LocalIdentityId, tag, name);
				MyFactionManager.OnFactionCreated -= MyFactionManager_OnFactionCreated;				
				return;
			}
			if(DisplayedFaction.FactionTag != tag)
			{
				DisplayedFaction.SetFactionTag(MySession.Static.LocalIdentityId, tag);
			}
			if(DisplayedFaction.FactionName != name)
			{
				DisplayedFaction.SetFactionName(MySession.Static.LocalIdentityId, name);
			}
			if(DisplayedFaction.PublicInformation != publicInfo)
			{
				DisplayedFaction.SetPublicInformation(MySession.Static.LocalIdentityId, publicInfo);
			}
			if(DisplayedFaction.PrivateInformation != privateInfo)
			{
				DisplayedFaction.SetPrivateInformation(MySession.Static.LocalIdentityId, privateInfo);
			}
			if(DisplayedFaction.AcceptsMembers != acceptsMembers)
			{
				DisplayedFaction.SetAcceptsMembers(MySession.Static.LocalIdentityId, acceptsMembers);
			}
			if(DisplayedFaction.AutoAcceptMembers != autoAcceptMembers)
			{
				DisplayedFaction.SetAutoAcceptMembers(MySession.Static.LocalIdentityId, autoAcceptMembers);
			}
		}
		/// <summary>
		/// Cached fields are applied only for a successful creation led by the local identity and
		/// matching DisplayedFaction. Public info falls back to the faction's own when the cache is
		/// null, and a forced redraw follows.
		/// </summary>
		private void MyFactionManager_OnFactionCreated(MyFactionManager factionManager, long creatingPlayerId, MyFactionManager.FactionCreationResult result, MyFaction createdFaction)
		{
			if (result == MyFactionManager.FactionCreationResult.Ok && createdFaction.FactionLeaderId == MySession.Static.LocalIdentityId && createdFaction == DisplayedFaction)
			{
				createdFaction.SetPublicInformation(MySession.Static.LocalIdentityId, m_cachedPublicInfo != null ? m_cachedPublicInfo : createdFaction.PublicInformation);
				createdFaction.SetPrivateInformation(MySession.Static.LocalIdentityId, m_cachedPrivateInfo);
				createdFaction.SetAcceptsMembers(MySession.Static.LocalIdentityId, m_cachedAcceptMembers);
				createdFaction.SetAutoAcceptMembers(MySession.Static.LocalIdentityId, m_cachedAutoAcceptMembers);
				DisplayFaction(createdFaction, true);
			}
		}

		/// <summary>
		/// Deletions of other factions are ignored; deleting the shown one forces the empty state.
		/// </summary>
		private void MyFactionManager_OnFactionDeleted(MyFactionManager factionManager, long factionId)
		{
			if (DisplayedFaction == null || DisplayedFaction.FactionId != factionId)
			{
				return;
			}
			DisplayFaction(null, true);
		}

		/// <summary>
		/// Only changes to the shown faction cause a forced redraw, which refreshes the labels,
		/// texts and button states.
		/// </summary>
		private void MyFaction_OnFactionDataChanged(MyFaction faction)
		{
			if (faction != DisplayedFaction)
			{
				return;
			}
			DisplayFaction(faction, true);
		}

		/// <summary>
		/// A successful kick in the shown faction changes its member count and possibly the local
		/// identity's membership, so the page is redrawn with force.
		/// </summary>
		private void MyFaction_OnKickMember(MyFaction faction, MyFaction.KickMemberResult result, long memberId)
		{
			if (faction != DisplayedFaction || result != MyFaction.KickMemberResult.Ok)
			{
				return;
			}
			DisplayFaction(faction, true);
		}

		/// <summary>
		/// The null check covers a confirmation accepted after the shown faction was cleared.
		/// </summary>
		private void LeaveFaction()
		{
			if (DisplayedFaction == null)
				return;
			DisplayedFaction.LeaveFaction(MySession.Static.LocalIdentityId);
		}

		/// <summary>
		/// The callback runs only on Yes; any other dialog result leaves everything unchanged.
		/// </summary>
		private void ShowConfirmBox(string text, Action callback)
		{
			MyMessageBox.Show(text, MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm), MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.ButtonYes, delegate (MyDialogResult result)
			{
				if (result == MyDialogResult.Yes)
				{
					callback?.Invoke();
				}
			});
		}
	}
}
