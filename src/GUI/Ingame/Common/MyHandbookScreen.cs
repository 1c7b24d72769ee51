/*
 * Builds the in-game handbook, a book screen with four top-level bookmarks (Search, Houses, Quests
 * and Research), each opening its own pages. It selects the bookmark named by the constructor
 * argument. Key bindings registered in SetupInput switch to a bookmark or, if it is already
 * active, close the screen. While shown, the screen displays its own copy of the stats control and
 * hides the HUD's copy, and CloseScreen, OnClosed and OnHide each swap them back. Selecting the
 * quests bookmark also raises the static OnQuestLogOpened event.
 */
using Medieval.Constants;
using Medieval.GUI.Hud;
using Medieval.GUI.Ingame.Faction;
using Medieval.GUI.Ingame.Search;
using Medieval.GUI.Ingame.QuestLog;
using Medieval.GUI.Ingame.Research;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage.Utils;
using VRage.Game;

namespace Medieval.GUI.Ingame.Common
{
    public class MyHandbookScreen : MyBookScreen
    {
        public delegate void QuestLogOpenedDelegate();
        /// <summary>
        /// Static, so handlers stay attached across handbook instances until their subscribers
        /// remove them.
        /// </summary>
        public static event QuestLogOpenedDelegate OnQuestLogOpened;

        private Medieval.GUI.Ingame.Common.MyBookmark bookmarkHouses;
        private Medieval.GUI.Ingame.Common.MyBookmark bookmarkQuests;
        private Medieval.GUI.Ingame.Common.MyBookmark bookmarkResearch;
        private Medieval.GUI.Ingame.Common.MyBookmark bookmarkSearch;

        /// <summary>
        /// A screen-local stats display, shown in place of the HUD's stats control while the
        /// handbook is visible.
        /// </summary>
        private MyHudControlStats statsControl;
        public enum InitialPage
        {
            Houses,
            Quests,
            Research,
            Search
        }
        public MyHandbookScreen(InitialPage initialPage = InitialPage.Houses)
        {
            bookmarkSearch = new Medieval.GUI.Ingame.Common.MyBookmark(MyStringHash.GetOrCompute("Search"))
            {
                LeftPage = new MySearchIndexPage(),
                Position = new Vector2(-500f, -458f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = MySearchIndexPage.BOOKMARK_COLOR,
                Tooltip = MyMedievalTexts.ScreenHandbook_SearchBookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Icons/Magnifier.png",
            };

            // Bookmarks are added in the order Search, Houses, Quests, Research. Each is selected
            // right after its addition when it matches initialPage, so each named InitialPage
            // value selects one bookmark.
            AddTopLevelBookmark(bookmarkSearch);
            if(initialPage == InitialPage.Search)
                SelectBookmark(bookmarkSearch);

            CanHideOthers = false;

            // The overview page is created first so the list page can hold it and pass each chosen
            // faction to DisplayFaction through OnFactionSelected.
            var houseOverviewPage = new MyHouseOverviewPage(false);
            var houseListPage = new MyHouseListPage(true);
            houseListPage.HouseOverviewPage = houseOverviewPage;
            houseListPage.OnFactionSelected += houseOverviewPage.DisplayFaction;

            // Positions are pixel coordinates divided by GUI_OPTIMAL_SIZE. The tabs share one row
            // and step 100 pixels to the right, from Search at -500 to Research at -200.
            bookmarkHouses = new Medieval.GUI.Ingame.Common.MyBookmark(MyStringHash.GetOrCompute("HouseList"))
            {
                LeftPage = houseListPage,
                RightPage = houseOverviewPage,
                Position = new Vector2(-400f, -458f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = new Color(165f / 255f, 178f / 255f, 218f / 255f, 1f),
                Tooltip = MyMedievalTexts.ScreenHandbook_HousesBookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Book/SideTabIcon_House.png",
            };
            AddTopLevelBookmark(bookmarkHouses);
            if(initialPage == InitialPage.Houses)
                SelectBookmark(bookmarkHouses);

            bookmarkQuests = new Medieval.GUI.Ingame.Common.MyBookmark(MyStringHash.GetOrCompute("Quests"))
            {
                LeftPage = new MyQuestListPage(MyQuestListPage.QuestDisplayMode.ActiveQuests),
                Position = new Vector2(-300f, -458f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = new Color(1f, 0.4f, 0f, 1f),
                Tooltip = MyMedievalTexts.ScreenHandbook_QuestsBookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Book/SideTabIcon_Quests.png",
            };
            AddTopLevelBookmark(bookmarkQuests);
            if(initialPage == InitialPage.Quests)
                SelectBookmark(bookmarkQuests);

            bookmarkResearch = new Medieval.GUI.Ingame.Common.MyBookmark(MyStringHash.GetOrCompute("Research"))
            {
                LeftPage = new MyResearchIndexPage(true),
                Position = new Vector2(-200f, -458f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                ColorMask = new Color(186f / 255f, 1f, 0f, 1f),
                Tooltip = MyMedievalTexts.ScreenHandbook_ResearchBookmark_Tooltip,
                ButtonIcon = "Textures/GUI/Icons/Research.png",
            };
            AddTopLevelBookmark(bookmarkResearch);
            if(initialPage == InitialPage.Research)
                SelectBookmark(bookmarkResearch);

            #region Stats Control

            statsControl = new MyHudControlStats();
            statsControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            statsControl.Visible = false;
            Vector2 leftTopCorner = new Vector2(0.016f, 0.016f);
            // The HUD-normalized corner is converted to GUI coordinates and m_position is
            // subtracted, turning it into an offset relative to this screen. Insert(0) makes it
            // the first entry in Controls.
            statsControl.Position = MyGuiScreenHudBase.ConvertHudToNormalizedGuiPosition(ref leftTopCorner) - m_position;
            Controls.Insert(0, statsControl);

            #endregion

        }

        protected override void SetupInput()
        {
            base.SetupInput();
            // Each action has its own handler, and all four handlers share one toggle rule: select
            // their bookmark if another one is active, otherwise close the screen.
            m_inputContext.RegisterAction(MyInputActionConstants.QuestLogScreen, OnQuestLogKeyPressed);
            m_inputContext.RegisterAction(MyInputActionConstants.FactionsScreen, OnHousesKeyPressed);
            m_inputContext.RegisterAction(MyInputActionConstants.ResearchScreen, OnResearchKeyPressed);
            m_inputContext.RegisterAction(MyInputActionConstants.SearchScreen, OnSearchKeyPressed);
        }

        private void OnQuestLogKeyPressed()
        {
            // The popup sound plays in both branches, whether the key opens the quests tab or
            // closes the screen.
            MyGuiAudio.PlaySound(MyGuiSounds.HudQuestlogPopup);
            if (ActiveTopLevelBookmark != bookmarkQuests)
                SelectBookmark(bookmarkQuests);
            else
                CloseScreen();
        }

        private void OnHousesKeyPressed()
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudQuestlogPopup);
            if (ActiveTopLevelBookmark != bookmarkHouses)
                SelectBookmark(bookmarkHouses);
            else
                CloseScreen();
        }

        private void OnResearchKeyPressed()
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudQuestlogPopup);
            if (ActiveTopLevelBookmark != bookmarkResearch)
                SelectBookmark(bookmarkResearch);
            else
                CloseScreen();
        }

