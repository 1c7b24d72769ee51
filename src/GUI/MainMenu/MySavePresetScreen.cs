/*
 * Lets the user name and describe a scenario preset before saving it, with a live preview control
 * beside the form. Edits in the name and description boxes are written straight into the object
 * builder passed to the constructor, which is the same object that gets saved or handed back to
 * MyCustomizeSettingsScreen. Save runs a chain of checks and then calls MyScenarioPresetManager.
 * After a successful save, Update plays a one-second fade and slide, waits 200 ms more and closes
 * the screen. Every cancel path asks for a Yes/No confirmation and then reopens the customize
 * settings screen.
 */
using System;
using System.Text;

namespace Medieval.GUI.MainMenu
{
    #region Using

    using Medieval.GameSystems;
    using Medieval.GUI.MainMenu.ScenarioPresets;
    using Medieval.ObjectBuilders.GameSystems;
    using Sandbox.Definitions;
    using Sandbox.Game.GUI;
    using Sandbox.Game.GUI.Controls;
    using Sandbox.Graphics;
    using Sandbox.Graphics.GUI;
    using Sandbox.Gui;
    using Sandbox.Gui.Layouts;
    using Sandbox.Gui.Skins;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using VRage;
    using VRage.Game;
    using VRage.Library.Utils;
    using VRage.ObjectBuilder;
    using VRage.ObjectBuilders;
    using VRage.Utils;
    using VRageMath;
    #endregion

    public class MySavePresetScreen : MyGuiScreenBase
    {
        #region Fields

        /// <summary>
        /// Only passed on to MyCustomizeSettingsScreen, together with the edited builder, when the
        /// user cancels or clicks Customize.
        /// </summary>
        private MyScenarioPreset m_sourceScenario;
        /// <summary>
        /// Changed in place by UpdateTitle and UpdateDescription; this is the object that
        /// SavePreset writes and the duplicate checks inspect.
        /// </summary>
        private MyObjectBuilder_ScenarioPreset m_scenarioPreset;

        private MyDecoratedPanel m_savePanel;
        private MyGuiControlTextbox m_nameTextbox;
        private MyGuiControlMultilineEditableText m_descriptionTextbox;

        private MyScenarioPresetControl m_presetControl;

        /// <summary>
        /// Non-null only while the post-save fade is running; SavePreset sets it and Update clears
        /// it once the animation reaches 100%.
        /// </summary>
        private DateTime? m_fadeOutStart;
        /// <summary>
        /// Set when the fade ends; the first Update after this moment closes the screen.
        /// </summary>
        private DateTime? m_closeTime;

        /// <summary>
        /// Start point of the preview's slide animation, captured after layout in RecreateControls.
        /// </summary>
        private Vector2 m_presetControlPosition = Vector2.Zero;

        #endregion

        #region Constructors

        /// <summary>
        /// RecreateControls runs here, so every control exists before OnShow touches m_nameTextbox;
        /// scenarioPreset must be non-null because its DisplayName and Description are read at
        /// once.
        /// </summary>
        public MySavePresetScreen(MyScenarioPreset sourceScenario, MyObjectBuilder_ScenarioPreset scenarioPreset)
        {
            m_sourceScenario = sourceScenario;
            m_scenarioPreset = scenarioPreset;

            // Update sets this back to false when the fade finishes, just before the delayed
            // close.
            this.CanHideOthers = true;
            this.EnabledBackgroundFade = false;
            m_isTopScreen = true;

            RecreateControls(true);
        }

        #endregion

        #region Methods

        #region Base Overrides

