/*
 * Shows news entries from the shared news manager one at a time in a decorated panel, with a
 * title, a date, a wiki-markup body, a page counter and previous/next buttons. The constructor
 * builds the child controls, subscribes to the manager's update event and asks for a refresh,
 * showing a downloading message until OnNewsUpdated reports success or failure. Navigation moves a
 * clamped index and redraws through UpdateText, which reads the entry at that index from the
 * manager. OnSizeChanged lays the children out top to bottom relative to the panel's centre, and
 * OnRemoving drops the event subscription.
 */
using System.Text;
using Medieval.GUI.Controls;
using Sandbox.Game;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Game.News;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.MainMenu;

public class MyNewsControl : MyDecoratedPanel
{
	/// <summary>
	/// Zero-based index into MyNewsManager.Static.News.Entries of the entry on screen; reset to 0
	/// whenever news arrives and kept within 0 to NumberOfEntries - 1 by UpdateCurrentEntryIndex.
	/// </summary>
	private int m_currentIndex;

	private MyGuiControlLabel m_labelTitle;

	private MyGuiControlLabel m_labelDate;

	private MySeparatorControl m_separator;

	private MyGuiControlMultilineText m_textNewsEntry;

	private MyGuiControlLabel m_labelPages;

	private MyGuiControlImageButton m_buttonNext;

	private MyGuiControlImageButton m_buttonPrev;

	private MyGuiControlMultilineText m_textError;

	private MyGuiControlRotatingWheel m_wheelLoading;

