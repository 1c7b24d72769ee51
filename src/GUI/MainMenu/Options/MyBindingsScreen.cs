/*
 * Lets the player view and rebind input shortcuts, working on a private copy of the game's
 * shortcut storage that is written back and saved only when the screen closes. One tab is built
 * for each public control category, holding a three-column grid of control name, first shortcut
 * and second shortcut. Each shortcut button carries a ShortcutInfo in its UserData. A left click
 * opens a capture dialog that polls the input devices every frame and closes once an input is
 * released or an axis moves far enough. Its ShortcutSet event then writes the captured shortcut
 * into the copy, and all buttons are recoloured so that shared shortcuts show in red. A right
 * click clears one slot, and Revert reloads the default controls into the copy.
 */
using Sandbox.Game;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions.Input;
using VRage.Game.Input;
using VRage.Input;
using VRage.Input.Devices.Joystick;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.MainMenu.Options
{
    /// <summary>
    /// Options screen for bindings; its constructor loads skin styles and tooltips, then builds
    /// every control through RecreateControls.
    /// </summary>
    public class MyBindingsScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Value type kept in each shortcut button's UserData; changes made to a copy take effect
        /// only after the copy is assigned back to UserData, as the assignment handler and
        /// ClearShortcut do.
        /// </summary>
        private struct ShortcutInfo
        {
            public MyStringHash Action;

            public VRage.Input.Input.MyShortcut Shortcut;

            public string ActionName;

            /// <summary>
            /// Column the button edits: 0 for the first shortcut, 1 for the second, passed
            /// unchanged to AssignShortcut.
            /// </summary>
            public int Slot;
        }

        /// <summary>
        /// Modal capture dialog: its one button is relabelled Cancel, and it closes as soon as
        /// HandleInput accepts an input, reporting the result through ShortcutSet from OnClosed.
        /// </summary>
        private class ShortcutAssignmentMessageBox : MyMedievalMessageBox
        {
            /// <summary>
            /// Copy of the clicked button's info; its Shortcut is overwritten with the captured
            /// value just before ShortcutSet is raised.
            /// </summary>
            private ShortcutInfo m_info;

            /// <summary>
            /// Combination built up while the dialog is open: modifier flags are refreshed every
            /// frame and the input source and key code are set when something triggers; Draw shows
            /// it live.
            /// </summary>
            private VRage.Input.Input.MyShortcut m_currentShortcut;

            /// <summary>
            /// The old/new list pairs hold what was down last frame and what is down this frame; an
            /// entry in old but not in new was just released, and that release is what triggers a
            /// capture.
            /// </summary>
            private List<MyKeys> m_oldKeys = new List<MyKeys>();

            private List<MyKeys> m_newKeys = new List<MyKeys>();

            private List<MyMouseButtons> m_oldMouseButtons = new List<MyMouseButtons>();

            private List<MyMouseButtons> m_newMouseButtons = new List<MyMouseButtons>();

            /// <summary>
            /// Refilled every frame from the input system; it is not double-buffered because axes
            /// trigger on magnitude, not on release.
            /// </summary>
            private List<MyMouseAxes> m_mouseAxesChanged = new List<MyMouseAxes>();

            private List<MyJoystickButtons> m_oldJoystickButtons = new List<MyJoystickButtons>();

            private List<MyJoystickButtons> m_newJoystickButtons = new List<MyJoystickButtons>();

            private List<MyJoystickAxes> m_joystickAxesChanged = new List<MyJoystickAxes>();

            /// <summary>
            /// Raised only from OnClosed and only when the captured shortcut is valid.
            /// </summary>
            public event Action<ShortcutInfo, VRage.Input.Input.MyShortcut> ShortcutSet;

            public ShortcutAssignmentMessageBox(ShortcutInfo info, StringBuilder caption)
                : base(MyTexts.GetString(MyCommonTexts.AssignControlKeyboard), caption.ToString(), MyMessageBoxButtons.OK, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, null)
            {
                // Fixed dialog size in screen-relative units, independent of the caption length.
                UpdateSize(new Vector2(0.5f, 0.24f));
                SetButtonText(0, MyCommonTexts.Cancel);
                m_info = info;
                // Appends the cancel handler to any existing result callback instead of replacing
                // it, so the base behaviour still runs when the only button is pressed.
                ResultCallback = (ResultDelegate)Delegate.Combine(ResultCallback, new ResultDelegate(HandleCancelClicked));
            }

            /// <summary>
            /// Resets the captured combination to the default value before closing, so any
            /// modifiers gathered so far are not reported by OnClosed as a new shortcut.
            /// </summary>
            private void HandleCancelClicked(MyDialogResult result)
            {
                m_currentShortcut = default(VRage.Input.Input.MyShortcut);
                CloseScreen();
            }

            /// <summary>
            /// Checks devices in a fixed priority order: mouse buttons, mouse axes, joystick
            /// buttons, joystick axes, then keyboard. The first input that SetShortcut accepts
            /// closes the dialog and ends the frame early, so lower-priority devices are ignored in
            /// that frame.
            /// </summary>
            public override void HandleInput(bool receivedFocusInThisUpdate)
            {
                base.HandleInput(receivedFocusInThisUpdate);
                // Once CloseScreen has run, the dialog stops capturing, so a second input cannot
                // overwrite the shortcut during the closing animation.
                if (base.State == MyGuiScreenState.CLOSING || base.State == MyGuiScreenState.HIDING)
                {
                    return;
                }
                // Modifiers are sampled fresh every frame, so the ones held at the moment another
                // input is released are combined with it, for example Ctrl held while releasing
                // the middle mouse button.
                m_currentShortcut.Control = MyInput.Static.IsAnyCtrlKeyDown();
                m_currentShortcut.Shift = MyInput.Static.IsAnyShiftKeyDown();
                m_currentShortcut.Alt = MyInput.Static.IsAnyAltKeyDown();
                MyInput.Static.GetMouseButtonsPressed(m_newMouseButtons);
                foreach (MyMouseButtons mouseButton in m_oldMouseButtons)
                {
                    // Only buttons that were down last frame and are up now, and that the input
                    // system reports as bindable, are considered.
                    if (!m_newMouseButtons.Contains(mouseButton) && MyInput.Static.IsMouseButtonValid(mouseButton))
                    {
                        m_currentShortcut.Input.Source = VRage.Input.Input.MyInputSource.Mouse;
                        m_currentShortcut.Input.KeyCode = (byte)mouseButton;
                        // If SetShortcut refuses, for instance a left click released over the
                        // Cancel button, the loop goes on to the other released buttons.
                        if (SetShortcut())
                        {
                            return;
                        }
                    }
                }
                MyInput.Static.GetMouseAxesChanged(m_mouseAxesChanged);
                if (m_mouseAxesChanged.Count > 0)
                {
                    // Offset and wheel axes are dropped, so only the remaining axes can be bound.
                    m_mouseAxesChanged.Remove(MyMouseAxes.OffsetX);
                    m_mouseAxesChanged.Remove(MyMouseAxes.OffsetY);
                    m_mouseAxesChanged.Remove(MyMouseAxes.Wheel);
                    MyMouseAxes bestMouseAxis = (MyMouseAxes)0;
                    // Threshold on the absolute reading; an axis must exceed 12 and beat every
                    // other axis. With readings 5 and 20, the axis reading 20 wins. If all
                    // readings stay at 12 or below, the best axis stays 0 and nothing is bound
                    // this frame.
                    float largestMouseReading = 12f;
                    foreach (MyMouseAxes mouseAxis in m_mouseAxesChanged)
                    {
                        float mouseReading = Math.Abs(MyInput.Static.GetInputAnalogValue(new VRage.Input.Input.MyInputValue(mouseAxis)));
                        if (mouseReading > largestMouseReading)
                        {
                            bestMouseAxis = mouseAxis;
                            largestMouseReading = mouseReading;
                        }
                    }
                    // Zero here means no axis passed the threshold.
                    if (bestMouseAxis != 0)
                    {
                        m_currentShortcut.Input.Source = VRage.Input.Input.MyInputSource.MouseAxis;
                        m_currentShortcut.Input.KeyCode = (byte)bestMouseAxis;
                        if (SetShortcut())
                        {
                            return;
                        }
                    }
                }
                MyInput.Static.GetJoystickButtonsPressed(m_newJoystickButtons);
                foreach (MyJoystickButtons joystickButton in m_oldJoystickButtons)
                {
                    // Same release rule as for mouse buttons, filtered by the joystick's own
                    // validity check.
                    if (!m_newJoystickButtons.Contains(joystickButton) && MyInput.Static.IsJoystickButtonValid(joystickButton))
                    {
                        m_currentShortcut.Input.Source = VRage.Input.Input.MyInputSource.Joystick;
                        m_currentShortcut.Input.KeyCode = (byte)joystickButton;
                        if (SetShortcut())
                        {
                            return;
                        }
                    }
                }
                MyInput.Static.GetJoystickAxesChanged(m_joystickAxesChanged);
                if (m_joystickAxesChanged.Count > 0)
                {
                    MyJoystickAxes bestJoystickAxis = MyJoystickAxes.None;
                    // Joystick threshold on the absolute reading: with readings 0.05 and 0.6, only
                    // the 0.6 axis qualifies and is chosen; small drift around the centre never
                    // binds.
                    float largestJoystickReading = 0.1f;
                    foreach (MyJoystickAxes joystickAxis in m_joystickAxesChanged)
                    {
                        float joystickReading = Math.Abs(MyInput.Static.GetInputAnalogValue(new VRage.Input.Input.MyInputValue(joystickAxis)));
                        if (joystickReading > largestJoystickReading)
                        {
                            bestJoystickAxis = joystickAxis;
                            largestJoystickReading = joystickReading;
                        }
                    }
                    if (bestJoystickAxis != 0)
                    {
                        m_currentShortcut.Input.Source = VRage.Input.Input.MyInputSource.JoystickAxis;
                        // The enum value is narrowed to a byte key code, the same way every other
                        // source is stored.
                        m_currentShortcut.Input.KeyCode = (byte)bestJoystickAxis;
                        if (SetShortcut())
                        {
                            return;
                        }
                    }
                }
                MyInput.Static.GetKeysDown(m_newKeys);
                // The side-independent modifier codes are removed, so a released modifier is seen
                // through its left or right key code and the generic code is not reported as well.
                m_newKeys.Remove(MyKeys.Control);
                m_newKeys.Remove(MyKeys.Shift);
                m_newKeys.Remove(MyKeys.Alt);
                foreach (MyKeys oldKey in m_oldKeys)
                {
                    if (!m_newKeys.Contains(oldKey) && MyInput.Static.IsKeyValid(oldKey))
                    {
                        m_currentShortcut.Input.Source = VRage.Input.Input.MyInputSource.Keyboard;
                        m_currentShortcut.Input.KeyCode = (byte)oldKey;
                        // When the released key is itself a modifier, its own flag is cleared so
                        // the binding is the bare key; releasing LeftShift while RightShift is
                        // held still yields plain LeftShift, not Shift+LeftShift.
                        if (oldKey == MyKeys.LeftControl || oldKey == MyKeys.RightControl)
                        {
                            m_currentShortcut.Control = false;
                        }
                        if (oldKey == MyKeys.LeftShift || oldKey == MyKeys.RightShift)
                        {
                            m_currentShortcut.Shift = false;
                        }
                        if (oldKey == MyKeys.LeftAlt || oldKey == MyKeys.RightAlt)
                        {
                            m_currentShortcut.Alt = false;
                        }
                        if (SetShortcut())
                        {
                            return;
                        }
                    }
                }
                // This frame's lists become next frame's old lists through the swap; the old lists
                // are cleared first so that the list reused as the new list starts empty. These
                // lines are skipped when a capture returned early, but the dialog is closing by
                // then.
                m_oldMouseButtons.Clear();
                MyUtils.Swap(ref m_oldMouseButtons, ref m_newMouseButtons);
                m_oldJoystickButtons.Clear();
                MyUtils.Swap(ref m_oldJoystickButtons, ref m_newJoystickButtons);
                m_oldKeys.Clear();
                MyUtils.Swap(ref m_oldKeys, ref m_newKeys);
            }

            /// <summary>
            /// Shows the combination as it is built, including modifiers held alone, and falls back
            /// to the prompt text while the localized string is empty or whitespace.
            /// </summary>
            public override bool Draw()
            {
                string shortcutText = MyKeysToString.ToLocalizedString(m_currentShortcut);
                if (!string.IsNullOrWhiteSpace(shortcutText))
                {
                    Text = shortcutText;
                }
                else
                {
                    Text = MyTexts.GetString(MyCommonTexts.AssignControlKeyboard);
                }
                return base.Draw();
            }

            /// <summary>
            /// Returns true only after accepting the shortcut and closing the dialog; false tells
            /// HandleInput to keep looking.
            /// </summary>
            private bool SetShortcut()
            {
                // A left click over any dialog button is refused, so clicking Cancel is handled as
                // cancelling and is not recorded as a binding to the left mouse button.
                if (m_currentShortcut.Input.GetMouseButtons() == MyMouseButtons.Left)
                {
                    foreach (MyGuiControlImageButton messageBoxButton in MessageBoxButtons)
                    {
                        if (messageBoxButton.IsMouseOver)
                        {
                            return false;
                        }
                    }
                }
                // Rejects combinations the shortcut type itself considers invalid; capture then
                // continues with later inputs or later frames.
                if (!m_currentShortcut.IsValid())
                {
                    return false;
                }
                MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
                CloseScreen();
                return true;
            }

            protected override void OnClosed()
            {
                base.OnClosed();
                // Reports only a valid capture; after Cancel the shortcut was reset, so the
                // outcome depends on how the default value validates.
                if (m_currentShortcut.IsValid())
                {
                    m_info.Shortcut = m_currentShortcut;
                    if (this.ShortcutSet != null)
                    {
                        this.ShortcutSet(m_info, m_currentShortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Skin lookup keys used in the constructor; a missing key leaves the matching style field
        /// null.
        /// </summary>
        private MyStringId m_labelStyleName = MyStringId.GetOrCompute("BindingsControl");

        private MyStringId m_titleLabelStyleName = MyStringId.GetOrCompute("BindingsControlTitle");

        private MyStringId m_buttonStyleName = MyStringId.GetOrCompute("MainMenuButtonDefault");

        private MyStringId m_listboxStyleName = MyStringId.GetOrCompute("ContextMenuListbox");

        private MyGuiControlLabel.StyleDefinition m_labelStyle;

        private MyGuiControlLabel.StyleDefinition m_titleLabelStyle;

        private MyGuiControlImageButton.StyleDefinition m_buttonStyle;

        private MyGuiControlListbox.StyleDefinition m_listboxStyle;

        private MyGuiCompositeTexture m_background;

        /// <summary>
        /// Font for buttons whose shortcut is also bound to another action; it copies the button
        /// font with only the colour changed.
        /// </summary>
        private MyFontStyle m_fontStyleRed;

        /// <summary>
        /// Holds one tab page per public category; the listbox to its left chooses the page through
        /// the integer tab index stored in each item.
        /// </summary>
        private MyTabManager m_tabManager;

        private MyListbox m_tabController;

        /// <summary>
        /// Tabs by category subtype id; it is cleared and refilled each time the categories are
        /// rebuilt.
        /// </summary>
        private Dictionary<MyStringHash, MyTab> m_controlTabs = new Dictionary<MyStringHash, MyTab>(MyStringHash.Comparer);

        /// <summary>
        /// Category grids by category subtype id, valid only between building the categories and
        /// filling in their controls; RefreshShortcuts empties it afterwards.
        /// </summary>
        private Dictionary<MyStringHash, MyGridLayoutPanel> m_tmpLayouts = new Dictionary<MyStringHash, MyGridLayoutPanel>(MyStringHash.Comparer);

        /// <summary>
        /// Every shortcut button, two for each listed control, in the order they were added;
        /// RefreshButtons walks this list.
        /// </summary>
        private List<MyGuiControlImageButton> m_shortcutButtons = new List<MyGuiControlImageButton>();

        /// <summary>
        /// Tooltip for a bound slot (edit or clear); m_assignControlTooltip is used for an empty
        /// slot, which can only be assigned.
        /// </summary>
        private MyTooltip m_editControlTooltip;

        private MyTooltip m_assignControlTooltip;

        /// <summary>
        /// Working copy of the shortcuts; every edit, clear and revert goes here, and it reaches
        /// the game input only in OnClosed.
        /// </summary>
        private MyShortcutStorage m_storage = new MyShortcutStorage();

        /// <summary>
        /// Reused caption buffer; the dialog turns it into a string in its constructor, so
        /// overwriting it for the next dialog does not alter an open one.
        /// </summary>
        private StringBuilder m_assignmentCaption = new StringBuilder();

        private MyFontStyle m_tooltipBold;

        public MyBindingsScreen()
            : base(new Vector2(0.5f, 0.5f), MyGuiConstants.SCREEN_BACKGROUND_COLOR, new Vector2(1f, 0.98f), false)
        {
            base.CanHideOthers = false;
            base.EnabledBackgroundFade = true;
            // Takes the snapshot before any controls exist, because building the buttons reads
            // their text and mappings from this copy.
            m_storage.CopyFrom(MyGameInput.Static.Shortcuts);
            m_isTopScreen = true;
            if (MyGuiSkinManager.Skin != null)
            {
                MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("ScreenBackgroundVertical"), out m_background);
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(m_labelStyleName, out m_labelStyle);
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(m_titleLabelStyleName, out m_titleLabelStyle);
                MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(m_buttonStyleName, out m_buttonStyle);
                MyGuiSkinManager.Skin.ListboxStyles.TryGetValue(m_listboxStyleName, out m_listboxStyle);
                if (m_buttonStyle != null)
                {
                    // Deriving the red font from the button font keeps its size and face, so
                    // flagged buttons differ only in colour.
                    m_fontStyleRed = m_buttonStyle.Normal.Font.Clone(null, null, new Color(192, 0, 0));
                }
                else
                {
                    m_fontStyleRed = MyGuiSkinManager.Skin.DefaultFontStyle.Clone(null, null, new Color(192, 0, 0));
                }
                // Falls back to the default font when the skin has no bold tooltip style.
                if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("TooltipBodyBold"), out m_tooltipBold))
                {
                    m_tooltipBold = MyGuiSkinManager.Skin.DefaultFontStyle;
                }
            }
            m_editControlTooltip = new MyTooltip();
            m_editControlTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_Actions), m_tooltipBold);
            m_editControlTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_LeftClickEdit));
            m_editControlTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_RightClickClear));
            m_assignControlTooltip = new MyTooltip();
            m_assignControlTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_Actions), m_tooltipBold);
            m_assignControlTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_LeftClickAssign));
            base.CloseButtonEnabled = true;
            // Builds all controls at once, which needs the styles and tooltips prepared above.
            RecreateControls(constructor: true);
        }

        public override string GetFriendlyName()
        {
            return "Medieval Bindings Screen";
        }

        /// <summary>
        /// Adds the decorated panel, the tab manager, the category listbox, the categories label
        /// and the Revert button, then fills tabs and buttons through RefreshShortcuts.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            MyGuiCompositeTexture thumbTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
            {
                thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }
            MyGuiCompositeTexture thumbHighlightTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
            {
                thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }
            MyGuiCompositeTexture scrollbarBackgroundTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
            {
                scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }
            MyDecoratedPanel panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Shadows);
            panel.Size = new Vector2(1f, 0.98f);
            panel.Title = MyTexts.GetString(MyMedievalTexts.ScreenBindings_Caption);
            panel.OnTopRightButtonClicked += HandleCloseScreen;
            base.Controls.Add(panel);
            Vector2 tabsPosition = new Vector2(-0.25f, -0.4f);
            Vector2 tabListOffset = new Vector2(0.02f, 0f);
            m_tabManager = new MyTabManager(tabsPosition, new Vector2(0.7f, 0.85f), Vector4.One)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP
            };
            // Right-aligned at a point 0.02 left of the tab area, so the listbox sits just outside
            // it; its height leaves two back-button heights free below for the Revert button.
            m_tabController = new MyListbox(tabsPosition - tabListOffset, new Vector2(0.2f, m_tabManager.Size.Y - MyGuiConstants.BACK_BUTTON_SIZE.Y * 2f), m_listboxStyle)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP
            };
            m_tabController.ApplyStyle(MyStringId.GetOrCompute("BindingsListBox"));
            // Icon size is given in pixels and divided by the optimal GUI size to get normalized
            // units.
            m_tabController.Style.IconSize = new Vector2(32f, 32f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_tabController.ItemsSelected += OnTabSelected;
            m_tabController.ApplyScrollbarStyle(thumbTexture, thumbHighlightTexture, scrollbarBackgroundTexture, new Color(255, 225, 178));
            MyGuiControlLabel categoriesLabel = new MyGuiControlLabel(m_tabController.Position - new Vector2(m_tabController.Size.X, 0.01f), null, MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Label_Categories));
            categoriesLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
            categoriesLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            panel.Controls.Add(categoriesLabel);
            // Must run before selecting an item, because this call fills the listbox.
            RefreshShortcuts();
            if (m_tabController.Items.Count > 0)
            {
                // Marks the first category as selected when there is at least one public category.
                m_tabController.ChangeSelection(new List<bool>
                {
                    true
                });
            }
            // Anchored bottom-right at the listbox's right edge and the tab area's bottom, so it
            // fills the strip left free under the listbox.
            Vector2 revertButtonPosition = new Vector2(m_tabController.PositionX, m_tabManager.PositionY + m_tabManager.Size.Y);
            Vector2 revertButtonSize = new Vector2(0.2f, MyGuiConstants.BACK_BUTTON_SIZE.Y);
            MyGuiControlImageButton revertButton = new MyGuiControlImageButton("Button", revertButtonPosition, revertButtonSize, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM, null, MyTexts.Get(MyCommonTexts.Revert), 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, OnResetClicked);
            revertButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
            panel.Controls.Add(m_tabManager);
            panel.Controls.Add(m_tabController);
            panel.Controls.Add(revertButton);
        }

        private void HandleCloseScreen(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Asks for confirmation first; on Yes the working copy is emptied, the defaults are loaded
        /// and every tab is rebuilt. The game's settings change only when the screen closes.
        /// </summary>
        private void OnResetClicked(MyGuiControlImageButton button)
        {
            MyMessageBox.Show(MyCommonTexts.MessageBoxTextResetControlsToDefault, MyCommonTexts.MessageBoxCaptionResetControlsToDefault, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, delegate (MyDialogResult result)
            {
                if (result == MyDialogResult.Yes)
                {
                    m_storage.ClearData();
                    m_storage.LoadDefaultControls();
                    RefreshShortcuts();
                }
            });
        }

        /// <summary>
        /// Rebuilds the category listbox and tab pages from the public category definitions, and
        /// leaves one empty grid per category in m_tmpLayouts for GetControlDefinitions to fill.
        /// </summary>
        private void GetControlCategoryDefinitions()
        {
            m_tabController.ClearItems();
            foreach (KeyValuePair<MyStringHash, MyTab> controlTab in m_controlTabs)
            {
                // Existing tab contents are cleared before the dictionary is emptied, because
                // GetOrCreateTab below may return the same tab pages again.
                controlTab.Value.Controls.Clear(true);
            }
            m_controlTabs.Clear();
            IEnumerable<MyControlCategoryDefinition> categoryDefinitions = MyDefinitionManager.GetOfType<MyControlCategoryDefinition>();
            if (categoryDefinitions == null)
            {
                return;
            }
            // Counts public categories only, so listbox item n and tab n always refer to the same
            // category; hidden categories leave no gaps.
            int tabIndex = 0;
            foreach (MyControlCategoryDefinition item in categoryDefinitions)
            {
                if (!item.Public)
                {
                    continue;
                }
                MyTooltip myTooltip = new MyTooltip();
                myTooltip.AddTitle(item.DisplayNameText);
                myTooltip.AddLine(string.Empty);
                myTooltip.AddLine(item.DescriptionText);
                m_tabController.Add(new MyListbox.Item(item.DisplayNameText, myTooltip, item.Icons, tabIndex, null));
                MyTab tab = m_tabManager.GetOrCreateTab(tabIndex);
                tab.Caption = new StringBuilder(item.DisplayNameText);
                // The tab border uses the label text colour, with a fixed brown when the label
                // style is missing.
                tab.Border = new MyBorderStyle(true, 2, m_labelStyle != null ? (Color)m_labelStyle.TextColor : new Color(60, 32, 0));
                m_controlTabs[item.Id.SubtypeId] = tab;
                MyGridLayoutPanel grid = new MyGridLayoutPanel(tab.Position, tab.Size)
                {
                    OriginAlign = tab.OriginAlign
                };
                // Three equal columns, each one third of the tab width, with 0.05-high rows; items
                // are resized to fit.
                grid.ItemSize = new Vector2(tab.Size.X / 3f, 0.05f);
                grid.ForceItemResize = true;
                grid.ConstraintType = MyGridLayoutPanel.Constraint.ColumnCount;
                grid.ConstraintValue = 3u;
                // The grid scrolls inside the tab, so long categories stay within the fixed tab
                // size.
                MyScrollablePanel scrollPanel = new MyScrollablePanel(grid);
                scrollPanel.Position = tab.Position;
                scrollPanel.Size = tab.Size;
                scrollPanel.OriginAlign = tab.OriginAlign;
                MyGuiCompositeTexture thumbTexture;
                if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
                {
                    thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
                }
                MyGuiCompositeTexture thumbHighlightTexture;
                if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
                {
                    thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
                }
                MyGuiCompositeTexture scrollbarBackgroundTexture;
                if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
                {
                    scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
                }
                MyVScrollbar scrollbar = new MyVScrollbar(scrollPanel);
                scrollbar.ScrollBarScale = 1f;
                scrollPanel.VerticalScrollbar = scrollbar;
                scrollPanel.ApplyScrollbarStyle(thumbTexture, thumbHighlightTexture, scrollbarBackgroundTexture, new Color(255, 225, 178));
                scrollPanel.ScrollbarOffset = new Vector2(0.01f, 0f);
                // Recalculates the panel's layout after the scrollbar and its offset are set.
                scrollPanel.RefreshInternals();
                MyGuiControlLabel nameTitleLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenBindings_ControlName));
                nameTitleLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.ControlsCenter;
                nameTitleLabel.ApplyStyle(m_titleLabelStyle);
                MyGuiControlLabel firstShortcutTitleLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenBindings_Shortcut1));
                firstShortcutTitleLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.ControlsCenter;
                firstShortcutTitleLabel.ApplyStyle(m_titleLabelStyle);
                MyGuiControlLabel secondShortcutTitleLabel = new MyGuiControlLabel(null, null, MyTexts.GetString(MyMedievalTexts.ScreenBindings_Shortcut2));
                secondShortcutTitleLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.ControlsCenter;
                secondShortcutTitleLabel.ApplyStyle(m_titleLabelStyle);
                tab.Controls.Add(scrollPanel);
                // The header row takes the first three cells: name, shortcut 1, shortcut 2.
                grid.Controls.Add(nameTitleLabel);
                grid.Controls.Add(firstShortcutTitleLabel);
                grid.Controls.Add(secondShortcutTitleLabel);
                m_tmpLayouts[item.Id.SubtypeId] = grid;
                tabIndex++;
            }
        }

        /// <summary>
        /// Adds one row (name label and two shortcut buttons) to its category grid for each control
        /// that is public, has a mapping in the working copy and belongs to a category that got a
        /// grid. Other controls are skipped without notice.
        /// </summary>
        private void GetControlDefinitions()
        {
            IEnumerable<MyControlDefinition> controlDefinitions = MyDefinitionManager.GetOfType<MyControlDefinition>();
            DictionaryReader<MyStringHash, MyShortcutStorage.ShortcutMapping> actionsToShortcuts = m_storage.ActionsToShortcuts;
            if (controlDefinitions == null)
            {
                return;
            }
            foreach (MyControlDefinition item in controlDefinitions)
            {
                // The mapping is looked up by the definition's subtype id, while the buttons store
                // item.ActionId for later assignment.
                if (item.Public && actionsToShortcuts.TryGetValue(item.Id.SubtypeId, out var mapping) && m_tmpLayouts.TryGetValue(item.CategoryId, out var categoryGrid))
                {
                    MyGuiControlLabel nameLabel = new MyGuiControlLabel(null, null, item.DisplayNameText);
                    nameLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.ControlsCenter;
                    nameLabel.SetToolTip(item.DescriptionText);
                    nameLabel.ApplyStyle(m_labelStyle);
                    // The text shows the bound shortcut or the localized "none" text; UserData
                    // records slot 0, the action and the current first shortcut.
                    MyGuiControlImageButton firstButton = new MyGuiControlImageButton("Button", null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, null, 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, OnShortcutButtonClick, GuiSounds.MouseClick, null, false, null, m_buttonStyle)
                    {
                        Text = mapping.First.IsValid() ? MyKeysToString.ToLocalizedString(mapping.First) : MyTexts.GetString(MyCommonTexts.UnknownControl_None),
                        UserData = new ShortcutInfo
                        {
                            Slot = 0,
                            Action = item.ActionId,
                            ActionName = item.DisplayNameText,
                            Shortcut = mapping.First
                        }
                    };
                    // Right click clears this slot; the left-click handler was passed to the
                    // constructor.
                    firstButton.ButtonClickedSecondary += ClearShortcut;
                    firstButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                    MyGuiControlImageButton secondButton = new MyGuiControlImageButton("Button", null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, null, 1f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, OnShortcutButtonClick, GuiSounds.MouseClick, null, false, null, m_buttonStyle)
                    {
                        Text = mapping.Second.IsValid() ? MyKeysToString.ToLocalizedString(mapping.Second) : MyTexts.GetString(MyCommonTexts.UnknownControl_None),
                        UserData = new ShortcutInfo
                        {
                            Slot = 1,
                            Action = item.ActionId,
                            ActionName = item.DisplayNameText,
                            Shortcut = mapping.Second
                        }
                    };
                    secondButton.ButtonClickedSecondary += ClearShortcut;
                    secondButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                    categoryGrid.Controls.Add(nameLabel);
                    categoryGrid.Controls.Add(firstButton);
                    categoryGrid.Controls.Add(secondButton);
                    m_shortcutButtons.Add(firstButton);
                    m_shortcutButtons.Add(secondButton);
                }
            }
        }

        /// <summary>
        /// Full rebuild: the button list is emptied first because the old buttons are discarded
        /// with their tabs, the grids are filled, the temporary grid map is dropped, and then the
        /// conflict colouring is applied.
        /// </summary>
        private void RefreshShortcuts()
        {
            m_shortcutButtons.Clear();
            GetControlCategoryDefinitions();
            GetControlDefinitions();
            m_tmpLayouts.Clear();
            RefreshButtons();
        }

        /// <summary>
        /// Recomputes the colour and tooltip of every button from the working copy, because one
        /// change can create or resolve a conflict on buttons in other tabs.
        /// </summary>
        private void RefreshButtons()
        {
            foreach (MyGuiControlImageButton shortcutButton in m_shortcutButtons)
            {
                ShortcutInfo shortcutInfo = (ShortcutInfo)shortcutButton.UserData;
                HashSet<MyStringHash> shortcutActions = m_storage.GetShortcutActions(shortcutInfo.Shortcut);
                // Flags a button only when its shortcut is valid and the storage returns more than
                // one action for it. For example, if two actions share one key, both of their
                // buttons turn red; if one is later cleared, the other returns to normal on the
                // next refresh.
                if (!shortcutInfo.Shortcut.IsValid() || shortcutActions == null || shortcutActions.Count <= 1)
                {
                    shortcutButton.FontOverride = null;
                    // Unflagged buttons get the edit tooltip when bound and the assign-only
                    // tooltip when empty.
                    if (shortcutInfo.Shortcut != VRage.Input.Input.MyShortcut.Empty)
                    {
                        shortcutButton.SetToolTip(m_editControlTooltip);
                    }
                    else
                    {
                        shortcutButton.SetToolTip(m_assignControlTooltip);
                    }
                    continue;
                }
                shortcutButton.FontOverride = m_fontStyleRed;
                MyTooltip tooltip = CreateDuplicateBindingsTooltip(shortcutActions);
                shortcutButton.SetToolTip(tooltip);
            }
        }

        /// <summary>
        /// Builds the conflict tooltip: a bold warning, one "category - control" line for each
        /// public action sharing the shortcut, then the usual edit and clear hints.
        /// </summary>
        private MyTooltip CreateDuplicateBindingsTooltip(HashSet<MyStringHash> duplicateActions)
        {
            MyTooltip myTooltip = new MyTooltip();
            myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_DuplicateBindingsWarning), m_tooltipBold);
            foreach (MyStringHash duplicateAction in duplicateActions)
            {
                MyControlDefinition myControlDefinition = MyDefinitionManager.Get<MyControlDefinition>(duplicateAction, throwOnNotFound: true);
                // Non-public actions are left out of the list, though RefreshButtons still counts
                // them when deciding to flag the button.
                if (myControlDefinition != null && myControlDefinition.Public)
                {
                    MyControlCategoryDefinition myControlCategoryDefinition = MyDefinitionManager.Get<MyControlCategoryDefinition>(myControlDefinition.CategoryId, throwOnNotFound: true);
                    if (myControlCategoryDefinition != null)
                    {
                        myTooltip.AddLine(myControlCategoryDefinition.DisplayNameText + " - " + myControlDefinition.DisplayNameText);
                    }
                    else
                    {
                        myTooltip.AddLine(myControlDefinition.DisplayNameText);
                    }
                }
            }
            myTooltip.AddLine(string.Empty);
            myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_Actions), m_tooltipBold);
            myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_LeftClickEdit));
            myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.BindingOptionsScreen_Tooltip_RightClickClear));
            return myTooltip;
        }

        /// <summary>
        /// Opens the capture dialog for the clicked slot. The handler captures this button, so the
        /// result is shown on the same button, and the updated info is written back to UserData
        /// because ShortcutInfo is a copied struct.
        /// </summary>
        private void OnShortcutButtonClick(MyGuiControlImageButton button)
        {
            ShortcutInfo shortcutInfo = (ShortcutInfo)button.UserData;
            m_assignmentCaption.Clear();
            m_assignmentCaption.AppendFormat(MyTexts.GetString(MyCommonTexts.AssignControlToActionCaption), shortcutInfo.ActionName);
            ShortcutAssignmentMessageBox shortcutAssignmentMessageBox = new ShortcutAssignmentMessageBox(shortcutInfo, m_assignmentCaption);
            shortcutAssignmentMessageBox.ShortcutSet += delegate (ShortcutInfo info, VRage.Input.Input.MyShortcut shortcut)
            {
                // Ignores results with no action or an invalid shortcut, leaving storage and
                // button as they were.
                if (info.Action != MyStringHash.NullOrEmpty && info.Shortcut.IsValid())
                {
                    m_storage.AssignShortcut(info.Action, info.Shortcut, info.Slot);
                    button.Text = MyKeysToString.ToLocalizedString(info.Shortcut);
                    button.UserData = info;
                    // Other buttons may now share or stop sharing this shortcut, so every button
                    // is recoloured.
                    RefreshButtons();
                }
            };
            MyGuiSandbox.AddScreen(shortcutAssignmentMessageBox);
        }

        /// <summary>
        /// Right-click handler: stores the empty shortcut for this slot, shows "none", writes the
        /// changed struct back and recolours all buttons, since clearing can remove a conflict
        /// elsewhere.
        /// </summary>
        private void ClearShortcut(MyGuiControlImageButton obj)
        {
            ShortcutInfo shortcutInfo = (ShortcutInfo)obj.UserData;
            shortcutInfo.Shortcut = VRage.Input.Input.MyShortcut.Empty;
            m_storage.AssignShortcut(shortcutInfo.Action, shortcutInfo.Shortcut, shortcutInfo.Slot);
            obj.Text = MyTexts.GetString(MyCommonTexts.UnknownControl_None);
            obj.UserData = shortcutInfo;
            RefreshButtons();
        }

        /// <summary>
        /// Listbox items hold their tab index as UserData (set when categories are built); an empty
        /// selection leaves the current tab unchanged.
        /// </summary>
        private void OnTabSelected(MyListbox listbox)
        {
            if (listbox.SelectedItems != null && listbox.SelectedItems.Count != 0)
            {
                m_tabManager.SelectedTab = (int)listbox.SelectedItems[0].UserData;
            }
        }

        /// <summary>
        /// Drops references to the built controls, then commits the working copy to the game's
        /// shortcuts and saves them. Reaching this method always commits, whether or not anything
        /// was changed.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            m_tmpLayouts.Clear();
            m_controlTabs.Clear();
            m_shortcutButtons.Clear();
            MyGameInput.Static.Shortcuts.CopyFrom(m_storage);
            MyGameInput.Static.Shortcuts.Save();
            MyGuiScreenGamePlay.ActiveGameplayScreen = null;
        }
    }
}