        public override string GetFriendlyName()
        {
            return "Save Preset Screen";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Each of the three skin lookups falls back to the matching MyGuiConstants texture
            // when the skin has no entry of that name.
            MyGuiCompositeTexture thumbTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
            { thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB; }
            MyGuiCompositeTexture highlightTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out highlightTexture))
            { highlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT; }
            MyGuiCompositeTexture scrollbarTexture;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarTexture))
            { scrollbarTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND; }

            // Sizes here are written in pixels at the optimal resolution and divided by
            // GUI_OPTIMAL_SIZE to get normalized units; only the X component is used, as the
            // layout's content spacing.
            var innerSpacing = new Vector2(30, 25) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            m_savePanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Dark);
            m_savePanel.Position = new Vector2(-250, 0) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_savePanel.Size = new Vector2(600, 600) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_savePanel.Title = MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_PanelTitle);
            
            // The extra 80 px of bottom padding leaves a band below the stacked controls; the Save
            // and Cancel buttons get explicit positions near the bottom edge.
            m_savePanel.Layout = new MyVerticalLayoutBehavior(
                HorizontalAlign: MyHorizontalAlignment.Center,
                padding: m_savePanel.Padding + new MyGuiBorderThickness(0, 0, 0, 80 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y), 
                contentSpacing: innerSpacing.X);
            m_savePanel.OnTopRightButtonClicked += HandleCloseClicked;
            Controls.Add(m_savePanel);

            // One value drives both the number shown in the label and the textbox's MaxLength, so
            // the two cannot drift apart.
            int maxNameCharacters = 20;

            MyLabelledControl nameTextboxControl = new MyLabelledControl(useMargin: true);
            nameTextboxControl.Label = string.Format(MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_LabeledControl_Title), maxNameCharacters);
            nameTextboxControl.Size = new Vector2(600, 105) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            nameTextboxControl.LayoutStyle = MyGuiControlLayoutStyle.LeftAndRight;
            m_savePanel.Controls.Insert(m_savePanel.DecorationLayer, nameTextboxControl);

            m_nameTextbox = new MyGuiControlTextbox();
            m_nameTextbox.ApplyStyle(MyStringId.GetOrCompute("TextboxWithoutBackground"));
            m_nameTextbox.TextScale = 0.9f;
            m_nameTextbox.LayoutStyle = MyGuiControlLayoutStyle.Left;

            // DisplayName may hold a localization id. If it resolves, the localized text is shown;
            // otherwise the raw string is shown as typed.
            if (MyStringId.TryGet(m_scenarioPreset.DisplayName, out var displayName))
            { m_nameTextbox.Text = MyTexts.GetString(displayName); }
            else
            { m_nameTextbox.Text = m_scenarioPreset.DisplayName; }
            // Subscribed after the initial text is set, so that assignment is not handled here;
            // DisplayName and Id keep their incoming values until the user edits the name.
            m_nameTextbox.TextChanged += UpdateTitle;
            m_nameTextbox.MaxLength = maxNameCharacters;
            nameTextboxControl.Child = m_nameTextbox;

            // Description
            MyLabelledControl descTextboxControl = new MyLabelledControl(useMargin: true);
            descTextboxControl.Label = MyTexts.GetString(MyCommonTexts.Description);
            descTextboxControl.LayoutStyle = MyGuiControlLayoutStyle.Left;
            m_savePanel.Controls.Insert(m_savePanel.DecorationLayer, descTextboxControl);

            m_descriptionTextbox = new MyGuiControlMultilineEditableText();
            // The font has to be applied before Autowrap below, because wrapping measures text
            // with this font and text scale.
            m_descriptionTextbox.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
            m_descriptionTextbox.ApplyScrollbarStyle(thumbTexture, highlightTexture, scrollbarTexture, new Color(255, 225, 178));
            m_descriptionTextbox.OnMouseOverChanged += HandleDescriptionMouseOver;
            m_descriptionTextbox.ScrollbarPositionOffset = new Vector2(0.01f, 0);
            m_descriptionTextbox.TextChanged += UpdateDescription;
            m_descriptionTextbox.FocusChanged += UpdateDescriptionFocus;
            m_descriptionTextbox.TextBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_descriptionTextbox.LayoutStyle = MyGuiControlLayoutStyle.Left;
            m_descriptionTextbox.Selectable = true;
            m_descriptionTextbox.CanHaveFocus = true;
            descTextboxControl.Child = m_descriptionTextbox;

            StringBuilder text = new StringBuilder();
            // Same localization-id fallback as the name: the id's text when it resolves, otherwise
            // the raw Description.
            if (MyStringId.TryGet(m_scenarioPreset.Description, out var descriptionStringId))
            { text.Append(MyTexts.Get(descriptionStringId)); }
            else
            { text.Append(m_scenarioPreset.Description); }
            // Line breaks are inserted for the control's current width, font and scale before the
            // text is assigned.
            text.Autowrap((m_descriptionTextbox as MyGuiControlBase).Size.X, m_descriptionTextbox.Font, m_descriptionTextbox.TextScale);
            m_descriptionTextbox.Text = text;

            // Save
            var saveButton = new MyGuiControlImageButton();
            saveButton.ApplyStyle("DecoratedPanel_Button");
            saveButton.Text = MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave);
            saveButton.LayoutStyle = MyGuiControlLayoutStyle.TopAndBottom;
            saveButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            // The origin is the panel centre. X = -0.25 × (width minus horizontal padding) centres
            // Save in the left half of the content area, and Cancel mirrors it with +0.25. Y =
            // half the height minus bottom padding puts the bottom-centre origin on the content's
            // bottom edge.
            saveButton.Position = new Vector2(-0.25f * (m_savePanel.Size.X - m_savePanel.Padding.HorizontalSum), (0.5f * m_savePanel.Size.Y) - m_savePanel.Padding.Bottom);
            saveButton.Size = new Vector2(200, 60) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            saveButton.ButtonClicked += HandleSavePresetClicked;
            m_savePanel.Controls.Add(saveButton);

            // Cancel
            var cancelButton = new MyGuiControlImageButton();
            cancelButton.ApplyStyle("DecoratedPanel_Button");
            cancelButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);
            cancelButton.LayoutStyle = MyGuiControlLayoutStyle.TopAndBottom;
            cancelButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            cancelButton.Position = new Vector2(0.25f * (m_savePanel.Size.X - m_savePanel.Padding.HorizontalSum), (0.5f * m_savePanel.Size.Y) - m_savePanel.Padding.Bottom);
            cancelButton.Size = new Vector2(200, 60) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            cancelButton.ButtonClicked += HandleCancelClicked;
            m_savePanel.Controls.Add(cancelButton);

            // this is the preview control that will show what the preset panel will look like

            m_presetControl = new MyScenarioPresetControl(isDefaultScenario: false);
            // The form panel sits at -250 px and the preview at +400 px, side by side.
            m_presetControl.Position = new Vector2(400, 0) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_presetControl.Size = MyScenarioPresetControl.MaximumSize;
            // The title comes from the textbox, so it is already localized. The description is the
            // builder's raw string, which may be a localization id.
            m_presetControl.Title = m_nameTextbox.Text;
            m_presetControl.Description = m_scenarioPreset.Description;
            m_presetControl.Thumbnail = m_scenarioPreset.Thumbnail;
            m_presetControl.StartImmediately = m_scenarioPreset.StartsImmediately;
            // The preview cannot start a game. Its Customize button returns to the settings
            // screen, and its Delete button goes through the same cancel confirmation.
            m_presetControl.AllowStart = false;
            m_presetControl.OnCustomizeClicked += HandleCustomizePresetClicked;
            m_presetControl.OnDeleteClicked += HandleCancelPresetClicked;
            Controls.Add(m_presetControl);

            // Captured here, after the position is assigned, so the fade in Update slides from the
            // laid-out spot.
            m_presetControlPosition = m_presetControl.Position;
        }

        protected override void OnShow()
        {
            base.OnShow();
            // Focuses the name box with the caret at the end, so typing continues the existing
            // name.
            this.FocusedControl = m_nameTextbox;
            m_nameTextbox.MoveCarriageToEnd();
        }

        protected override void Canceling()
        {
            base.Canceling();
            // The edited builder goes back to the customize screen, so changes made here survive a
            // cancel.
            MyGuiSandbox.AddScreen(new MyCustomizeSettingsScreen(m_sourceScenario, m_scenarioPreset));
        }

        public override bool Update(bool hasFocus)
        {
            bool result = base.Update(hasFocus);
            if (m_fadeOutStart != null)
            {
                // Progress is elapsed wall-clock seconds divided by a one-second duration, clamped
                // to 0..1. At 0.5 s the progress is 0.5, the InOutCircular ease also yields 0.5,
                // so alpha is 0.5 and the preview is halfway to (0, -0.015).
                TimeSpan duration = DateTime.Now - m_fadeOutStart.Value;
                float percentage = (float)duration.TotalSeconds / 1f;
                percentage = MathHelper.Clamp(percentage, 0, 1);

                float trasitionPercentage = InterpolationEquationsF.Interpolate(InterpolationMethod.InOutCircular, 0f, 1f, percentage, null);
                m_savePanel.Alpha = MathHelper.Lerp(1, 0, trasitionPercentage);
                m_presetControl.Position = Vector2.Lerp(m_presetControlPosition, new Vector2(0, -0.015f), trasitionPercentage);

                // At completion the fade state is cleared so this block stops running, and the
                // close is scheduled 200 ms later.
                if (percentage >= 1)
                {
                    m_fadeOutStart = null;
                    
                    CanHideOthers = false;
                    m_closeTime = DateTime.Now + TimeSpan.FromMilliseconds(200);
                }
            }

            // Checked on every Update; the screen closes on the first frame after m_closeTime has
            // passed.
            if(m_closeTime != null && DateTime.Now > m_closeTime)
            {
                m_closeTime = null;
                CloseScreenNow();
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Only starts the fade after the manager call returns; closing the screen is left to
        /// Update.
        /// </summary>
        private void SavePreset()
        {
            MyScenarioPresetManager.Static.SavePreset(m_scenarioPreset);
            m_fadeOutStart = DateTime.Now;
        }

        private void UpdateTitle(MyGuiControlTextbox obj)
        {
            // When stripping changes the text, the cleaned text is written back and nothing else
            // is updated on this call. The preview, DisplayName and Id change only on a call where
            // the text was already clean.
            string newText = MyUtils.StripInvalidChars(obj.Text);
            if (obj.Text != newText)
            {
                obj.Text = newText;
            }
            else
            {
                m_presetControl.Title = newText;
                m_scenarioPreset.DisplayName = newText;
                // The Id is rebuilt from the ScenarioPreset type with the typed name as subtype,
                // so the duplicate checks on Save compare against the current name.
                m_scenarioPreset.Id = new SerializableDefinitionId(MyObjectBuilderType.Parse("MyObjectBuilder_ScenarioPreset"), newText);
                
            }
        }

        private void UpdateDescription(MyGuiControlMultilineEditableText textbox, StringBuilder text)
        {
            // Preview and builder both receive the textbox contents verbatim on every change.
            string newText = text.ToString();
            m_presetControl.Description = newText;
            m_scenarioPreset.Description = newText;
        }

        private void UpdateDescriptionFocus(MyGuiControlBase control, bool hasFocus)
        {
            UpdateDescriptionBoxFont();
        }

        private void UpdateDescriptionBoxFont()
        {
            // Hover or focus, together with Selectable, turns the text white; otherwise the
            // BodySmaller style is applied again. RefreshText runs in both cases so the change
            // shows.
            if ((m_descriptionTextbox.IsMouseOver || m_descriptionTextbox.HasFocus) && m_descriptionTextbox.Selectable)
            {
                m_descriptionTextbox.TextColor = Color.White;
            }
            else
            {
                m_descriptionTextbox.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
            }
            m_descriptionTextbox.RefreshText(false);
        }

        #region Event Handlers

        /// <summary>
        /// Shares UpdateDescriptionBoxFont with the focus handler, so mouse-over and focus decide
        /// the highlight together.
        /// </summary>
        private void HandleDescriptionMouseOver(MyGuiControlBase control, bool isOver)
        {
            UpdateDescriptionBoxFont();
        }


        private void HandleSavePresetClicked(MyGuiControlImageButton obj)
        {
            // Checks run in order and the first failure shows a message and stops: blank or
            // whitespace-only name, then blank description, then a name clashing with a built-in
            // definition, then a clash with a user preset.
            if(string.IsNullOrWhiteSpace(m_scenarioPreset.DisplayName))
            {
                MyMessageBox.Show(
                    MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_EmptyName),
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                    MyMessageBoxButtons.OK,
                    MyMessageBoxIcon.Error,
                    MyMessageBoxDefaultButton.BUTTON1,
                    null
                );
                return;
            }

            if(string.IsNullOrWhiteSpace(m_scenarioPreset.Description))
            {
                MyMessageBox.Show(
                    MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_EmptyDescription),
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                    MyMessageBoxButtons.OK,
                    MyMessageBoxIcon.Error,
                    MyMessageBoxDefaultButton.BUTTON1,
                    null
                );
                return;
            }

            // A clash with a built-in preset definition is a hard error with no option to
            // overwrite.
            if(MyDefinitionManager.Get<MyScenarioPreset>(m_scenarioPreset.Id) != null)
            {
                MyMessageBox.Show(
                    MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_DuplicateDefaultName),
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                    MyMessageBoxButtons.OK,
                    MyMessageBoxIcon.Error,
                    MyMessageBoxDefaultButton.BUTTON1,
                    null
                );
                return;
            }

            // A clash with a user preset asks Yes/No with No as the default, and the answer goes
            // to OverwritePreset; nothing is saved before that answer.
            if (MyScenarioPresetManager.Static.GetUserPreset(m_scenarioPreset.Id) != null)
            {
                MyMessageBox.Show(
                    string.Format(MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_DuplicateCustomName), m_scenarioPreset.DisplayName),
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                    MyMessageBoxButtons.YesNo,
                    MyMessageBoxIcon.Question,
                    MyMessageBoxDefaultButton.BUTTON2,
                    OverwritePreset
                );
                return;
            }
            SavePreset();
        }

        /// <summary>
        /// Any answer other than Yes leaves the screen open and saves nothing.
        /// </summary>
        private void OverwritePreset(MyDialogResult result)
        {
            if(result != MyDialogResult.Yes)
            {
                return;
            }

            SavePreset();
        }

        private void HandleCancelClicked(MyGuiControlImageButton obj)
        {
            // Cancel, the preview's Delete and the panel's close button all show this same
            // confirmation, default No, and route the answer to HandleCancelConfirmation.
            MyMessageBox.Show(
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Description,
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Title,
                    MyMessageBoxButtons.YesNo,
                    MyMessageBoxIcon.Question,
                    MyMessageBoxDefaultButton.BUTTON2,
                    HandleCancelConfirmation);
        }

        private void HandleCustomizePresetClicked(MyScenarioPresetControl scenarioControl)
        {
            // Unlike the cancel paths, Customize asks for no confirmation; it closes this screen
            // and reopens settings with the current edits.
            CloseScreen();
            MyGuiSandbox.AddScreen(new MyCustomizeSettingsScreen(m_sourceScenario, m_scenarioPreset));
        }

        private void HandleCancelPresetClicked(MyScenarioPresetControl scenarioControl)
        {
            MyMessageBox.Show(
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Description,
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Title,
                    MyMessageBoxButtons.YesNo,
                    MyMessageBoxIcon.Question,
                    MyMessageBoxDefaultButton.BUTTON2,
                    HandleCancelConfirmation);
        }

        private void HandleCancelConfirmation(MyDialogResult result)
        {
            // Only Yes goes through Canceling, which also reopens the customize settings screen.
            if (result == MyDialogResult.Yes)
            {
                Canceling();
            }
        }


        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            MyMessageBox.Show(
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Description,
                    MyMedievalTexts.SavePresetsScreen_CancelPreset_Title,
                    MyMessageBoxButtons.YesNo,
                    MyMessageBoxIcon.Question,
                    MyMessageBoxDefaultButton.BUTTON2,
                    HandleCancelConfirmation);
        }

        #endregion

        #endregion
    }
}
