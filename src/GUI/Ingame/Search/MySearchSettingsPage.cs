/*
 * Builds the search settings page: two checkbox rows and a button that resets the bookmarks. The
 * checkboxes start from the parent's settings and pass every change back to the parent through its
 * ShowAvailableItemOnly and ShowAdvancedTooltips methods. The reset button asks for confirmation
 * before the parent resets the bookmarks. OnSizeChanged places each label at the list's left edge
 * and each checkbox at its right edge, and puts the button at the page's bottom centre.
 */
using Medieval.GUI.Ingame.Common;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
	public class MySearchSettingsPage : MyBookListPage
	{
		/// <summary>
		/// Text color mask applied to both labels.
		/// </summary>
		protected static Color DefaultColor = ColorExtensions.HexToColor("3C2000");

		/// <summary>
		/// May be null; every method that uses it checks it first, so without a parent the controls
		/// change nothing outside this page.
		/// </summary>
		private MySearchIndexPage m_parent;

		private MyGuiControlCheckbox m_onlyShowAvailable;

		private MyGuiControlLabel m_onlyShowAvailableLabel;

		private MyGuiControlCheckbox m_showAdvancedTooltips;

		private MyGuiControlLabel m_showAdvancedTooltipsLabel;

		private MyGuiControlImageButton m_resetBookmarks;

		public MySearchSettingsPage(MySearchIndexPage parent)
			: base(true)
		{
			m_parent = parent;
			SetTitle(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Tab_Settings));
			m_onlyShowAvailable = new MyGuiControlCheckbox(null, null, null, isChecked: false, MyGuiControlCheckboxStyleEnum.Default);
			m_onlyShowAvailable.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
			m_onlyShowAvailable.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_RIGHT;
			m_onlyShowAvailable.Visible = true;
			// With no parent this starts checked, while the advanced-tooltips box below starts
			// unchecked.
			m_onlyShowAvailable.IsChecked = (m_parent == null || m_parent.Settings.ShowAvailableOnly);
			m_onlyShowAvailable.OnCheckedChanged += OnOnlyShowAvailableChanged;
			m_onlyShowAvailable.SetToolTip(MyMedievalTexts.ScreenSearch_Settings_OnlyShowAvailable_Tooltip);
			m_list.Controls.Add(m_onlyShowAvailable);
			m_onlyShowAvailableLabel = new MyGuiControlLabel();
			m_onlyShowAvailableLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			m_onlyShowAvailableLabel.ColorMask = DefaultColor;
			m_onlyShowAvailableLabel.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT;
			m_onlyShowAvailableLabel.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_Settings_OnlyShowAvailable);
			m_onlyShowAvailableLabel.Visible = true;
			m_list.Controls.Add(m_onlyShowAvailableLabel);
			m_showAdvancedTooltips = new MyGuiControlCheckbox(null, null, null, isChecked: false, MyGuiControlCheckboxStyleEnum.Default);
			m_showAdvancedTooltips.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
			m_showAdvancedTooltips.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_RIGHT;
			m_showAdvancedTooltips.Visible = true;
			m_showAdvancedTooltips.IsChecked = (m_parent != null && m_parent.Settings.ShowAdvancedTooltips);
			m_showAdvancedTooltips.OnCheckedChanged += OnShowAdvancedTooltipsChanged;
			m_showAdvancedTooltips.SetToolTip(MyMedievalTexts.ScreenSearch_Settings_AdvancedTooltips_Tooltip);
			m_list.Controls.Add(m_showAdvancedTooltips);
			m_showAdvancedTooltipsLabel = new MyGuiControlLabel();
			m_showAdvancedTooltipsLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			m_showAdvancedTooltipsLabel.ColorMask = DefaultColor;
			m_showAdvancedTooltipsLabel.OriginAlign = MyGuiDrawAlignEnum.VERTICAL_CENTER | MyGuiDrawAlignEnum.HORIZONTAL_LEFT;
			m_showAdvancedTooltipsLabel.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_Settings_AdvancedTooltips);
			m_showAdvancedTooltipsLabel.Visible = true;
			m_list.Controls.Add(m_showAdvancedTooltipsLabel);
			// Added to the page's own Controls rather than m_list, so it is positioned in page
			// coordinates; OnSizeChanged repositions it.
			m_resetBookmarks = new MyGuiControlImageButton("Button", new Vector2(0f, base.Size.Y / 2f));
			m_resetBookmarks.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
			// 280×40 px converted to normalized units.
			m_resetBookmarks.Size = new Vector2(280f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_resetBookmarks.SetTextAndTooltip(MyMedievalTexts.ScreenSearch_ResetBookmarks);
			m_resetBookmarks.ButtonClicked += delegate
			{
				ResetBookmarks();
			};
			m_resetBookmarks.Visible = true;
			base.Controls.Add(m_resetBookmarks);
		}

		private void ResetBookmarks()
		{
			// Without a parent the button does nothing and no dialog appears.
			if (m_parent != null)
			{
				MyMessageBox.Show(MyMedievalTexts.ScreenSearch_ResetBookmarksConfirmation, MyCommonTexts.MessageBoxCaptionPleaseConfirm, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, delegate(MyDialogResult result)
				{
					// Only Yes resets the bookmarks; any other result leaves them unchanged.
					if (result == MyDialogResult.Yes)
					{
						m_parent.ResetBookmarks();
					}
				});
			}
		}

		/// <summary>
		/// Empty: the checkbox states are read from the parent only in the constructor.
		/// </summary>
		public override void RefreshContents()
		{
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			float rowWidth = base.Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
			float contentHeight = 0f;
			Vector2 labelSize = default(Vector2);
			labelSize.X = rowWidth;
			labelSize.Y = 0.03f;
			m_onlyShowAvailableLabel.Size = labelSize;
			// Each row's height is the taller of its checkbox and label. The first row adds a 0.01
			// gap and the 0.01 after the second row is bottom padding, so a 0.04 checkbox with a
			// 0.03 label gives 0.05 + 0.04 + 0.01 = 0.10.
			contentHeight += MathHelper.Max(m_onlyShowAvailable.Size.Y, m_onlyShowAvailableLabel.Size.Y) + 0.01f;
			m_showAdvancedTooltipsLabel.Size = labelSize;
			contentHeight += MathHelper.Max(m_showAdvancedTooltips.Size.Y, m_showAdvancedTooltipsLabel.Size.Y);
			contentHeight += 0.01f;
			m_list.Size = new Vector2(rowWidth, contentHeight);
			// Puts the label at the list's top-left corner, shifted down by half the height
			// difference so its center lines up with the checkbox.
			m_onlyShowAvailableLabel.Position = -m_list.Size / 2f + new Vector2(0f, m_onlyShowAvailable.Size.Y / 2f - m_onlyShowAvailableLabel.Size.Y / 2f);
			// The checkbox sits at the top of the list's right edge.
			m_onlyShowAvailable.Position = new Vector2(m_list.Size.X / 2f, (0f - m_list.Size.Y) / 2f);
			MyGuiControlBase firstCheckbox = m_onlyShowAvailable;
			// Moving back by rowWidth takes the label from the checkbox's right-edge x to the left
			// edge; it sits one checkbox height plus 0.01 lower, plus half its own height.
			m_showAdvancedTooltipsLabel.Position = firstCheckbox.Position + new Vector2(0f - rowWidth, firstCheckbox.Size.Y + 0.01f + m_showAdvancedTooltipsLabel.Size.Y / 2f);
			m_showAdvancedTooltips.Position = firstCheckbox.Position + new Vector2(0f, firstCheckbox.Size.Y + 0.01f);
			// The page's bottom centre, recomputed from the new size.
			m_resetBookmarks.Position = new Vector2(0f, base.Size.Y / 2f);
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - 0.03f);
			m_listPanel.RefreshInternals();
		}

		private void OnOnlyShowAvailableChanged(MyGuiControlCheckbox checkbox)
		{
			if (m_parent != null)
			{
				// Sends the checkbox's new state to the parent.
				m_parent.ShowAvailableItemOnly(checkbox.IsChecked);
			}
		}

		private void OnShowAdvancedTooltipsChanged(MyGuiControlCheckbox checkbox)
		{
			if (m_parent != null)
			{
				m_parent.ShowAdvancedTooltips(checkbox.IsChecked);
			}
		}
	}
}
