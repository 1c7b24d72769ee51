/*
 * Shows a two-page book screen whose left and right pages, and the bookmark buttons along the
 * left, top and right edges, change as bookmarks are selected. Top bookmarks are added once
 * through AddTopLevelBookmark, while left and right bookmarks come from whichever page is shown on
 * that side and are rebuilt whenever that page is swapped or reports changed bookmarks.
 * SelectBookmark, SetLeftPage, SetRightPage and RefreshBookmarks call one another, sharing
 * ActiveBookmark, ActiveTopLevelBookmark and m_bookmarks. Selecting a bookmark can swap a page,
 * and opening a page can select that page's default or first bookmark.
 */
using System.Collections.Generic;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using Sandbox.Game.Gui;
using Sandbox.Game.SessionComponents;
using Medieval.GUI.MainMenu;

namespace Medieval.GUI.Ingame.Common
{
    /// <summary>
    /// Flipbook screen. Various pages can be linked to specific bookmarks on the Left, Top, or Right side of the book
    /// </summary>
    public class MyBookScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Style applied to the close arrow in the constructor.
        /// </summary>
        public readonly MyStringId BookCloseButtonStyleId = MyStringId.GetOrCompute("BookFinishArrow");

        /// <summary>
        /// Currently selected left-side book page
        /// </summary>
        public MyBookPage LeftPage { get; private set; }

        /// <summary>
        /// Currently selected right-side book page
        /// </summary>
        public MyBookPage RightPage { get; private set; }

        /// <summary>
        /// Currently active bookmark (not necessarily top-level!)
        /// </summary>
        protected MyBookmark ActiveBookmark { get; private set; }

        /// <summary>
        /// Top-level bookmark that is currently selected
        /// </summary>
        protected MyBookmark ActiveTopLevelBookmark { get; private set; }

        /// <summary>
        /// Dictionary of all bookmarks indexed by position within the book
        /// </summary>
        protected Dictionary<MyBookmark.BookmarkStyle, List<MyBookmark>> m_bookmarks;

        /// <summary>
        /// Created once in the constructor and kept in Controls for the screen's lifetime.
        /// </summary>
        private MyGuiControlImageButton m_closeScreenButton;

        // The book spans the bookmarks' edges; each side keeps its own bookmarks; the close arrow closes it.
        public MyBookScreen()
            : base(size: new Vector2(1300f, 950f) / MyGuiConstants.GUI_OPTIMAL_SIZE)
        {
            m_bookmarks = new Dictionary<MyBookmark.BookmarkStyle, List<MyBookmark>>();
            // Every enum value gets an empty list up front, so later m_bookmarks[style] lookups
            // never miss a key.
            foreach (MyBookmark.BookmarkStyle style in System.Enum.GetValues(typeof(MyBookmark.BookmarkStyle)))
                m_bookmarks[style] = new List<MyBookmark>();
            // The click handler ignores its argument and closes the whole screen.
            m_closeScreenButton = new MyGuiControlImageButton(onButtonClick: _ => CloseScreen());
            m_closeScreenButton.ApplyStyle(BookCloseButtonStyleId);
            Controls.Add(m_closeScreenButton);
        }

        /// <summary>
        /// Each page is half the book's width and its full height, minus a fixed margin: with the
        /// constructor's size that is (650, 950) minus (300, 350), giving (350, 600) in
        /// optimal-size units. Size.Value assumes the size set by the base constructor is still
        /// there.
        /// </summary>
        public virtual Vector2 PageSize
        {
            get { return new Vector2(Size.Value.X / 2f, Size.Value.Y) - new Vector2(300f, 350f) / MyGuiConstants.GUI_OPTIMAL_SIZE; }
        }

        /// <summary>
        /// Half the book height is 475, so top bookmarks sit on the book's top edge.
        /// </summary>
        public virtual float BookmarkTopYPosition
        {
            get { return -475f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y; }
        }

        /// <summary>
        /// Half the book width is 650, so left bookmarks sit 2 units inside the left edge; the
        /// right position mirrors it.
        /// </summary>
        public virtual float BookmarkLeftXPosition
        {
            get { return -648f / MyGuiConstants.GUI_OPTIMAL_SIZE.X; }
        }

        public virtual float BookmarkRightXPosition
        {
            get { return 648f / MyGuiConstants.GUI_OPTIMAL_SIZE.X; }
        }

        /// <see cref="MyGuiScreenBase.GetFriendlyName"/>
        public override string GetFriendlyName()
        {
            return "BookScreen";
        }

