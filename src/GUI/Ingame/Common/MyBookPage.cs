/*
 * Serves as the base control for one page of a book screen. It optionally owns a title label
 * pinned to the top edge and gives subclasses no-op open, close and refresh hooks. Subclasses
 * announce bookmark changes through BookmarksChanged. The Book reference is assigned from outside
 * the class, since its setter is internal.
 */
using Sandbox.Graphics.GUI;
using System.Collections.Generic;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Common
{
    public class MyBookPage : MyGuiControlParent
    {
        public delegate void BookmarksChangedDelegate(MyBookPage page);

        /// <summary>
        /// Created in every case, but placed in Controls only when the constructor asks for it;
        /// IsTitleVisible tests exactly that membership.
        /// </summary>
        protected MyGuiControlLabel m_titleLabel;

        public MyBookScreen Book { get; internal set; }
        public MyBookmark DefaultBookmark { get; protected set; }

        public event BookmarksChangedDelegate BookmarksChanged;

        public MyBookPage(bool addTitleLabel = true)
        {
            m_titleLabel = new MyGuiControlLabel();
            m_titleLabel.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_titleLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTitleLabel"));
            m_titleLabel.AutoEllipsis = true;
            m_titleLabel.Visible = false;

            if (addTitleLabel)
                Controls.Add(m_titleLabel);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // Coordinates are relative to the page centre, so -Size.Y/2 is the top edge and the
            // label sits 0.016 below it.
            m_titleLabel.Position = new Vector2(0, -Size.Y / 2 + 0.016f);
            m_titleLabel.Size = new Vector2(Size.X, m_titleLabel.Size.Y);
        }

        protected override void ClearEvents()
        {
            base.ClearEvents();
            BookmarksChanged = null;
        }

        public virtual void OnPageOpened()
        {

        }

        public virtual void OnPageClosed()
        {

        }

        public virtual void Refresh()
        {

        }

        protected void OnBookmarksChanged()
        {
            if (BookmarksChanged != null)
                BookmarksChanged(this);
        }

        /// <summary>
        /// Returns null unless overridden, so callers must treat null as meaning the page has no
        /// bookmarks.
        /// </summary>
        public virtual IReadOnlyList<MyBookmark> GetBookmarks()
        {
            return null;
        }

        public void SetTitle(string title)
        {
            m_titleLabel.Text = title;
            m_titleLabel.Size = new Vector2(Size.X, m_titleLabel.Size.Y);
            // Hides the label for null or whitespace text, but IsTitleVisible still reports true
            // as long as the label is in Controls.
            m_titleLabel.Visible = !string.IsNullOrWhiteSpace(title);
        }

        public bool IsTitleVisible
        {
            get { return Controls.Contains(m_titleLabel); }
        }
    }
}
