/*
 * Builds a full-screen help screen that lists key bindings grouped by category, with a button that
 * starts the initial quest again. The constructor reads styles and a background from the current
 * skin and then calls RecreateControls. RecreateControls builds a decorated panel holding a tab
 * manager and a list box that picks tabs. GetControlCategoryDefinitions must run before
 * GetControlDefinitions: the first creates one list item, one tab and one three-column grid for
 * each public category and stores each grid in m_tmpLayouts by category subtype id. The second
 * fills those grids with one row per control and then empties the map.
 */
using Medieval.Constants;
using Medieval.Entities.Components.Quests;
using Sandbox;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.Gui;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Game.World;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Game.Definitions.Input;
using VRage.Game.Input;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRage.Game;
using VRageRender;

namespace Medieval.GUI.Screens
{
	/// <summary>
	/// Shows the control bindings by category and lets the player restart the tutorial
	/// </summary>
	public class MyHelpScreen : MyGuiScreenBase
	{
		/// <summary>
		/// Names looked up in the skin's style tables in the constructor.
		/// </summary>
		MyStringId m_labelStyleName = MyStringId.GetOrCompute("BindingsControl");
		MyStringId m_titleLabelStyleName = MyStringId.GetOrCompute("BindingsControlTitle");
		MyStringId m_buttonStyleName = MyStringId.GetOrCompute("MainMenuButtonDefault");
		MyStringId m_listboxStyleName = MyStringId.GetOrCompute("ContextMenuListbox");

		/// <summary>
		/// These stay at their default when there is no skin or the name is missing. Only
		/// m_labelStyle is checked before use, for the tab border color; the others are passed to
		/// ApplyStyle as they are.
		/// </summary>
		private MyGuiControlLabel.StyleDefinition m_labelStyle;
		private MyGuiControlLabel.StyleDefinition m_titleLabelStyle;
		private MyGuiControlImageButton.StyleDefinition m_buttonStyle;
		private MyGuiControlListbox.StyleDefinition m_listboxStyle;

		private MyGuiCompositeTexture m_background;

		// Map binding subtype ids to the tabs
		private Dictionary<MyStringHash, MyTab> m_controlTabs = new Dictionary<MyStringHash, MyTab>(MyStringHash.Comparer);

		// Map the layouts to the subtypeids
		private Dictionary<MyStringHash, MyGridLayoutPanel> m_tmpLayouts = new Dictionary<MyStringHash, MyGridLayoutPanel>(MyStringHash.Comparer);

		/// <summary>
		/// Both are replaced each time RecreateControls runs.
		/// </summary>
		MyTabManager m_tabManager;
		MyListbox m_tabController;

		/// <summary>
		/// The screen is centered and sized 1.0 by 0.98, the same size given to the decorated panel
		/// in RecreateControls.
		/// </summary>
		public MyHelpScreen() : base(
			new Vector2(0.5f, 0.5f),
			MyGuiConstants.SCREEN_BACKGROUND_COLOR,
			new Vector2(1.0f, 0.98f))
		{
			EnabledBackgroundFade = true;
			// Pressing the help action again while this screen is open runs OnHelpScreen, which
			// closes it.
			m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, OnHelpScreen);
			m_isTopScreen = true;

			// TryGetValue leaves each field at its default when the entry is missing, so later
			// code must cope with missing styles.
			if(MyGuiSkinManager.Skin != null)
			{
				MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("ScreenBackgroundHorizontal"), out m_background);
				MyGuiSkinManager.Skin.LabelStyles.TryGetValue(m_labelStyleName, out m_labelStyle);
				MyGuiSkinManager.Skin.LabelStyles.TryGetValue(m_titleLabelStyleName, out m_titleLabelStyle);
				MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(m_buttonStyleName, out m_buttonStyle);
				MyGuiSkinManager.Skin.ListboxStyles.TryGetValue(m_listboxStyleName, out m_listboxStyle);
			}

