/*
 * Describes one tab of a book: the pages it opens, where it sits and how it looks. It lazily
 * builds an image button and re-raises the button's clicks as OnBookmarkClicked, passing the
 * bookmark itself. Appearance fields are copied into the button only when Button is first read, so
 * they must be set before that. Afterwards only SetPosition keeps the button in step. The Bottom
 * style produces no button at all.
 */
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using Color = VRageMath.Color;

namespace Medieval.GUI.Ingame.Common
{
    public class MyBookmark
    {
        public delegate void BookmarkClickedDelegate(MyBookmark bookmark);

        public enum BookmarkStyle
        {
            Top,
            Left,
            Bottom,
            Right
        }

        public readonly MyStringId BookmarkTopButtonStyleId = MyStringId.GetOrCompute("BookBookmarkTop");
        public readonly MyStringId BookmarkLeftButtonStyleId = MyStringId.GetOrCompute("BookBookmarkLeft");
        public readonly MyStringId BookmarkRightButtonStyleId = MyStringId.GetOrCompute("BookBookmarkRight");
        public MyStringHash BookmarkIdentifier = MyStringHash.NullOrEmpty;
        public Vector2 Position = Vector2.Zero;
        public MyStringId Text = MyStringId.NullOrEmpty;
        public MyStringId Tooltip = MyStringId.NullOrEmpty;
        public Color ColorMask = Color.White;
        /// <summary>
        /// Decides the button's shape and style in CreateButton; it defaults to Top, the first enum
        /// member.
        /// </summary>
        public BookmarkStyle Style;

        public bool ForceSetLeftPage;
        public bool ForceSetRightPage;

        private MyGuiControlImageButton m_button;

        public MyBookPage LeftPage { get; set; }
        public MyBookPage RightPage { get; set; }

        public string ButtonIcon { get; set; }

        /// <summary>
        /// Builds the button on first access and caches it. For Style Bottom, CreateButton returns
        /// null, so every read tries again and yields null.
        /// </summary>
        public MyGuiControlImageButton Button
        {
            get
            {
                if (m_button == null)
                    m_button = CreateButton();

                return m_button;
            }
        }

        public event BookmarkClickedDelegate OnBookmarkClicked;

        public MyBookmark(MyStringHash identifier)
        {
            BookmarkIdentifier = identifier;
        }

        public void SetPosition(Vector2 position)
        {
            Position = position;
            // Reading Button here builds it if needed; with Style Bottom it stays null and is
            // skipped.
            if (Button != null)
                Button.Position = position;
        }

        private MyGuiControlImageButton CreateButton()
        {
            MyGuiControlImageButton button = null;
            switch (Style)
            {
                case BookmarkStyle.Top:
                    // Top tabs are 74 by 128 in pixels at the optimal GUI size, while Left and
                    // Right tabs use the swapped 128 by 74; ConvertSize turns these into
                    // normalized GUI units.
                    button = new MyGuiControlImageButton("Button", null, ConvertSize(74f, 128f), highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
                    button.ApplyStyle(BookmarkTopButtonStyleId);
                    break;
                case BookmarkStyle.Left:
                    button = new MyGuiControlImageButton("Button", null, ConvertSize(128f, 74f), highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
                    button.ApplyStyle(BookmarkLeftButtonStyleId);
                    break;
                case BookmarkStyle.Bottom:
                    break;
                case BookmarkStyle.Right:
                    button = new MyGuiControlImageButton("Button", null, ConvertSize(128f, 74f), highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER);
                    button.ApplyStyle(BookmarkRightButtonStyleId);
                    break;
            }

            if (button == null)
                return null;

            // UserData points back to this bookmark, so code holding only the button can find its
            // owner.
            button.UserData = this;
            button.SetToolTip(Tooltip);
            button.ShowTooltipWhenDisabled = true;
            button.Position = Position;
            button.ColorMask = ColorMask.ToVector4();
            button.Text = MyTexts.GetString(Text);

            // ButtonIcon is read here once; setting it later does not change an already built
            // button.
            button.Icon.Normal = ButtonIcon;
            button.ButtonClicked += bookmarkButton_ButtonClicked;

            return button;
        }

        /// <summary>
        /// Ignores the sender and reports this bookmark, so each subscriber receives the object it
        /// registered on.
        /// </summary>
        private void bookmarkButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            if (OnBookmarkClicked != null)
                OnBookmarkClicked(this);
        }

        public override string ToString()
        {
            return string.Format("Bookmark: {0}", BookmarkIdentifier);
        }
        private Vector2 ConvertSize(Vector2 originalSize)
        {
            const float boardAspectRatio = 1080f / 810f;

            Vector2 optimalSize = new Vector2(1920, 1080);
            Vector2 sizeRatio = originalSize / optimalSize;
            float longSide = MathHelper.Max(sizeRatio.X, sizeRatio.Y);
            float shortSide = MathHelper.Min(sizeRatio.X, sizeRatio.Y);

            return new Vector2(shortSide * boardAspectRatio, longSide);
        }

        /// <summary>
        /// Divides a pixel size by MyGuiConstants.GUI_OPTIMAL_SIZE component-wise to get a size in
        /// normalized GUI units.
        /// </summary>
        private Vector2 ConvertSize(float x, float y)
        {
            return new Vector2(x, y) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
    }
}
