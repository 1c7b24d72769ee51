/*
 * Provides the base detail page of the search book: a definition's title and description in a
 * scrolling list, plus a back button that returns to the previous detail page. The constructor
 * builds the description header, the multiline text and the button, using the skin's book
 * background texture or a fallback. SetDisplayedDefinition stores the definition, updates what is
 * visible, and enables the button only when the parent's navigation stack holds more than one
 * entry. It then lays out the page through the virtual RefreshInternals, which derived pages
 * override to add their own sections. OnSizeChanged re-runs the same layout, and RefreshContents
 * re-applies the stored definition.
 */
using Medieval.GUI.Helpers;
using Medieval.GUI.Ingame.Common;
using Sandbox.Definitions;
using Sandbox.Gui;
using Sandbox.Gui.Skins;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
	public class MySearchDetailPage : MyBookListPage
	{
		/// <summary>
		/// The index page that owns this page; code here checks it for null before use.
		/// </summary>
		protected MySearchIndexPage m_parent;

		protected MyVisualDefinitionBase m_definition;

		public MyVisualDefinitionBase Definition => m_definition;

		protected MyGuiControlLabel m_descriptionHeader;

		protected MyGuiControlMultilineText m_descriptionMessage;

		protected MyGuiControlImageButton m_interactButton;

		/// <summary>
		/// Shared with derived pages as the frame for their own sections.
		/// </summary>
		protected MyGuiCompositeTexture m_background;

		public MySearchDetailPage(MySearchIndexPage parent)
			: base(addTitleLabel: true)
		{
			m_parent = parent;
			// Falls back to a built-in dark highlight texture when the skin has no book
			// background.
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out m_background))
			{
				m_background = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
			}
			m_descriptionHeader = new MyGuiControlLabel
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP
			};
			m_descriptionHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			m_descriptionHeader.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
			m_descriptionHeader.Text = MyTexts.GetString(MyMedievalTexts.DisplayName_ResearchDetail_Description);
			m_descriptionHeader.Visible = false;
			m_list.Controls.Add(m_descriptionHeader);
			// A read-only text box with its background drawn and 0.01 padding on every side.
			m_descriptionMessage = new MyGuiControlMultilineText(null, null, null, MyStringHash.GetOrCompute("ResearchInfoText"), null, 0.8f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, null, drawBackground: true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, canEdit: false, showTextShadow: false, null, new MyGuiBorderThickness(0.01f, 0.01f, 0.01f, 0.01f));
			m_descriptionMessage.ApplyFontStyle(MyStringId.GetOrCompute("ResearchInfoText"));
			m_descriptionMessage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_descriptionMessage.Visible = false;
			// The offset and size change shift the scrollbar down and shorten it relative to the
			// text box.
			m_descriptionMessage.ScrollbarPositionOffset = new Vector2(0f, 0.012f);
			m_descriptionMessage.ScrollbarSizeChange = new Vector2(0f, -0.025f);
			m_descriptionMessage.ApplyScrollbarStyle(MyStringId.GetOrCompute("BookVScrollbarThumb"), MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), MyStringId.GetOrCompute("BookVScrollbarBackground"), new Color(255, 225, 178));
			m_descriptionMessage.BackgroundTexture = m_background;
			m_list.Controls.Add(m_descriptionMessage);
			m_interactButton = new MyGuiControlImageButton("Button", new Vector2(0f, base.Size.Y / 2f), null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
			m_interactButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			// A pixel size divided by the optimal GUI size gives normalized screen units.
			m_interactButton.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_interactButton.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_Back);
			m_interactButton.Visible = true;
			// The handler is virtual, so derived pages can change what the button does.
			m_interactButton.ButtonClicked += OnInteractButtonClicked;
			base.Controls.Add(m_interactButton);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			// The layout depends on the page size, so it is recomputed on every resize.
			RefreshInternals();
		}

		protected virtual void RefreshInternals()
		{
			float contentWidth = base.Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
			float contentHeight = 0f;
			if (m_descriptionHeader.Visible)
			{
				m_descriptionHeader.Size = new Vector2(contentWidth, 0.03f);
				contentHeight += m_descriptionHeader.Size.Y;
				m_descriptionMessage.Size = new Vector2(contentWidth, 0.2f);
				contentHeight += m_descriptionMessage.Size.Y + 0.01f;
			}
			// A trailing margin; with the description visible the list height is 0.03 + 0.2 + 0.01
			// + 0.01 = 0.25.
			contentHeight += 0.01f;
			m_list.Size = new Vector2(contentWidth, contentHeight);
			MyGuiControlBase previousControl = null;
			// These controls are positioned even when hidden; only their sizes depend on
			// visibility.
			m_descriptionHeader.Position = new Vector2((0f - m_list.Size.X) / 2f, (0f - m_list.Size.Y) / 2f);
			previousControl = m_descriptionHeader;
			m_descriptionMessage.Position = new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y);
			previousControl = m_descriptionMessage;
			m_interactButton.Position = new Vector2(0f, base.Size.Y / 2f);
			// The list panel gets the page height minus the title, the button and a 0.03 margin.
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);
			m_listPanel.RefreshInternals();
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
		}

		public override void OnPageClosed()
		{
			base.OnPageClosed();
		}

		public virtual void SetDisplayedDefinition(MyVisualDefinitionBase definition)
		{
			m_definition = definition;
			// The title height is saved before SetText, which can resize the label, so the label
			// can be reset to full page width at its old height.
			float y = m_titleLabel.Size.Y;
			if (m_definition == null)
			{
				m_titleLabel.Visible = false;
				m_descriptionHeader.Visible = false;
				m_descriptionMessage.Visible = false;
				// Returns without a layout pass, leaving the button state and the positions as
				// they were.
				return;
			}
			m_titleLabel.SetText(m_definition.DisplayNameText, MyGuiControlLabel.TextFittingMode.SHRINK_MIN_SIZE);
			m_titleLabel.Size = new Vector2(base.Size.X, y);
			m_titleLabel.Visible = true;
			// A whitespace-only description hides both the header and the text, though the text is
			// still assigned.
			m_descriptionHeader.Visible = !string.IsNullOrWhiteSpace(m_definition.DescriptionText);
			m_descriptionMessage.Visible = !string.IsNullOrWhiteSpace(m_definition.DescriptionText);
			m_descriptionMessage.Text = new System.Text.StringBuilder(m_definition.DescriptionText);
			// More than one entry on the stack means there is an earlier page to go back to.
			m_interactButton.Enabled = m_parent != null && m_parent.NavigationStack.Count > 1;
			RefreshInternals();
		}

		public override void RefreshContents()
		{
			SetDisplayedDefinition(m_definition);
		}

		/// <summary>
		/// Returns null for a null definition. Otherwise it adds the title and description, then,
		/// when interactable, a blank line and a hint, and, when advanced, the helper's extra info.
		/// </summary>
		protected static MyTooltip CreateTooltip(MyVisualDefinitionBase definition, bool advanced = false, bool interactable = false)
		{
			if (definition == null)
			{
				return null;
			}
			MyTooltip myTooltip = new MyTooltip();
			string displayNameText = definition.DisplayNameText;
			myTooltip.AddTitle(displayNameText);
			myTooltip.AddLine(definition.DescriptionText);
			if (interactable)
			{
				myTooltip.AddLine("");
				myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ShowItemDetailTooltip));
			}
			if (advanced)
			{
				MyTooltipHelper.AddAdvancedTooltipInfo(myTooltip, definition);
			}
			return myTooltip;
		}

		protected virtual void OnInteractButtonClicked(MyGuiControlImageButton button)
		{
			// Does nothing when the page has no parent.
			m_parent?.PreviousDetailPage();
		}
	}
}