        /// <summary>
        /// Pages get their closing callback when the screen closes, and both references are then
        /// cleared.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            if (LeftPage != null)
                LeftPage.OnPageClosed();
            if (RightPage != null)
                RightPage.OnPageClosed();
            LeftPage = null;
            RightPage = null;
        }

        /// <summary>
        /// Only Top-style bookmarks are accepted; any other style returns without effect. Top
        /// bookmarks keep their own X but take a fixed Y, and no page swap ever removes them.
        /// </summary>
        public void AddTopLevelBookmark(MyBookmark bookmark)
        {
            if (bookmark.Style != MyBookmark.BookmarkStyle.Top)
                return;
            var pos = bookmark.Button.Position;
            pos.Y = BookmarkTopYPosition;
            bookmark.Button.Position = pos;
            bookmark.OnBookmarkClicked += bookmark_OnBookmarkClicked;
            m_bookmarks[MyBookmark.BookmarkStyle.Top].Add(bookmark);
            Controls.Add(bookmark.Button);
        }

        /// <summary>
        /// Setting the page that is already shown only refreshes it, which also makes nested calls
        /// through SelectBookmark stop here.
        /// </summary>
        public void SetLeftPage(MyBookPage newLeftPage)
        {
            if (LeftPage == newLeftPage)
            {
                if (LeftPage != null)
                    LeftPage.Refresh();
                return;
            }

            if (LeftPage != null)
            {
                // The old page is taken off screen, told it closed, unsubscribed and detached
                // before the new one is attached.
                Controls.Remove(LeftPage, false);
                LeftPage.OnPageClosed();
                LeftPage.BookmarksChanged -= OnPageBookmarksChanged;
                LeftPage.Book = null;
                LeftPage = null;
            }

            LeftPage = newLeftPage;

            if (LeftPage != null)
            {
                // The page is anchored by its right edge just left of the book centre, so it
                // extends leftwards.
                LeftPage.Position = new Vector2(-46f, -15f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                LeftPage.Size = PageSize;
                LeftPage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER;
                // Book is assigned before the page is added and before OnPageOpened runs, so the
                // page already has its book during opening.
                LeftPage.Book = this;
                Controls.Add(LeftPage);
                LeftPage.OnPageOpened();
                LeftPage.BookmarksChanged += OnPageBookmarksChanged;

                // If the page returns no bookmarks, the previous left bookmarks are kept as they
                // are.
                var bookmarks = LeftPage.GetBookmarks();
                if (bookmarks != null)
                {
                    foreach (var leftRemoveBookmark in m_bookmarks[MyBookmark.BookmarkStyle.Left])
                    {
                        // A removed bookmark that is still active is unchecked and cleared, so
                        // ActiveBookmark never points at a button that is gone.
                        if (ActiveBookmark == leftRemoveBookmark)
                        {
                            ActiveBookmark.Button.Checked = false;
                            ActiveBookmark = null;
                        }
                        leftRemoveBookmark.OnBookmarkClicked -= bookmark_OnBookmarkClicked;
                        Controls.Remove(leftRemoveBookmark.Button, false);
                    }
                    m_bookmarks[MyBookmark.BookmarkStyle.Left].Clear();
                    foreach (var bookmark in bookmarks)
                    {
                        // Only Left-style bookmarks from the page are placed; any other styles in
                        // its list are skipped here.
                        if (bookmark.Style == MyBookmark.BookmarkStyle.Left)
                        {
                            bookmark.OnBookmarkClicked += bookmark_OnBookmarkClicked;
                            var pos = bookmark.Button.Position;
                            pos.X = BookmarkLeftXPosition;
                            bookmark.Button.Position = pos;
                            Controls.Add(bookmark.Button);
                            m_bookmarks[MyBookmark.BookmarkStyle.Left].Add(bookmark);
                        }
                    }
                    if (LeftPage.DefaultBookmark != null)
                    {
                        // LeftPage is already the new page here, so if the default bookmark points
                        // back to it, the nested SetLeftPage call takes the early refresh branch
                        // instead of recursing.
                        SelectBookmark(LeftPage.DefaultBookmark);
                    }
                    else if (ActiveBookmark == null && bookmarks.Count > 0)
                    {
                        // Without a default, the first bookmark in the page's list is chosen only
                        // when nothing is active; it may be of any style, not necessarily Left.
                        SelectBookmark(bookmarks[0]);
                    }
                }
            }
            else
            {
                // Clearing the left page also removes all of its left-edge bookmarks.
                foreach (var bookmark in m_bookmarks[MyBookmark.BookmarkStyle.Left])
                {
                    if (ActiveBookmark == bookmark)
                    {
                        ActiveBookmark.Button.Checked = false;
                        ActiveBookmark = null;
                    }
                    bookmark.OnBookmarkClicked -= bookmark_OnBookmarkClicked;
                    Controls.Remove(bookmark.Button, false);
                }
                m_bookmarks[MyBookmark.BookmarkStyle.Left].Clear();
            }
        }

        public void SetRightPage(MyBookPage newRightPage)
        {
            // Unlike the left side, setting the same right page again does nothing, not even a
            // refresh.
            if (RightPage == newRightPage)
            {
                return;
            }

            if (RightPage != null)
            {
                Controls.Remove(RightPage, false);
                RightPage.OnPageClosed();
                RightPage.BookmarksChanged -= OnPageBookmarksChanged;
                RightPage.Book = null;
                RightPage = null;
            }

            RightPage = newRightPage;

            if (RightPage != null)
            {
                // Anchored by its left edge just right of the centre, mirroring the left page.
                RightPage.Visible = true;
                RightPage.Position = new Vector2(39f, -15f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                RightPage.Size = PageSize;
                RightPage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
                RightPage.Book = this;
                Controls.Add(RightPage);
                RightPage.OnPageOpened();
                RightPage.BookmarksChanged += OnPageBookmarksChanged;

                // Update buttons
                var bookmarks = RightPage.GetBookmarks();
                if (bookmarks != null)
                {
                    foreach (var removeBookmark in m_bookmarks[MyBookmark.BookmarkStyle.Right])
                    {
                        // Ensure removed bookmark is not the highlighted one
                        if (ActiveBookmark == removeBookmark)
                        {
                            ActiveBookmark.Button.Checked = false;
                            ActiveBookmark = null;
                        }

                        removeBookmark.OnBookmarkClicked -= bookmark_OnBookmarkClicked;
                        Controls.Remove(removeBookmark.Button, false);
                    }

                    m_bookmarks[MyBookmark.BookmarkStyle.Right].Clear();

                    foreach (var bookmark in bookmarks)
                    {
                        if (bookmark.Style == MyBookmark.BookmarkStyle.Right)
                        {
                            var pos = bookmark.Button.Position;
                            pos.X = BookmarkRightXPosition;
                            bookmark.Button.Position = pos;

                            bookmark.OnBookmarkClicked += bookmark_OnBookmarkClicked;
                            Controls.Add(bookmark.Button);
                            m_bookmarks[MyBookmark.BookmarkStyle.Right].Add(bookmark);
                        }
                    }

                    // Same default-bookmark rule as the left page.
                    if (RightPage.DefaultBookmark != null)
                    {
                        SelectBookmark(RightPage.DefaultBookmark);
                    }
                    else if (ActiveBookmark == null && bookmarks.Count > 0)
                    {
                        SelectBookmark(bookmarks[0]);
                    }
                }
            }
            else
            {
                // Clearing the right page removes its right-edge bookmarks.
                foreach (var bookmark in m_bookmarks[MyBookmark.BookmarkStyle.Right])
                {
                    if (ActiveBookmark == bookmark)
                    {
                        ActiveBookmark.Button.Checked = false;
                        ActiveBookmark = null;
                    }
                    bookmark.OnBookmarkClicked -= bookmark_OnBookmarkClicked;
                    Controls.Remove(bookmark.Button, false);
                }
                m_bookmarks[MyBookmark.BookmarkStyle.Right].Clear();
            }
        }

        /// <summary>
        /// Selected a bookmark and updates page displayed if necessary
        /// </summary>
        private void bookmark_OnBookmarkClicked(MyBookmark bookmark)
        {
            SelectBookmark(bookmark);
        }

        /// <summary>
        /// Selects a bookmark and updates page displayed if necessary.
        /// </summary>
        public void SelectBookmark(MyBookmark bookmark)
        {
            // A null bookmark leaves the selection untouched.
            if (bookmark == null)
                return;

            // always remove current selected bookmark
            if (ActiveBookmark != null)
            {
                ActiveBookmark.Button.Checked = false;
                ActiveBookmark = null;
            }

            // if this is a new top level bookmark, remove highlight on old one
            if (bookmark.Style == MyBookmark.BookmarkStyle.Top && ActiveTopLevelBookmark != bookmark)
            {
                if (ActiveTopLevelBookmark != null)
                {
                    ActiveTopLevelBookmark.Button.Checked = false;
                }
                ActiveTopLevelBookmark = bookmark;
            }

            // always highlight the active top level bookmark
            if (ActiveTopLevelBookmark != null)
            {
                ActiveTopLevelBookmark.Button.Checked = true;
            }

            ActiveBookmark = bookmark;
            ActiveBookmark.Button.Checked = true;

            // if LeftPage isn't null or bookmark says to force set it, replace old left page
            if (bookmark.LeftPage != null || bookmark.ForceSetLeftPage)
            {
                SetLeftPage(bookmark.LeftPage);
            }

            // if RightPage isn't null or bookmark says to force set it, replace old right page
            if (bookmark.RightPage != null || bookmark.ForceSetRightPage)
            {
                SetRightPage(bookmark.RightPage);
            }

            // Virtual hook, called after any page swaps; the base implementation is empty.
            OnBookmarkSelected(bookmark);
        }

        /// <summary>
        /// Callback that updates the bookmarks when a Page's bookmarks change
        /// </summary>
        private void OnPageBookmarksChanged(MyBookPage page)
        {
            // Changes from a page that is no longer shown on either side are ignored.
            if (page == LeftPage)
            {
                RefreshBookmarks(page, MyBookmark.BookmarkStyle.Left);
            }
            else if (page == RightPage)
            {
                RefreshBookmarks(page, MyBookmark.BookmarkStyle.Right);
            }
        }

        protected virtual void OnBookmarkSelected(MyBookmark newBookmark)
        {
        }

        /// <summary>
        /// Destroys old bookmarks from a page and creates new ones
        /// </summary>
        private void RefreshBookmarks(MyBookPage page, MyBookmark.BookmarkStyle position)
        {
            // Update buttons
            var bookmarks = page.GetBookmarks();
            if (bookmarks == null)
                return;

            // Callers pass only Left or Right; any other style keeps an X of 0.
            float xPos = 0f;
            switch (position)
            {
                case (MyBookmark.BookmarkStyle.Left):
                    xPos = BookmarkLeftXPosition;
                    break;
                case (MyBookmark.BookmarkStyle.Right):
                    xPos = BookmarkRightXPosition;
                    break;
            }

            // Same teardown as in SetLeftPage and SetRightPage: uncheck the active bookmark if it
            // is leaving, unsubscribe, and remove its button.
            foreach (var removeBookmark in m_bookmarks[position])
            {
                // Ensure removed bookmark is not the highlighted one
                if (ActiveBookmark == removeBookmark)
                {
                    ActiveBookmark.Button.Checked = false;
                    ActiveBookmark = null;
                }

                removeBookmark.OnBookmarkClicked -= bookmark_OnBookmarkClicked;
                Controls.Remove(removeBookmark.Button, false);
            }

            m_bookmarks[position].Clear();

            foreach (var bookmark in bookmarks)
            {
                if (bookmark.Style == position)
                {
                    var pos = bookmark.Button.Position;
                    pos.X = xPos;
                    bookmark.Button.Position = pos;

                    bookmark.OnBookmarkClicked += bookmark_OnBookmarkClicked;
                    Controls.Add(bookmark.Button);
                    m_bookmarks[position].Add(bookmark);
                }
            }

            // After rebuilding, the default bookmark is reselected, even if another bookmark on
            // the page was active.
            if (page.DefaultBookmark != null)
            {
                SelectBookmark(page.DefaultBookmark);
            }
            else if (ActiveBookmark == null && bookmarks.Count > 0)
            {
                SelectBookmark(bookmarks[0]);
            }
        }

        /// <see cref="MyGuiScreenBase.RecreateControls"/>
        public override void RecreateControls(bool constructor)
        {
        }

        private Vector2 ConvertSize(Vector2 originalSize)
        {
            Vector2 OriginalSize = new Vector2(1920, 1080);
            Vector2 AspectRatio = originalSize / OriginalSize;

            float newX = MathHelper.Max(AspectRatio.X, AspectRatio.Y);
            float newY = MathHelper.Min(AspectRatio.X, AspectRatio.Y);

            return new Vector2(newY * 1.3333334f, newX);
        }

        private Vector2 ConvertSize(float x, float y)
        {
            return ConvertSize(new Vector2(x, y));
        }

        #region Button Logic

        private void OnCloseButtonClicked(MyGuiControlImageButton button)
        {                
            this.CloseScreen();
        }

        #endregion
    }
}
