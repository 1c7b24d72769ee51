/*
 * Builds a help page that shows four titled text boxes and carries three bookmarks on its right
 * edge. The constructor creates the bookmarks and calls AddBox four times, and each call appends a
 * header label and a description box to two parallel lists and to m_list. When the page size
 * changes, RefreshInternals sizes each description to fit its wrapped text, stacks the header and
 * description rows from the top of the list, and then resizes the list panel. OnPageOpened points
 * each bookmark at the matching page of the parent, when there is one.
 */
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
	public class MySearchHelpPage : MyBookListPage
	{
		/// <summary>
		/// May be null; OnPageOpened is the only reader and checks it first.
		/// </summary>
		private MySearchIndexPage m_parent;

		private MyBookmark m_helpBookmark;

		private MyBookmark m_advancedBookmark;

		private MyBookmark m_settingsBookmark;

		/// <summary>
		/// Returned by GetBookmarks in insertion order: help, advanced, settings.
		/// </summary>
		private readonly List<MyBookmark> m_bookmarks = new List<MyBookmark>();

		protected MyGuiCompositeTexture m_background;

		/// <summary>
		/// Parallel to m_descriptions: index i of each list belongs to the same row, and AddBox
		/// adds to both so their lengths stay equal, which RefreshInternals depends on.
		/// </summary>
		protected List<MyGuiControlLabel> m_headers = new List<MyGuiControlLabel>();

		protected List<MyGuiControlMultilineText> m_descriptions = new List<MyGuiControlMultilineText>();

		public MySearchHelpPage(MySearchIndexPage parent)
			: base(true)
		{
			m_parent = parent;
			SetTitle(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Tab_Help));
			// Pixel positions divided by GUI_OPTIMAL_SIZE give normalized GUI units; the three
			// bookmarks share x = 648 and sit 100 px apart at y = -200, -100 and 0.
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
			base.DefaultBookmark = m_helpBookmark;
			// This must be set before the AddBox calls below, because each description box takes
			// m_background as its background and RefreshInternals reads that texture's border
			// sizes.
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out m_background))
			{
				m_background = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
			}
			// The order of these calls sets the top-to-bottom order of the rows.
			AddBox(MyMedievalTexts.ScreenSearch_Help_Toolbar, MyMedievalTexts.ScreenSearch_Help_ToolbarDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Limitations, MyMedievalTexts.ScreenSearch_Help_LimitationsDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Usage, MyMedievalTexts.ScreenSearch_Help_UsageDescription);
			AddBox(MyMedievalTexts.ScreenSearch_Help_Bookmarks, MyMedievalTexts.ScreenSearch_Help_BookmarksDescription);
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
			if (m_parent != null)
			{
				// Targets are read from the parent on every open, so the bookmarks follow whatever
				// pages the parent holds at that moment.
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

		/// <summary>
		/// Intentionally empty: the text is fixed in the constructor, and layout happens only in
		/// RefreshInternals.
		/// </summary>
		public override void RefreshContents()
		{
		}

		protected void RefreshInternals()
		{
			// Leaves room for the vertical scrollbar plus a 0.005 margin.
			float contentWidth = base.Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
			float contentHeight = 0f;
			Vector2 headerSize = default(Vector2);
			headerSize.X = contentWidth;
			headerSize.Y = 0.03f;
			Vector2 boxSize = default(Vector2);
			boxSize.X = contentWidth;
			// Placeholder height; each row replaces it with the measured height before use.
			boxSize.Y = 0.2f;
			if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("ResearchInfoText"), out MyFontStyle fontStyle))
			{
				fontStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
			}
			for (int i = 0; i < m_headers.Count; i++)
			{
				MyGuiControlLabel headerLabel = m_headers[i];
				MyGuiControlMultilineText descriptionBox = m_descriptions[i];
				headerLabel.Size = headerSize;
				contentHeight += headerLabel.Size.Y;
				StringBuilder wrappedText = new StringBuilder(descriptionBox.Text.ToString());
				// Wraps a copy of the text to the width inside the background's left and right
				// borders, so the measured height matches the wrapped lines; the box's own text is
				// left as it is.
				wrappedText.Autowrap(boxSize.X - descriptionBox.BackgroundTexture.LeftCenter.SizeGui.X - descriptionBox.BackgroundTexture.RightCenter.SizeGui.X, descriptionBox.Font, descriptionBox.TextScale);
				Vector2 normalizedSize = MyFontHelper.MeasureString(fontStyle, wrappedText);
				// Height is the text height plus the background's minimum height twice, once for
				// top padding and once for bottom; for example, text 0.10 high with MinSizeGui.Y
				// 0.01 gives 0.12.
				boxSize.Y = normalizedSize.Y + 2f * descriptionBox.BackgroundTexture.MinSizeGui.Y;
				descriptionBox.Size = boxSize;
				// The 0.02 matches the gap the second loop puts before the next header; with two
				// rows of header 0.03 and box 0.12, the total is 2 × (0.03 + 0.12 + 0.02) + 0.01 =
				// 0.35.
				contentHeight += descriptionBox.Size.Y + 0.02f;
			}
			contentHeight += 0.01f;
			m_list.Size = new Vector2(contentWidth, contentHeight);
			MyGuiControlBase previousControl = null;
			for (int j = 0; j < m_headers.Count; j++)
			{
				MyGuiControlLabel rowHeader = m_headers[j];
				// The first header goes at the list's top-left corner (-size/2, because the list
				// is centered). Each later control is placed its predecessor's height below the
				// predecessor, with 0.02 added before every header after the first.
				rowHeader.Position = ((previousControl != null) ? new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y + 0.02f) : new Vector2((0f - m_list.Size.X) / 2f, (0f - m_list.Size.Y) / 2f));
				previousControl = rowHeader;
				MyGuiControlMultilineText rowBox = m_descriptions[j];
				rowBox.Position = new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y);
				previousControl = rowBox;
			}
			// The panel fills the page below the title, less 0.03, and is refreshed only after
			// m_list has its final size.
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - 0.03f);
			m_listPanel.RefreshInternals();
		}

		/// <summary>
		/// Only creates and styles the controls and registers them in both lists and in m_list;
		/// their sizes and positions are left to RefreshInternals.
		/// </summary>
		protected void AddBox(MyStringId header, MyStringId description)
		{
			MyGuiControlLabel headerLabel = new MyGuiControlLabel
			{
				OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT
			};
			headerLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			headerLabel.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
			headerLabel.Text = MyTexts.GetString(header);
			m_headers.Add(headerLabel);
			m_list.Controls.Add(headerLabel);
			MyGuiControlMultilineText descriptionBox = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("ResearchInfoText"), null, 0.8f, MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT, null, true, MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_CENTER, null, false, false, null, new MyGuiBorderThickness(0.01f, 0.01f, 0.01f, 0.01f));
			descriptionBox.ApplyFontStyle(MyStringId.GetOrCompute("ResearchInfoText"));
			descriptionBox.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT;
			descriptionBox.ScrollbarPositionOffset = new Vector2(0f, 0.012f);
			descriptionBox.ScrollbarSizeChange = new Vector2(0f, -0.025f);
			// RefreshInternals reads this text back and wraps a copy of it to measure the box
			// height.
			descriptionBox.Text = MyTexts.Get(description);
			descriptionBox.ApplyScrollbarStyle(MyStringId.GetOrCompute("BookVScrollbarThumb"), MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), MyStringId.GetOrCompute("BookVScrollbarBackground"), new Color(255, 225, 178));
			descriptionBox.BackgroundTexture = m_background;
			m_descriptions.Add(descriptionBox);
			m_list.Controls.Add(descriptionBox);
		}
	}
}
