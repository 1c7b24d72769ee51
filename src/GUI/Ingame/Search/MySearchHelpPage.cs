using System.Collections.Generic;
using System.Text;
using Medieval.GUI.Ingame.Common;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
	/// <summary>
	/// Help page of the search book: a vertical stack of header plus text boxes, and the right-side
	/// tabs for help, advanced search and settings.
	/// </summary>
	public class MySearchHelpPage : MyBookListPage
	{
		private MySearchIndexPage m_parent;

		private MyBookmark m_helpBookmark;

		private MyBookmark m_advancedBookmark;

		private MyBookmark m_settingsBookmark;

		private readonly List<MyBookmark> m_bookmarks = new List<MyBookmark>();

		protected MyGuiCompositeTexture m_background;

		protected List<MyGuiControlLabel> m_headers = new List<MyGuiControlLabel>();

		protected List<MyGuiControlMultilineText> m_descriptions = new List<MyGuiControlMultilineText>();

		public MySearchHelpPage(MySearchIndexPage parent)
			: base(true)
		{
			m_parent = parent;
			SetTitle(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Tab_Help));
			m_helpBookmark = new MyBookmark(MyStringHash.GetOrCompute("SearchHelp"))
			{
				Style = MyBookmark.BookmarkStyle.Right,
				Position = new Vector2(648f, -200f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				ColorMask = MySearchIndexPage.BOOKMARK_COLOR,
				Tooltip = MyMedievalTexts.ScreenSearch_Tab_Help_Tooltip,
				ButtonIcon = "Textures/GUI/Icons/Help.png"
			};
			m_bookmarks.Add(m_helpBookmark);
			m_advancedBookmark = new MyBookmark(MyStringHash.GetOrCompute("SearchAdvanced"))
			{
				Style = MyBookmark.BookmarkStyle.Right,
				Position = new Vector2(648f, -100f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				ColorMask = MySearchIndexPage.BOOKMARK_COLOR,
				Tooltip = MyMedievalTexts.ScreenSearch_Tab_Advanced_Tooltip,
				ButtonIcon = "Textures/GUI/Icons/Advanced_Search.png"
			};
			m_bookmarks.Add(m_advancedBookmark);
			m_settingsBookmark = new MyBookmark(MyStringHash.GetOrCompute("SearchSettings"))
			{
				Style = MyBookmark.BookmarkStyle.Right,
				Position = new Vector2(648f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				ColorMask = MySearchIndexPage.BOOKMARK_COLOR,
				Tooltip = MyMedievalTexts.ScreenSearch_Tab_Settings_Tooltip,
				ButtonIcon = "Textures/GUI/Icons/Settings.png"
			};
			m_bookmarks.Add(m_settingsBookmark);
			// The help tab is the one selected when this page is shown by default.
			base.DefaultBookmark = m_helpBookmark;
			// Falls back to a built-in dark texture when the skin defines no book element
			// background.
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out m_background))
			{
				m_background = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
			}
			// Boxes appear in the order they are added here.
			AddBox(MyMedievalTexts.ScreenSearch_Help_Toolbar, MyMedievalTexts.ScreenSearch_Help_ToolbarDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Limitations, MyMedievalTexts.ScreenSearch_Help_LimitationsDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Usage, MyMedievalTexts.ScreenSearch_Help_UsageDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Bookmarks, MyMedievalTexts.ScreenSearch_Help_BookmarksDescription);
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
			// Tab targets are linked when the page opens rather than in the constructor,
			// presumably because the parent's pages may not all exist yet then.
			if (m_parent != null)
			{
				m_helpBookmark.RightPage = m_parent.HelpPage;
				m_advancedBookmark.RightPage = m_parent.AdvancedPage;
				m_settingsBookmark.RightPage = m_parent.SettingsPage;
			}
		}

		public override IReadOnlyList<MyBookmark> GetBookmarks()
		{
			return m_bookmarks;
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			RefreshInternals();
		}

		public override void RefreshContents()
		{
		}

		protected void RefreshInternals()
		{
			float num = base.Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
			float num2 = 0f;
			Vector2 size = default(Vector2);
			size.X = num;
			size.Y = 0.03f;
			Vector2 vector = default(Vector2);
			vector.X = num;
			vector.Y = 0.2f;
			// Text height is measured with this style; if the skin lacks it, the default font
			// style is used, which may measure differently from what is drawn.
			if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("ResearchInfoText"), out MyFontStyle value))
			{
				value = MyGuiSkinManager.Skin.DefaultFontStyle;
			}
			// m_headers and m_descriptions are filled in pairs by AddBox, so index i refers to the
			// same box in both.
			for (int i = 0; i < m_headers.Count; i++)
			{
				MyGuiControlLabel myGuiControlLabel = m_headers[i];
				MyGuiControlMultilineText myGuiControlMultilineText = m_descriptions[i];
				myGuiControlLabel.Size = size;
				num2 += myGuiControlLabel.Size.Y;
				// Wraps a copy so the control's own text is not changed by measuring.
				StringBuilder stringBuilder = new StringBuilder(myGuiControlMultilineText.Text.ToString());
				// Wrap width excludes the left and right background border widths, so the text
				// fits inside the frame.
				stringBuilder.Autowrap(vector.X - myGuiControlMultilineText.BackgroundTexture.LeftCenter.SizeGui.X - myGuiControlMultilineText.BackgroundTexture.RightCenter.SizeGui.X, myGuiControlMultilineText.Font, myGuiControlMultilineText.TextScale);
				Vector2 normalizedSize = MyFontHelper.MeasureString(value, stringBuilder);
				// Box height is the wrapped text height plus the frame's minimum height top and
				// bottom; for example 0.1 text with a 0.01 frame gives 0.12.
				vector.Y = normalizedSize.Y + 2f * myGuiControlMultilineText.BackgroundTexture.MinSizeGui.Y;
				myGuiControlMultilineText.Size = vector;
				// 0.02 is the gap after each box and must match the gap used when positioning
				// below.
				num2 += myGuiControlMultilineText.Size.Y + 0.02f;
			}
			num2 += 0.01f;
			// The list height is the total of all headers, boxes and gaps, which sets the scroll
			// range.
			m_list.Size = new Vector2(num, num2);
			MyGuiControlBase myGuiControlBase = null;
			for (int j = 0; j < m_headers.Count; j++)
			{
				MyGuiControlLabel myGuiControlLabel2 = m_headers[j];
				// The first header starts at the list's top-left; each later one goes below the
				// previous box plus the 0.02 gap.
				myGuiControlLabel2.Position = ((myGuiControlBase != null) ? new Vector2(myGuiControlBase.Position.X, myGuiControlBase.Position.Y + myGuiControlBase.Size.Y + 0.02f) : new Vector2((0f - m_list.Size.X) / 2f, (0f - m_list.Size.Y) / 2f));
				myGuiControlBase = myGuiControlLabel2;
				MyGuiControlMultilineText myGuiControlMultilineText2 = m_descriptions[j];
				// The description sits right under its header with no gap.
				myGuiControlMultilineText2.Position = new Vector2(myGuiControlBase.Position.X, myGuiControlBase.Position.Y + myGuiControlBase.Size.Y);
				myGuiControlBase = myGuiControlMultilineText2;
			}
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - 0.03f);
			m_listPanel.RefreshInternals();
		}

		/// <summary>
		/// Adds one header and description pair; call RefreshInternals afterwards to size and place
		/// them.
		/// </summary>
		protected void AddBox(MyStringId header, MyStringId description)
		{
			MyGuiControlLabel myGuiControlLabel = new MyGuiControlLabel
			{
				OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT
			};
			myGuiControlLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			myGuiControlLabel.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
			myGuiControlLabel.Text = MyTexts.GetString(header);
			m_headers.Add(myGuiControlLabel);
			m_list.Controls.Add(myGuiControlLabel);
			MyGuiControlMultilineText myGuiControlMultilineText = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("ResearchInfoText"), null, 0.8f, MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT, null, true, MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_CENTER, null, false, false, null, new MyGuiBorderThickness(0.01f, 0.01f, 0.01f, 0.01f));
			myGuiControlMultilineText.ApplyFontStyle(MyStringId.GetOrCompute("ResearchInfoText"));
			myGuiControlMultilineText.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT;
			// The scrollbar offset and size change keep the box's own scrollbar within its frame.
			myGuiControlMultilineText.ScrollbarPositionOffset = new Vector2(0f, 0.012f);
			myGuiControlMultilineText.ScrollbarSizeChange = new Vector2(0f, -0.025f);
			myGuiControlMultilineText.Text = MyTexts.Get(description);
			myGuiControlMultilineText.ApplyScrollbarStyle(MyStringId.GetOrCompute("BookVScrollbarThumb"), MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), MyStringId.GetOrCompute("BookVScrollbarBackground"), new Color(255, 225, 178));
			myGuiControlMultilineText.BackgroundTexture = m_background;
			m_descriptions.Add(myGuiControlMultilineText);
			m_list.Controls.Add(myGuiControlMultilineText);
		}
	}
}
