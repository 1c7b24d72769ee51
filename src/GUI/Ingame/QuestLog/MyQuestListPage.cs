/*
 * Shows the local character's active quests or completed quests as a scrollable list of buttons on
 * the left page of a book. Clicking a row shows that quest on a shared information page on the
 * right. Each active row also gets a toggle that sets whether the quest is tracked. The
 * active-mode page creates its completed-mode sibling when bookmarks are first requested, and both
 * use one information page. While the page is open, a quest completion rebuilds the list.
 */
using Medieval.Definitions.Quests;
using Medieval.Entities.Components.Quests;
using Medieval.GUI.Ingame.Common;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.QuestLog
{
	public class MyQuestListPage : MyBookListPage
	{
		public enum QuestDisplayMode
		{
			ActiveQuests,
			CompletedQuests
		}

		public delegate void QuestTrackingChangedDelegate(MyStringHash questArcId, MyStringHash questId, bool isTracked);

		/// <summary>
		/// These style ids are looked up in the current skin's button styles in the constructor. If
		/// the skin or an entry is missing, the style fields keep their default values.
		/// </summary>
		public readonly MyStringId TitleStyleId = MyStringId.GetOrCompute("QuestListTitle");

		public readonly MyStringId QuestButtonStyleId = MyStringId.GetOrCompute("QuestListQuestButton");

		public readonly MyStringId TrackQuestButtonStyleId = MyStringId.GetOrCompute("QuestListTrackQuestButton");

		public QuestDisplayMode DisplayMode;

		private MyGuiControlImageButton.StyleDefinition m_questButtonStyle;

		private MyGuiControlImageButton.StyleDefinition m_trackQuestButtonStyle;

		/// <summary>
		/// Holds the quest buttons built by the latest RefreshContents. It is cleared and refilled
		/// on each rebuild.
		/// </summary>
		private List<MyGuiControlImageButton> m_questButtons = new List<MyGuiControlImageButton>();

		private MyGuiControlLabel m_emptyLabel;

		/// <summary>
		/// Set only in GetBookmarks on an active-mode page. ShowCompletedQuests depends on it
		/// having been created there.
		/// </summary>
		private MyQuestListPage m_completedQuests;

		/// <summary>
		/// The right-hand page that shows quest details. A completed-mode sibling receives the same
		/// instance, so both tabs drive one detail view.
		/// </summary>
		private MyQuestInformationPage m_questInformation;

		public event QuestTrackingChangedDelegate OnQuestTrackingChanged;

		public MyQuestListPage(QuestDisplayMode displayMode = QuestDisplayMode.ActiveQuests)
			: base(addTitleLabel: true)
		{
			Sandbox.Gui.Skins.MyGuiSkinDefinition skin = MyGuiSkinManager.Skin;
			if (skin != null)
			{
				skin.ButtonStyles.TryGetValue(QuestButtonStyleId, out m_questButtonStyle);
				skin.ButtonStyles.TryGetValue(TrackQuestButtonStyleId, out m_trackQuestButtonStyle);
			}
			DisplayMode = displayMode;
			m_emptyLabel = new MyGuiControlLabel(originAlign: VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER, position: null, size: new Vector2(base.Size.X, 0.05f));
			// The label is created left-aligned and then re-centred. RefreshContents later places
			// it at the panel's centre when the list is empty.
			m_emptyLabel.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_emptyLabel.ApplyStyle(MyStringId.GetOrCompute("BookDisabled"));
			base.Controls.Add(m_emptyLabel);
			switch (displayMode)
			{
			case QuestDisplayMode.ActiveQuests:
				SetTitle(VRage.MyTexts.GetString(MyMedievalTexts.QuestLog_ActiveQuests_Label));
				m_emptyLabel.Text = VRage.MyTexts.GetString(MyMedievalTexts.QuestList_NoActiveQuests);
				break;
			case QuestDisplayMode.CompletedQuests:
				SetTitle(VRage.MyTexts.GetString(MyMedievalTexts.QuestLog_CompletedQuests_Label));
				m_emptyLabel.Text = VRage.MyTexts.GetString(MyMedievalTexts.QuestList_NoCompletedQuests);
				break;
			default:
				SetTitle(VRage.MyTexts.GetString(MyMedievalTexts.ScreenHandbook_QuestsBookmark));
				break;
			}
			m_list = new MyGuiControlParent();
			m_list.Size = new Vector2(base.Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_listPanel = new MyGuiControlScrollablePanel(m_list);
			// This starting size is replaced by OnSizeChanged, which fits the panel below the
			// title.
			m_listPanel.Size = new Vector2(base.Size.X, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);
			m_listPanel.Position = new Vector2(0f, base.Size.Y / 2f - m_listPanel.Size.Y / 2f);
			m_listPanel.ScrollbarVEnabled = true;
			m_listPanel.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			base.Controls.Add(m_listPanel);
			m_questInformation = new MyQuestInformationPage();
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - 0.02f);
			// Places the panel's top edge just under the title. The origin is the page centre, so
			// -Size.Y/2 is the page's top edge.
			m_listPanel.Position = new Vector2(0f, -base.Size.Y / 2f + m_titleLabel.Size.Y + 0.02f);
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
			// The completion event is reached through the type, not an instance, so the handler
			// must be removed in OnPageClosed. Otherwise a closed page would keep rebuilding.
			MyQuestEntityComponent.OnQuestCompleted += MyQuestEntityComponent_OnQuestCompleted;
		}

		public override void OnPageClosed()
		{
			base.OnPageClosed();
			MyQuestEntityComponent.OnQuestCompleted -= MyQuestEntityComponent_OnQuestCompleted;
		}

		private void MyQuestEntityComponent_OnQuestCompleted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, CompletionCause completionCause)
		{
			RefreshContents();
		}

		public override IReadOnlyList<MyBookmark> GetBookmarks()
		{
			// Only the active page supplies bookmarks. Returning null here also stops the sibling
			// from creating another sibling of its own.
			if (DisplayMode == QuestDisplayMode.CompletedQuests)
			{
				return null;
			}
			if (m_completedQuests == null)
			{
				m_completedQuests = new MyQuestListPage(QuestDisplayMode.CompletedQuests);
				m_completedQuests.m_questInformation = m_questInformation;
			}
			List<MyBookmark> bookmarks = new List<MyBookmark>();
			MyBookmark myBookmark = new MyBookmark(MyStringHash.GetOrCompute("ActiveQuests"));
			myBookmark.LeftPage = this;
			myBookmark.RightPage = m_questInformation;
			myBookmark.Style = MyBookmark.BookmarkStyle.Left;
			// The offsets are in pixels and are divided by the optimal GUI size to get normalized
			// coordinates. The two tabs sit 100 pixels apart vertically.
			myBookmark.Position = new Vector2(-648f, -200f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			myBookmark.ColorMask = new Color(1f, 0.4f, 0f, 1f);
			myBookmark.Tooltip = MyMedievalTexts.QuestLog_ActiveQuests_Tooltip;
			myBookmark.ButtonIcon = "Textures/GUI/Book/SideTabIcon_QuestActive.png";
			DefaultBookmark = myBookmark;
			bookmarks.Add(myBookmark);
			myBookmark = new MyBookmark(MyStringHash.GetOrCompute("CompletedQuests"));
			myBookmark.LeftPage = m_completedQuests;
			myBookmark.RightPage = m_questInformation;
			myBookmark.Style = MyBookmark.BookmarkStyle.Left;
			myBookmark.Position = new Vector2(-648f, -100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			myBookmark.ColorMask = new Color(0.7294118f, 1f, 0f, 1f);
			myBookmark.Tooltip = MyMedievalTexts.QuestLog_CompletedQuests_Tooltip;
			myBookmark.ButtonIcon = "Textures/GUI/Book/SideTabIcon_QuestComplete.png";
			bookmarks.Add(myBookmark);
			return bookmarks;
		}

		public override void RefreshContents()
		{
			base.RefreshContents();
			// Without a local character the previous list is left unchanged.
			if (MySession.Static.LocalCharacter == null)
			{
				return;
			}
			MyQuestEntityComponent myQuestEntityComponent = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
			List<Tuple<MyQuestDefinition, MyQuest>> questRows = new List<Tuple<MyQuestDefinition, MyQuest>>();
			if (DisplayMode == QuestDisplayMode.ActiveQuests)
			{
				foreach (MyQuest activeQuest in myQuestEntityComponent.ActiveQuests)
				{
					MyQuestDefinition questDefinition = activeQuest.Definition;
					questRows.Add(new Tuple<MyQuestDefinition, MyQuest>(questDefinition, activeQuest));
				}
			}
			else
			{
				foreach (MyStringHash completedQuest in myQuestEntityComponent.CompletedQuests)
				{
					// Completed quests are stored only as ids, so each definition is looked up
					// here. The MyQuest half of the tuple stays null, which means these rows get
					// no track toggle.
					MyQuestDefinition completedDefinition = MyDefinitionManager.Get<MyQuestDefinition>(completedQuest, false);
					questRows.Add(new Tuple<MyQuestDefinition, MyQuest>(completedDefinition, null));
				}
			}
			m_list.Controls.Clear(true);
			// The height allows 40 pixels per collected row. For example, 3 rows give 120 /
			// GUI_OPTIMAL_SIZE.Y. Rows later skipped for a null definition still count toward this
			// height.
			m_list.Size = new Vector2(base.Size.X, 40 * questRows.Count / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_questButtons.Clear();
			// Coordinates are relative to the centre of m_list, so rows start at its top-left
			// corner.
			Vector2 rowPosition = new Vector2(0f - m_list.Size.X / 2f, 0f - m_list.Size.Y / 2f);
			if (DisplayMode == QuestDisplayMode.ActiveQuests)
			{
				// In active mode, rows move 35 pixels right to leave space for the track toggle at
				// the left edge.
				rowPosition.X += 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
			}
			foreach (Tuple<MyQuestDefinition, MyQuest> questRow in questRows)
			{
				// Rows whose definition is null get no controls at all.
				if (questRow.Item1 == null)
				{
					continue;
				}
				if (questRow.Item2 != null)
				{
					MyGuiControlImageButton trackButton = new MyGuiControlImageButton();
					trackButton.UserData = questRow;
					trackButton.ButtonClicked += trackQuestButton_ButtonClicked;
					trackButton.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
					trackButton.ApplyStyle(m_trackQuestButtonStyle);
					trackButton.IgnoreMouseOver = true;
					trackButton.Size = m_trackQuestButtonStyle.Normal.Texture.Center.SizeGui;
					// Adding 20 pixels, half of a 40-pixel row, to the row's top centres the
					// toggle vertically on its row. This works because the toggle's origin is
					// vertically centred.
					trackButton.Position = new Vector2(0f - m_list.Size.X / 2f, rowPosition.Y + 20f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
					trackButton.SetToolTip(MyMedievalTexts.QuestList_TrackQuest_Tooltip);
					trackButton.ShowTooltipWhenDisabled = true;
					trackButton.Checked = questRow.Item2.IsTracked;
					m_list.Controls.Add(trackButton);
				}
				MyGuiControlImageButton questButton = new MyGuiControlImageButton();
				questButton.Text = questRow.Item1.DisplayNameText;
				questButton.UserData = questRow;
				questButton.ButtonClicked += questButton_ButtonClicked;
				questButton.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
				questButton.ApplyStyle(m_questButtonStyle);
				questButton.AutoFitSizes = false;
				// The width always subtracts the vertical scrollbar and the 35-pixel toggle
				// column, in both modes. The height matches the 40 pixels per row used for m_list.
				Vector2 rowSize = new Vector2(m_list.Size.X - m_listPanel.ScrollbarVSizeX - 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 40f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
				questButton.Size = rowSize;
				questButton.Position = rowPosition;
				m_list.Controls.Add(questButton);
				m_questButtons.Add(questButton);
				// Moving down by one button height stacks the rows with no gaps.
				rowPosition.Y += questButton.Size.Y;
			}
			if (questRows.Count > 0)
			{
				// The first collected row is shown on the information page, so the right page is
				// filled after each rebuild.
				m_questInformation.DisplayQuest(questRows[0].Item1, questRows[0].Item2);
				m_emptyLabel.Visible = false;
			}
			else
			{
				m_emptyLabel.Visible = true;
				m_emptyLabel.Size = new Vector2(base.Size.X, m_emptyLabel.Size.Y);
				m_emptyLabel.Position = Vector2.Zero;
			}
			// Lets the scrollable panel recompute its scroll range for the new m_list size.
			m_listPanel.RefreshInternals();
		}

		private void trackQuestButton_ButtonClicked(MyGuiControlImageButton clickedButton)
		{
			// The checked state is flipped here by hand, and the new value is what gets sent to
			// the quest's owner.
			clickedButton.Checked = !clickedButton.Checked;
			Tuple<MyQuestDefinition, MyQuest> tuple = clickedButton.UserData as Tuple<MyQuestDefinition, MyQuest>;
			if (tuple != null && tuple.Item2 != null)
			{
				MyQuest trackedQuest = tuple.Item2;
				// Tracking is set by subtype id on the component that owns the quest, not on the
				// MyQuest object itself.
				trackedQuest.Owner.SetQuestTracked(trackedQuest.DefinitionId.SubtypeId, clickedButton.Checked);
			}
		}

		private void questButton_ButtonClicked(MyGuiControlImageButton clickedButton)
		{
			Tuple<MyQuestDefinition, MyQuest> tuple = clickedButton.UserData as Tuple<MyQuestDefinition, MyQuest>;
			if (tuple == null || base.Book == null)
			{
				// A button with no quest tuple, or clicked when the page has no book, unsubscribes
				// itself. After that it stops reacting to clicks.
				clickedButton.ButtonClicked -= questButton_ButtonClicked;
				return;
			}
			// The right page is swapped only when another page is showing, so an already displayed
			// information page is not set again.
			if (base.Book.RightPage != m_questInformation)
			{
				base.Book.SetRightPage(m_questInformation);
			}
			m_questInformation.DisplayQuest(tuple.Item1, tuple.Item2);
		}

		public void ShowCompletedQuests()
		{
			if (DisplayMode != QuestDisplayMode.CompletedQuests)
			{
				// This relies on GetBookmarks having run first, because that is the only place
				// m_completedQuests is assigned.
				base.Book.SetLeftPage(m_completedQuests);
			}
		}
	}
}
