/*
 * Shows one research tree on the book's right-hand page: a title, a description header and a
 * scrollable description inside the base list, and a button below them. SetDisplayedResearch is
 * the single entry point: it shows or hides all three controls and fills in the text, and
 * OnPageOpened and RefreshContents reapply the stored tree through it. RefreshInternals computes
 * the layout from the page size, both on size changes and after each non-null tree is set. The
 * button raises OnShowTreeClicked with the displayed tree.
 */
using Medieval.Definitions.Research;
using Medieval.GUI.Ingame.Common;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Research
{
    public class MyResearchTreeDetailPage : MyBookListPage
    {
        private MyResearchTreeDefinition m_displayedResearch;
        /// <summary>
        /// Color applied to the description header label.
        /// </summary>
        private Color DefaultColor = "3C2000".HexToColor();
        private MyGuiControlImage m_questIcon;
        private MyGuiControlImage m_iconOverlay;
        private MyGuiControlLabel m_descriptionHeader;
        private MyGuiControlMultilineText m_descriptionMessage;
        private MyGuiControlImageButton m_interactButton;
        /// <summary>
        /// Raised by the button only while a tree is displayed, and carries that tree.
        /// </summary>
        public event Action<MyResearchTreeDefinition> OnShowTreeClicked;

        public MyResearchTreeDetailPage(bool addTitleLabel = true)
            : base(addTitleLabel)
        {
            MyGuiCompositeTexture thumb = null;
            // Each texture is looked up by name in the current skin, and a built-in constant is
            // used when the skin lacks it.
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumb))
                thumb = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;

            MyGuiCompositeTexture thumbHighlight = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlight))
                thumbHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;

            MyGuiCompositeTexture background = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out background))
                background = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;

            MyGuiCompositeTexture elementBackground = null;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out elementBackground))
                elementBackground = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;

            // Add the header text
            m_descriptionHeader = new MyGuiControlLabel();
            m_descriptionHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_LEFT;
            m_descriptionHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
            m_descriptionHeader.ColorMask = DefaultColor;

            m_descriptionHeader.Text = MyTexts.GetString(MyMedievalTexts.DisplayName_ResearchDetail_Description);
            // Header, message and button all start hidden until SetDisplayedResearch receives a
            // non-null tree.
            m_descriptionHeader.Visible = false;
            // Header and message go into m_list inside the scrollable panel. The button is added
            // to the page's own Controls, outside the scrolled area.
            m_list.Controls.Add(m_descriptionHeader);

            // Add the message area
            m_descriptionMessage = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("ResearchInfoText"), null, 0.8f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_LEFT, null, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, scrollbarMargin: new MyGuiBorderThickness(0.01f, 0.01f, 0.01f, 0.01f));
            m_descriptionMessage.ApplyFontStyle(MyStringId.GetOrCompute("ResearchInfoText"));
            m_descriptionMessage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_LEFT;
            m_descriptionMessage.Visible = false;
            m_descriptionMessage.ScrollbarPositionOffset = new Vector2(0f, 0.012f);
            m_descriptionMessage.ScrollbarSizeChange = new Vector2(0f, -0.025f);
            m_descriptionMessage.ApplyScrollbarStyle(thumb, thumbHighlight, background, new Color(255, 225, 178));
            m_descriptionMessage.BackgroundTexture = elementBackground;
            m_list.Controls.Add(m_descriptionMessage);

            // Add the Research button
            m_interactButton = new MyGuiControlImageButton("Button", new Vector2(0f, Size.Y / 2), null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM, null, null, 1.08f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER);
            m_interactButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
            m_interactButton.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_interactButton.SetTextAndTooltip(MyMedievalTexts.DisplayName_ResearchDetail_NavigateToTree);
            m_interactButton.Visible = false;
            m_interactButton.ButtonClicked += OnInteractButtonClicked;
            Controls.Add(m_interactButton);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            RefreshInternals();
        }

        /// <summary>
        /// Stacks the header and then the message from the list's top-left corner, leaving room for
        /// the scrollbar plus 0.005 in width. Worked heights: 0.03 + 0.120 + 0.01 + 0.01 = 0.17.
        /// The header then sits at y = -0.085 and the message at -0.085 + 0.03 = -0.055.
        /// </summary>
        private void RefreshInternals()
        {
            float descListXSize = Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
            float listYSize = 0f;

            m_descriptionHeader.Size = new Vector2(descListXSize, 0.03f);
            listYSize += m_descriptionHeader.Size.Y;

            m_descriptionMessage.Size = new Vector2(descListXSize, 0.120f);
            listYSize += m_descriptionMessage.Size.Y + 0.01f;

            listYSize += 0.01f;
            m_list.Size = new Vector2(descListXSize, listYSize);

            // Header
            MyGuiControlBase prev = null;

            m_descriptionHeader.Position = new Vector2(-m_list.Size.X / 2, -m_list.Size.Y / 2);
            prev = m_descriptionHeader;

            // Message Description
            m_descriptionMessage.Position = new Vector2(prev.Position.X, (prev.Position.Y + prev.Size.Y));
            prev = m_descriptionMessage;

            // Interact button
            m_interactButton.Position = new Vector2(0f, Size.Y / 2);

            // The panel gets the page height minus the title, the button and a 0.030 gap, so it
            // ends above the button.
            m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.030f);
            m_listPanel.RefreshInternals();
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();

            // Reapplies the stored tree so visibility and text match it after reopening. A null
            // tree keeps everything hidden.
            SetDisplayedResearch(m_displayedResearch);
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();
        }

        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            // The page has no bookmarks of its own, and a new empty list is returned on each call.
            return (new List<MyBookmark>());
        }

        public void SetDisplayedResearch(MyResearchTreeDefinition researchNode)
        {
            m_displayedResearch = researchNode;

            // Null clears the title, hides all three controls and skips the layout pass.
            if (m_displayedResearch == null)
            {
                SetTitle("");
                m_descriptionHeader.Visible = false;
                m_descriptionMessage.Visible = false;
                m_interactButton.Visible = false;
                return;
            }

            SetTitle(researchNode.DisplayNameText);

            m_descriptionHeader.Visible = true;
            m_descriptionMessage.Visible = true;
            m_interactButton.Visible = true;
            // The description is copied into a new StringBuilder on every call.
            m_descriptionMessage.Text = new StringBuilder(researchNode.DescriptionText);

            RefreshInternals();
        }

        private void OnInteractButtonClicked(MyGuiControlImageButton obj)
        {
            if (m_displayedResearch == null)
                return;

            // Does nothing if no handler is attached.
            if (OnShowTreeClicked != null)
            {
                OnShowTreeClicked.Invoke(m_displayedResearch);
            }
        }

        public override void RefreshContents()
        {
            SetDisplayedResearch(m_displayedResearch);
        }
    }
}