			CloseButtonEnabled = true;
			// Runs only after the skin lookups, because the controls it builds use those styles.
			RecreateControls(true);
		}


		public override string GetFriendlyName()
		{
			return "Medieval Help Screen";
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			// Each scrollbar texture falls back to the MyGuiConstants default when there is no
			// skin or the skin lacks that entry.
			MyGuiCompositeTexture scrollBarThumbStyle = null;
			if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollBarThumbStyle))
			{
				scrollBarThumbStyle = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
			}

			MyGuiCompositeTexture scrollBarThumbHighlightStyle = null;
			if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollBarThumbHighlightStyle))
			{
				scrollBarThumbHighlightStyle = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
			}

			MyGuiCompositeTexture scrollBarBackground = null;
			if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollBarBackground))
			{
				scrollBarBackground = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
			}


			// The base background is kept unless the skin supplied one.
			if (m_background != null)
			{
				this.BackgroundTexture = m_background;
			}

			MyDecoratedPanel panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Default);
			panel.Size = new Vector2(1.0f, 0.98f);
			panel.Title = MyTexts.GetString(MyMedievalTexts.ScreenHelp_Caption);
			panel.OnTopRightButtonClicked += HandleCloseScreen;

			Controls.Add(panel);

			// tmpBase is the tab manager's top-left corner. The list box is right-top aligned 0.02
			// to its left and has the same height. For example, the tabs start at x = -0.25, so
			// the 0.2-wide list box spans x = -0.47 to -0.27.
			Vector2 tmpBase = new Vector2(-0.25f, -0.4f);
			Vector2 posAdjustment = new Vector2(0.02f, 0.0f);

			m_tabManager = new MyTabManager(tmpBase, new Vector2(0.7f, 0.85f), Vector4.One)
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
			};

			m_tabController = new MyListbox(tmpBase - posAdjustment, new Vector2(0.2f, m_tabManager.Size.Y), m_listboxStyle)
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP
			};

			m_tabController.ApplyStyle(MyStringId.GetOrCompute("BindingsListBox"));
			// Icons are 32 by 32 pixels, divided by GUI_OPTIMAL_SIZE to convert them to GUI units.
			m_tabController.Style.IconSize = new Vector2(32, 32) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_tabController.ItemsSelected += OnTabSelected;
			m_tabController.ApplyScrollbarStyle(scrollBarThumbStyle, scrollBarThumbHighlightStyle, scrollBarBackground, new Color(255, 225, 178));

			// Categories must be built first, because GetControlDefinitions finds its target grids
			// through m_tmpLayouts.
			GetControlCategoryDefinitions();
			GetControlDefinitions();

			// Selecting the first item opens the first category's tab. No item is selected when no
			// public category exists.
			if (m_tabController.Items.Count > 0)
			{
				m_tabController.ChangeSelection(new List<bool> { true });
			}

			panel.Controls.Add(m_tabManager);
			panel.Controls.Add(m_tabController);

			MyGuiControlImageButton tutorialButton = new MyGuiControlImageButton();
			tutorialButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
			tutorialButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
			// Bottom-right aligned 0.01 above the list box's top-right corner, so the button sits
			// directly on top of the list box and matches its width.
			tutorialButton.Position = m_tabController.Position - new Vector2(0, 0.01f);
			tutorialButton.Size = new Vector2(m_tabController.Size.X, tutorialButton.Size.Y);
			tutorialButton.SetTextAndTooltip(new TextTooltipTuple("HelpScreen_RestartTutorial"));
			tutorialButton.ButtonClicked += tutorialButton_ButtonClicked;

			panel.Controls.Add(tutorialButton);
		}

		private void HandleCloseScreen(MyDecoratedPanel obj)
		{
			CloseScreen();
		}


		/// <summary>
		/// Returns without doing anything when there is no session, no local character or no quest
		/// component. A Disabled tutorial setting is changed to Reset before the initial quest is
		/// started again; any other setting is left as it is. The screen then closes.
		/// </summary>
		private void tutorialButton_ButtonClicked(MyGuiControlImageButton obj)
		{
			if (MySession.Static == null || MySession.Static.LocalCharacter == null)
			{
				return;
			}

			MyQuestEntityComponent quests = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
			if (quests == null)
			{
				return;
			}

			if (MySandboxGame.Config.Tutorial == TutorialSetting.Disabled)
			{
				MySandboxGame.Config.Tutorial = TutorialSetting.Reset;
			}

			quests.StartInitialQuest(true);
			CloseScreen();
		}

		void GetControlCategoryDefinitions()
		{
			// Cleared so that a repeated call does not keep tabs from an earlier build.
			m_controlTabs.Clear();

			var categoryDefs = VRage.Game.MyDefinitionManager.GetOfType<MyControlCategoryDefinition>();

			if (categoryDefs == null)
				return;

			// Counts only public categories, so tab indices and list item user data stay
			// contiguous. For example, with categories A (public), B (hidden) and C (public), A
			// gets tab 0 and C gets tab 1.
			int controlTabIndex = 0;

			foreach (var category in categoryDefs)
			{
				// skip cat definition if is it not public
				if (!category.Public)
				{
					continue;
				}

				var tooltip = new MyTooltip();
				tooltip.AddTitle(category.DisplayNameText);
				tooltip.AddLine(string.Empty);
				tooltip.AddLine(category.DescriptionText);

				// create the item
				m_tabController.Add(new MyListbox.Item(category.DisplayNameText, tooltip, category.Icons, controlTabIndex));

				// Create the tab
				MyTab controlTab = m_tabManager.GetOrCreateTab(controlTabIndex);
				controlTab.Caption = new StringBuilder(category.DisplayNameText);
				// The border uses the label text color, or the fixed color (60, 32, 0) when the
				// label style is missing.
				controlTab.Border = new MyBorderStyle(true, 2, m_labelStyle != null ? m_labelStyle.TextColor : new Color(60, 32, 0));
				// Keyed by category subtype id; a second category with the same subtype id
				// overwrites the first entry.
				m_controlTabs[category.Id.SubtypeId] = controlTab;

				// Create the layout
				MyGridLayoutPanel panel = new MyGridLayoutPanel(controlTab.Position, controlTab.Size)
				{
					OriginAlign = controlTab.OriginAlign,
				};

				// With a column constraint of 3, every row holds three cells, each a third of the
				// tab width and 0.05 high: the control name, the first shortcut and the second
				// shortcut.
				panel.ItemSize = new Vector2(controlTab.Size.X / 3, 0.05f);
				panel.ForceItemResize = true;
				panel.ConstraintType = MyGridLayoutPanel.Constraint.Column;
				panel.ConstraintValue = 3;

				// The grid is wrapped in a scrollable panel the size of the tab, so long lists
				// scroll instead of overflowing.
				MyScrollablePanel scrollablePanel = new MyScrollablePanel(panel)
				{
					Position = controlTab.Position,
					Size = controlTab.Size,
					OriginAlign = controlTab.OriginAlign,
				};

				MyGuiCompositeTexture scrollBarThumbStyle = null;
				if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollBarThumbStyle))
				{
					scrollBarThumbStyle = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
				}

				MyGuiCompositeTexture scrollBarThumbHighlightStyle = null;
				if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollBarThumbHighlightStyle))
				{
					scrollBarThumbHighlightStyle = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
				}

				MyGuiCompositeTexture scrollBarBackground = null;
				if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollBarBackground))
				{
					scrollBarBackground = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
				}

				MyVScrollbar verticalScrollbar = new MyVScrollbar(scrollablePanel);
				verticalScrollbar.ScrollBarScale = 1;
				scrollablePanel.VerticalScrollbar = verticalScrollbar;
				scrollablePanel.ApplyScrollbarStyle(scrollBarThumbStyle, scrollBarThumbHighlightStyle, scrollBarBackground, new Color(255, 225, 178));
				scrollablePanel.ScrollbarOffset = new Vector2(0.01f, 0.0f);
				// Called after the scrollbar and offset are set so the panel lays out with them.
				scrollablePanel.RefreshInternals();

				// Column headers
				MyGuiControlLabel controlsLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenHelp_ControlName))
				{
					TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center,
				};

				controlsLabel.ApplyStyle(m_titleLabelStyle);

				MyGuiControlLabel control1Name = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenHelp_Shortcut1))
				{
					TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
				};

				control1Name.ApplyStyle(m_titleLabelStyle);

				MyGuiControlLabel control2Name = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenHelp_Shortcut2))
				{
					TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
				};

				control2Name.ApplyStyle(m_titleLabelStyle);

				controlTab.Controls.Add(scrollablePanel);

				// The header labels are added first, so they form the top row of the grid.
				panel.Controls.Add(controlsLabel);
				panel.Controls.Add(control1Name);
				panel.Controls.Add(control2Name);

				// Recorded here so GetControlDefinitions can add rows to this grid.
				m_tmpLayouts[category.Id.SubtypeId] = panel;

				controlTabIndex++;
			}
		}

		void GetControlDefinitions()
		{
			// ActionsToShortcuts maps a control's subtype id to its first and second shortcut.
			var controlDefs = VRage.Game.MyDefinitionManager.GetOfType<MyControlDefinition>();
			DictionaryReader<MyStringHash, MyShortcutStorage.ShortcutMapping> inputMappings = MyGameInput.Static.Shortcuts.ActionsToShortcuts;

			if (controlDefs == null)
				return;

			foreach (var control in controlDefs)
			{
				// skip control if it is not public
				if (!control.Public && !MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS)
				{
					// Non-public controls are listed only when
					// MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS is set.
					continue;
				}

				MyShortcutStorage.ShortcutMapping mapping;
				MyGridLayoutPanel controlLayout;

				// A row is added only when the control has a shortcut mapping and its category
				// produced a grid. Controls in hidden or unknown categories are therefore dropped,
				// and rows appear in definition order.
				if (inputMappings.TryGetValue(control.Id.SubtypeId, out mapping) && m_tmpLayouts.TryGetValue(control.CategoryId, out controlLayout))
				{
					// Control name
					MyGuiControlLabel controlName = new MyGuiControlLabel(null, null, control.DisplayNameText)
					{
						TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center,
					};
					controlName.SetToolTip(control.DescriptionText);
					controlName.ApplyStyle(m_labelStyle);

					// An invalid shortcut is shown as the localized "none" text instead of a key
					// name.
					MyGuiControlLabel control1Name = new MyGuiControlLabel(null, null, mapping.First.IsValid() ? MyKeysToString.ToLocalizedString(mapping.First) : MyTexts.GetString(MyCommonTexts.UnknownControl_None))
					{
						TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
					};

					control1Name.ApplyStyle(m_labelStyle);

					MyGuiControlLabel control2Name = new MyGuiControlLabel(null, null, mapping.Second.IsValid() ? MyKeysToString.ToLocalizedString(mapping.Second) : MyTexts.GetString(MyCommonTexts.UnknownControl_None))
					{
						TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
					};

					control2Name.ApplyStyle(m_labelStyle);

					controlLayout.Controls.Add(controlName);
					controlLayout.Controls.Add(control1Name);
					controlLayout.Controls.Add(control2Name);
				}
			}

			// The grids now live inside their tabs, so the map is no longer needed and is emptied.
			m_tmpLayouts.Clear();
		}

		private void OnTabSelected(MyListbox listbox)
		{
			// Uses only the first selected item. Its user data is the tab index set in
			// GetControlCategoryDefinitions.
			if (listbox.SelectedItems == null)
				return;
			m_tabManager.SelectedTab = (int)listbox.SelectedItems[0].UserData;
		}

		void OnHelpScreen(ref MyInputContext.ActionEvent action)
		{
			// Plays the close sound, then closes the screen.
			MyGuiAudio.PlaySound(MyGuiSounds.MenuToggleClose);
			CloseScreen();
		}

		protected override void OnClosed()
		{
			base.OnClosed();
			// Clears ActiveGameplayScreen once the screen has closed.
			MyGuiScreenGamePlay.ActiveGameplayScreen = null;
		}
	}
}