	public override MyGuiBorderThickness Padding
	{
		get
		{
			// Each side gets 15 optimal-size pixels converted to normalized units, and then a
			// uniform 0.02 is added on every side; OnSizeChanged reads this property many times
			// for its layout.
			Vector2 topLeft = new Vector2(15f, 15f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			Vector2 bottomRight = new Vector2(15f, 15f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			return new MyGuiBorderThickness(topLeft.X, bottomRight.X, topLeft.Y, bottomRight.Y) + new MyGuiBorderThickness(0.02f);
		}
	}

	public MyNewsControl()
		: base(MyDecoratedPanel.PanelStyle.Default)
	{
		CreateControls();
		// The handler is attached before RefreshNews so that an update raised by the refresh
		// reaches this control.
		MyNewsManager.Static.OnNewsUpdated += OnNewsUpdated;
		MyNewsManager.Static.RefreshNews();
		// This is set after CreateControls because ApplyErrorStyle there copies the skin font
		// colour; white replaces it for the loading message.
		m_textError.TextColor = Color.White;
		m_textError.Text = new StringBuilder("Downloading news...");
	}

	private void CreateControls()
	{
		MyGuiControlLabel.StyleDefinition defaultLabel = null;
		MyGuiCompositeTexture thumbTexture = null;
		MyGuiCompositeTexture thumbHighlightTexture = null;
		MyGuiCompositeTexture scrollbarBackgroundTexture = null;
		// Without a skin, the label style and the three scrollbar textures stay null; with a skin,
		// each texture the skin lacks falls back to the matching MyGuiConstants scrollbar texture.
		if (MyGuiSkinManager.Skin != null)
		{
			defaultLabel = MyGuiSkinManager.Skin.DefaultLabel;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
			{
				thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
			}
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
			{
				thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
			}
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
			{
				scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
			}
		}
		m_labelTitle = new MyGuiControlLabel();
		if (defaultLabel != null)
		{
			m_labelTitle.ApplyStyle(defaultLabel);
		}
		m_labelTitle.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
		base.Controls.Add(m_labelTitle);
		m_labelDate = new MyGuiControlLabel();
		if (defaultLabel != null)
		{
			m_labelDate.ApplyStyle(defaultLabel);
		}
		m_labelDate.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
		base.Controls.Add(m_labelDate);
		m_separator = new MySeparatorControl
		{
			OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
			LineSize = 0.002f,
			Margin = 0.02f,
			Size = new Vector2(base.Size.X, 0.002f),
			ColorMask = new Color(62, 30, 0)
		};
		base.Controls.Add(m_separator);
		m_textNewsEntry = new MyGuiControlMultilineText(null, null, null, null, null, 0.85f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null, selectable: true, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
		m_textNewsEntry.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
		m_textNewsEntry.OnLinkClicked += OnLinkClicked;
		m_textNewsEntry.ApplyScrollbarStyle(thumbTexture, thumbHighlightTexture, scrollbarBackgroundTexture, new Color(255, 225, 178));
		m_textNewsEntry.ScrollbarPositionOffset = new Vector2(0.01f, 0f);
		base.Controls.Add(m_textNewsEntry);
		m_labelPages = new MyGuiControlLabel();
		m_labelPages.Text = "0/0";
		m_labelPages.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
		base.Controls.Add(m_labelPages);
		m_buttonPrev = new MyGuiControlImageButton();
		m_buttonPrev.ApplyStyle("DecoratedPanel_Button");
		m_buttonPrev.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
		m_buttonPrev.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
		m_buttonPrev.Text = "Previous";
		m_buttonPrev.CanHaveFocus = false;
		// Each button only steps the index by one; clamping, button enabling and redrawing happen
		// in UpdateCurrentEntryIndex.
		m_buttonPrev.ButtonClicked += delegate
		{
			UpdateCurrentEntryIndex(-1);
		};
		base.Controls.Add(m_buttonPrev);
		m_buttonNext = new MyGuiControlImageButton();
		m_buttonNext.ApplyStyle("DecoratedPanel_Button");
		m_buttonNext.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
		m_buttonNext.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
		m_buttonNext.Text = "Next";
		m_buttonNext.CanHaveFocus = false;
		m_buttonNext.ButtonClicked += delegate
		{
			UpdateCurrentEntryIndex(1);
		};
		base.Controls.Add(m_buttonNext);
		m_textError = new MyGuiControlMultilineText(null, null, null, null, null, 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, selectable: true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP);
		m_textError.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
		base.Controls.Add(m_textError);
		m_wheelLoading = new MyGuiControlRotatingWheel(null, null, 0.36f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, "Textures\\GUI\\screens\\screen_loading_wheel.dds", drawAlphaMask: true, MyPerGameSettings.GUI.MultipleSpinningWheels, null, 1.5f)
		{
			Visible = false
		};
		base.Controls.Add(m_wheelLoading);
		// Styles are applied last because they write to the labels and text controls created
		// above.
		ApplyTitleStyle(MyStringId.GetOrCompute("NewsTitle"));
		ApplyTextStyle(MyStringId.GetOrCompute("NewsText"));
		ApplyErrorStyle(MyStringId.GetOrCompute("NewsTitle"));
	}

	/// <summary>
	/// Moves the index by delta, clamps it to the valid range and re-enables the buttons to match.
	/// For example, with 3 entries at index 2 and delta +1, the index becomes 3, is clamped back to
	/// 2, Prev stays enabled and Next is disabled.
	/// </summary>
	private void UpdateCurrentEntryIndex(int delta)
	{
		// With no entries, the index is reset and nothing is redrawn, since UpdateText would index
		// an empty list.
		if (MyNewsManager.Static.NumberOfEntries == 0)
		{
			m_currentIndex = 0;
			return;
		}
		m_currentIndex += delta;
		if (m_currentIndex < 0)
		{
			m_currentIndex = 0;
		}
		if (m_currentIndex >= MyNewsManager.Static.NumberOfEntries)
		{
			m_currentIndex = MyNewsManager.Static.NumberOfEntries - 1;
		}
		m_buttonPrev.Enabled = m_currentIndex > 0;
		m_buttonNext.Enabled = m_currentIndex < MyNewsManager.Static.NumberOfEntries - 1;
		UpdateText();
	}

	private void UpdateText()
	{
		// The caller must have set m_currentIndex to a valid entry index before this runs.
		MyNewsEntry newsEntry = MyNewsManager.Static.News.Entries[m_currentIndex];
		m_labelTitle.Text = newsEntry.Title;
		m_labelDate.Text = newsEntry.Date;
		m_textNewsEntry.Clear();
		// The body is cleared first, and then the parser writes the entry's markup into the
		// control passed by ref.
		MyWikiMarkupParser.ParseText(newsEntry.Text, ref m_textNewsEntry);
		m_textNewsEntry.ScrollToTop();
		// The label holds a format string whose parameters are filled in next, so index 0 of 5
		// entries shows "1/5".
		m_labelPages.Text = "{0}/{1}";
		m_labelPages.UpdateFormatParams(m_currentIndex + 1, MyNewsManager.Static.NumberOfEntries);
	}

	private void OnLinkClicked(MyGuiControlBase sender, string url)
	{
		// Links clicked in the body text open through MyGuiSandbox in the mode that asks for
		// confirmation.
		MyGuiSandbox.OpenUrl(url, UrlOpenMode.SteamOrExternalWithConfirm);
	}

	protected override void OnSizeChanged()
	{
		base.OnSizeChanged();
		// Child positions are relative to the panel's centre, so the top-left corner is at
		// (-halfSize.X, -halfSize.Y), pushed inward by the padding.
		Vector2 halfSize = base.Size * 0.5f;
		float rowY = (0f - halfSize.Y + Padding.Top);
		float leftX = (0f - halfSize.X + Padding.Left);
		float rightX = halfSize.X - Padding.Right;
		m_labelTitle.Position = new Vector2(leftX, rowY);
		m_labelDate.Position = new Vector2(rightX, rowY);
		// rowY moves down past the title row and then the separator, so the body starts right
		// beneath them.
		rowY += m_labelTitle.Size.Y;
		m_separator.Position = new Vector2(0f, rowY);
		m_separator.Size = new Vector2(base.Size.X, 0.002f);
		rowY += m_separator.Size.Y;
		// The body gets the full inner width and whatever height is left after the padding, title,
		// separator and button row.
		m_textNewsEntry.Size = new Vector2(base.Size.X - Padding.HorizontalSum, base.Size.Y - Padding.VerticalSum - m_labelTitle.Size.Y - m_separator.Size.Y - m_buttonNext.Size.Y);
		m_textNewsEntry.Position = new Vector2(leftX, rowY);
		// Next is bottom-right aligned at the inner corner and then shifted down by half the
		// bottom padding; Prev shares its Y at the left inner edge.
		m_buttonNext.Position = 0.5f * (base.Size - Padding.SizeChange) + new Vector2(0f, 0.5f * Padding.Bottom);
		m_buttonPrev.Position = new Vector2((-0.5f * base.Size.X) + Padding.Left, m_buttonNext.Position.Y);
		// The page counter is centred horizontally and raised above the button bottoms by 30% of
		// the button height.
		m_labelPages.Position = new Vector2(0f, m_buttonNext.Position.Y - (0.3f * m_buttonNext.Size.Y));
		// The error text covers the same area as the body, so messages appear where entries would
		// be.
		m_textError.Size = m_textNewsEntry.Size;
		m_textError.Position = m_textNewsEntry.Position;
	}

	public override void OnRemoving(bool cleanUp = true)
	{
		// Detaching before base removal stops the static manager from calling into, and keeping a
		// reference to, a removed panel.
		MyNewsManager.Static.OnNewsUpdated -= OnNewsUpdated;
		base.OnRemoving(cleanUp);
	}

	/// <summary>
	/// On failure this clears the entry display, shows the failure text in the error colour and
	/// disables both buttons; on success it hides the message and shows the first entry.
	/// </summary>
	private void OnNewsUpdated(bool isAvailable)
	{
		m_currentIndex = 0;
		m_wheelLoading.Visible = false;
		if (!isAvailable)
		{
			m_labelTitle.Text = string.Empty;
			m_labelDate.Text = string.Empty;
			m_textNewsEntry.Clear();
			m_labelPages.UpdateFormatParams(0, 0);
			m_textError.TextColor = MyGuiConstants.NOTIFICATION_COLOR_ERROR;
			m_textError.Text = MyTexts.Get(MyCommonTexts.NewsDownloadingFailed);
			m_buttonPrev.Enabled = false;
			m_buttonNext.Enabled = false;
		}
		else
		{
			m_textError.Text = new StringBuilder("");
			m_textError.Visible = false;
			m_buttonPrev.Enabled = m_currentIndex > 0;
			m_buttonNext.Enabled = m_currentIndex < MyNewsManager.Static.NumberOfEntries - 1;
			UpdateText();
		}
	}

	public void ApplyTitleStyle(MyStringId style)
	{
		// An empty style id leaves both labels unchanged.
		if (!(style == MyStringId.NullOrEmpty))
		{
			m_labelDate.ApplyStyle(style);
			m_labelTitle.ApplyStyle(style);
		}
	}

	public void ApplyTextStyle(MyStringId style)
	{
		// This does nothing without a skin; otherwise it looks up the skin's NewsText font style,
		// falls back to the skin default, and copies its font, colour and scale onto the body
		// text.
		if (style == MyStringId.NullOrEmpty || MyGuiSkinManager.Skin == null)
		{
			return;
		}
		if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("NewsText"), out var fontStyle))
		{
			fontStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
		}
		if (fontStyle != null && m_textNewsEntry != null)
		{
			m_textNewsEntry.Font = fontStyle.Font;
			m_textNewsEntry.TextColor = fontStyle.Color;
			m_textNewsEntry.TextScale = fontStyle.Size;
		}
	}

	public void ApplyErrorStyle(MyStringId style)
	{
		// This works like ApplyTextStyle, but the font, colour and scale go to the error text.
		if (style == MyStringId.NullOrEmpty || MyGuiSkinManager.Skin == null)
		{
			return;
		}
		if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("NewsText"), out var fontStyle))
		{
			fontStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
		}
		if (fontStyle != null && m_textNewsEntry != null)
		{
			m_textError.Font = fontStyle.Font;
			m_textError.TextColor = fontStyle.Color;
			m_textError.TextScale = fontStyle.Size;
		}
	}
}