        private void OnSearchKeyPressed()
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudQuestlogPopup);
            if (ActiveTopLevelBookmark != bookmarkSearch)
                SelectBookmark(bookmarkSearch);
            else
                CloseScreen();
        }

        protected override void OnShow()
        {
            base.OnShow();

            MyGuiScreenHudMedieval.Static.StatsControl.Visible = false;
            // The screen's copy appears only when the HUD is not minimal and the session has not
            // locked stats, the same rule used when the HUD's copy is restored.
            statsControl.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats;

            // Runs after base.OnShow, removing the local toolbar's input context from its stack
            // and pushing it again.
            MyLocalToolbar.Static.InputContext.Pop();
            MyLocalToolbar.Static.InputContext.Push();
        }

        public override bool CloseScreen()
        {
            // Restores the HUD's copy before base.CloseScreen runs. OnClosed and OnHide repeat the
            // same swap, so it holds however the screen leaves view.
            MyGuiScreenHudMedieval.Static.StatsControl.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats;
            statsControl.Visible = false;

            return base.CloseScreen();
        }

        protected override void OnClosed()
        {
            base.OnClosed();

            MyGuiScreenHudMedieval.Static.StatsControl.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats;
            statsControl.Visible = false;
        }

        protected override void OnHide()
        {
            base.OnHide();

            MyGuiScreenHudMedieval.Static.StatsControl.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats;
            statsControl.Visible = false;
        }

        public override string GetFriendlyName()
        {
            return "Handbook";
        }

        protected override void OnBookmarkSelected(Medieval.GUI.Ingame.Common.MyBookmark newBookmark)
        {
            base.OnBookmarkSelected(newBookmark);
            // Runs after the base selection handling; the event is raised only when the newly
            // selected bookmark is the quests one and there are subscribers.
            if(newBookmark == bookmarkQuests && OnQuestLogOpened != null)
                OnQuestLogOpened();
        }

        /// <summary>
        /// Unlike the key handlers, this never closes the screen: it selects the requested bookmark
        /// and does nothing when that bookmark is already active.
        /// </summary>
        public void SwitchToPage(InitialPage page)
        {
            switch (page)
            {
                case InitialPage.Houses:
                    if (ActiveTopLevelBookmark != bookmarkHouses)
                        SelectBookmark(bookmarkHouses);
                    break;
                case InitialPage.Quests:
                    if (ActiveTopLevelBookmark != bookmarkQuests)
                        SelectBookmark(bookmarkQuests);
                    break;
                case InitialPage.Research:
                    if (ActiveTopLevelBookmark != bookmarkResearch)
                        SelectBookmark(bookmarkResearch);
                    break;
                case InitialPage.Search:
                    if (ActiveTopLevelBookmark != bookmarkSearch)
                        SelectBookmark(bookmarkSearch);
                    break;
            }
        }

        public void SetToolbarInput(bool active = true)
        {
            // AllowToolbarInput is inherited; calling with no argument enables it.
            AllowToolbarInput = active;
        }
    }
}
