/*
 * Builds a modal screen of advanced world settings for a medieval session: a decorated panel
 * holding a scrollable two-column table of labelled sliders and checkboxes, with OK and Cancel
 * buttons. A caller fills the controls from a MyObjectBuilder_MedievalSessionSettings with
 * SetSettingsToControls, then reads them back with GetSettingsFromControls after OK, which it
 * learns through OnOkButtonClicked or IsConfirmed. Some sliders hold values in display units that
 * differ from the stored settings, so the two copy methods convert both ways; the solar altitude
 * slider, for example, holds doubled degrees. Each frame, Update keeps the reachability checkbox
 * enabled only while fast travel is checked, and Ctrl-clicking any slider opens a numeric input
 * dialog.
 */
using Sandbox;

using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Graphics.GUI;
using Sandbox.Gui;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using System;
using System.Text;
using VRage;
using VRage.Input;
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;
using Medieval.ObjectBuilders;
using VRage.Game;
using System.Collections.Generic;

namespace Medieval.GUI.MainMenu
{
    public class MyAdvancedWorldSettingsScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Style definitions are read from the current skin in RecreateControls and stay null when
        /// no skin is loaded. AddLabel, AddCheckbox and AddSlider use them whenever no explicit
        /// style is passed.
        /// </summary>
        private MyGuiControlImageButton.StyleDefinition m_buttonStyleDefault;
        private MyGuiControlLabel.StyleDefinition m_labelStyle;
        private MyGuiControlLabel.StyleDefinition m_titleLabelStyle;
        /// <summary>
        /// This key is looked up in the skin's label styles to fill m_titleLabelStyle, which styles
        /// the section headings.
        /// </summary>
        private MyStringId         m_titleLabelStyleName = MyStringId.GetOrCompute("MainMenuTitleLabel");
        private MyGuiControlCheckbox.StyleDefinition m_checkboxStyle;
	    private MyGuiControlSliderBase.StyleDefinition m_sliderStyle;

        /// <summary>
        /// m_mainPanel is the only control added to the screen's Controls. m_parent holds every
        /// table row and is wrapped by m_scrollPanel so the list can scroll inside the panel.
        /// </summary>
        private MyDecoratedPanel m_mainPanel;
        private MyGuiControlScrollablePanel m_scrollPanel;
        private MyGuiControlParent m_parent;       

        /// <summary>
        /// Starts false and becomes true only in OnOkButtonClick, so a screen closed by Cancel or
        /// by the top-right close button reports false.
        /// </summary>
        private bool m_isConfirmed;

        public bool IsConfirmed => m_isConfirmed;
        
        MyGuiControlLabel   m_sliderHintLabel;

        MyGuiControlLabel         m_gameModeLabel;
        MyGuiControlImageButton   m_survivalModeButton;
        MyGuiControlImageButton   m_creativeModeButton;
        MyGuiControlLabel         m_inventoryMultiplierLabel;
        MyGuiControlSlider        m_inventoryMultiplierSlider;

        MyGuiControlImageButton   m_okButton;
        MyGuiControlImageButton   m_cancelButton;

        MyGuiControlLabel         m_maxSaveBackupsLabel;
        MyGuiControlSlider        m_maxSaveBackupsSlider;

        MyGuiControlLabel         m_enableSpectatorLabel;
        MyGuiControlCheckbox      m_enableSpectatorCheckbox;

        MyGuiControlLabel         m_enablePlayerNamesLabel;
        MyGuiControlCheckbox      m_enablePlayerNamesCheckbox;

        MyGuiControlLabel         m_dayDurationLabel;
        MyGuiControlSlider        m_dayDurationSlider;

        MyGuiControlLabel         m_solarAltitudeLabel;
        MyGuiControlSlider        m_solarAltitudeSlider;

        MyGuiControlLabel         m_seasonDurationLabel;
        MyGuiControlSlider        m_seasonDurationSlider;

        MyGuiControlLabel         m_maxFloatingObjectsLabel;
        MyGuiControlSlider        m_maxFloatingObjectsSlider;

        MyGuiControlLabel         m_maxFracturePiecesLabel;
        MyGuiControlSlider        m_maxFracturePiecesSlider;

        MyGuiControlLabel         m_enableStructuralIntegrityLabel;
        MyGuiControlCheckbox      m_enableStructuralIntegrityCheckbox;

        MyGuiControlLabel         m_enableLargeDynamicGridDecayLabel;
        MyGuiControlCheckbox      m_enableLargeDynamicGridDecayCheckbox;

        MyGuiControlLabel         m_maxBotsLabel;
        MyGuiControlSlider        m_maxBotsSlider;

        MyGuiControlLabel         m_enableHostileAILabel;
        MyGuiControlCheckbox      m_enableHostileAICheckbox;

        MyGuiControlLabel         m_enableFastTravelLabel;
        MyGuiControlCheckbox      m_enableFastTravelCheckbox;

        MyGuiControlLabel         m_enableTravelReachabilityLabel;
        MyGuiControlCheckbox      m_enableTravelReachabilityCheckbox;

        #region Public functions
        /// <summary>
        /// Raised after m_isConfirmed is set and before the screen closes, so a handler can still
        /// read the controls with GetSettingsFromControls.
        /// </summary>
        public event Action OnOkButtonClicked;
        #endregion
        /// <summary>
        /// The size is given in pixels at the optimal GUI resolution, scaled to three quarters,
        /// then divided by GUI_OPTIMAL_SIZE to get normalized screen units.
        /// </summary>
        public readonly Vector2 SmallButtonSize = new Vector2(353.5f, 65f) * 0.75f / MyGuiConstants.GUI_OPTIMAL_SIZE;
        /// <summary>
        /// The single-argument Vector2 sets both components, so each spacer is square: 32
        /// optimal-resolution pixels converted by the vertical optimal size.
        /// </summary>
        public readonly Vector2 SpacerSize = new Vector2(32f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

        /// <summary>
        /// Centers the screen at (0.5, 0.5) with a size of 0.67 by 0.97 in normalized units; the
        /// main panel later copies this size.
        /// </summary>
        public MyAdvancedWorldSettingsScreen()
            : base(new Vector2?(new Vector2(0.5f, 0.5f)), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_COLOR), new Vector2?(new Vector2(0.67f, 0.97f)), false, null, 0f, 0f)
        {
            MySandboxGame.Log.WriteLine("MyGuiScreenAdvancedWorldSettingsMedieval.ctor START");

            m_isTopScreen = true;
            EnabledBackgroundFade = true;
            m_isConfirmed = false;
            // Because controls are built here, every control field used by the settings methods is
            // assigned once construction finishes.
            this.RecreateControls();
            MySandboxGame.Log.WriteLine("MyGuiScreenAdvancedWorldSettingsMedieval.ctor END");
        }

        #region Private functions
        /// <summary>
        /// Builds the whole control tree from scratch and reassigns the control fields. It reads
        /// the skin each time it runs, so styles follow whatever skin is active at that moment.
        /// </summary>
        public void RecreateControls()
        {
            Vector2 settingsHintPosition = -Vector2.UnitY * 0.42f;
            MyGuiCompositeTexture thumbTexture = null;

            // Each of the three scrollbar textures comes from the skin when a skin exists and has
            // the entry; otherwise it comes from the built-in constant.
            if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
            {
                thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }

            MyGuiCompositeTexture thumbHighlightTexture = null;

            if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
            {
                thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }

            MyGuiCompositeTexture scrollbarBackgroundTexture = null;

            if (MyGuiSkinManager.Skin == null || !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarBackgroundTexture))
            {
                scrollbarBackgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }

            if (MyGuiSkinManager.Skin != null)
            {
                m_buttonStyleDefault = MyGuiSkinManager.Skin.DefaultButton;
                m_labelStyle = MyGuiSkinManager.Skin.DefaultLabel;
                m_checkboxStyle = MyGuiSkinManager.Skin.DefaultCheckbox;
                m_sliderStyle = MyGuiSkinManager.Skin.DefaultSlider;
                // AddLabel falls back to m_labelStyle whenever this title style is null.
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(m_titleLabelStyleName, out m_titleLabelStyle);
            }

            // This fresh settings object is used only to supply default slider positions; the
            // screen's real values arrive later through SetSettingsToControls.
            MyObjectBuilder_MedievalSessionSettings GameSettings = new MyObjectBuilder_MedievalSessionSettings();

            m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Defined);
            m_mainPanel.Title = MyTexts.GetString(MyCommonTexts.ScreenCaptionAdvancedSettings);

            m_mainPanel.Size = this.Size.Value;
            // The vertical layout uses the panel's own padding plus an extra 53 optimal-resolution
            // pixels at the bottom, leaving a band under the content where the OK and Cancel
            // buttons sit.
            m_mainPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_mainPanel.Padding + new MyGuiBorderThickness(0f, 0f, 0f, 53f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y), 0f);
            m_mainPanel.OnTopRightButtonClicked += HandleCloseClicked;

            Controls.Add(m_mainPanel);

            // The width matches the screen. The 0.75 height is replaced by the table's computed
            // size once all rows exist.
            m_parent = new MyGuiControlParent(null, new Vector2(this.Size.Value.X, 0.75f), null);
            m_parent.LayoutStyle = MyGuiControlLayoutStyle.Stack;

            MyTableLayout table = new MyTableLayout(m_parent, 20f, 10f);

            m_okButton = new MyGuiControlImageButton("Button", size: null, colorMask: null, onButtonClick: OnOkButtonClick, textureVariant: MyGuiControlHighlightType.ACTIVE, toolTip: null, text: MyTexts.Get(MyCommonTexts.Ok), textScale: 1f, textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            m_okButton.ApplyStyle("DecoratedPanel_Button");
            // A horizontal offset of a quarter of the panel width puts OK left of center and
            // Cancel right of it. Vertically, the button sits up from the panel's bottom edge by
            // half the bottom padding plus half its own height.
            m_okButton.Position = new Vector2(-0.25f * m_mainPanel.Size.X, 0.5f * m_mainPanel.Size.Y - 0.5f * m_mainPanel.Padding.Bottom - 0.5f * m_okButton.Size.Y);
            // Marked Overlay rather than Stack, matching the explicit Position set above.
            m_okButton.LayoutStyle = MyGuiControlLayoutStyle.Overlay;

            m_cancelButton = new MyGuiControlImageButton("Button", size: null, colorMask: null, onButtonClick: OnCancelButtonClick, textureVariant: MyGuiControlHighlightType.ACTIVE, toolTip: null, text: MyTexts.Get(MyCommonTexts.Cancel), textScale: 1f, textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            m_cancelButton.ApplyStyle("DecoratedPanel_Button");
            m_cancelButton.Position = new Vector2(0.25f * m_mainPanel.Size.X, 0.5f * m_mainPanel.Size.Y - 0.5f * m_mainPanel.Padding.Bottom - 0.5f * m_cancelButton.Size.Y);
            m_cancelButton.LayoutStyle = MyGuiControlLayoutStyle.Overlay;

            m_sliderHintLabel = AddLabel(MyMedievalTexts.WorldSettings_SliderHint);
            m_sliderHintLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_sliderHintLabel.TextScale = 0.75f;
            m_sliderHintLabel.Position = settingsHintPosition;

            MyGuiControlLabel generalTitleLabel = AddLabel(MyMedievalTexts.WorldSettings_General, m_titleLabelStyle);
            // A one-space label in the title style, widened to 0.2, gives the heading row a second
            // cell like the other two-column rows.
            MyGuiControlLabel generalTitleFiller = AddLabel(MyStringId.GetOrCompute(" "), m_titleLabelStyle);
            generalTitleFiller.Size = new Vector2(0.2f, generalTitleLabel.Size.Y);
            table.CreateNewRowWithControls(generalTitleLabel, generalTitleFiller);

            m_inventoryMultiplierLabel = AddLabel(MyMedievalTexts.WorldSettings_InventoryMultiplier);
            // The range is 1 to 10 with IntValue and zero decimal places, so the label reads like
            // "3x". The default is the settings default truncated to int.
            m_inventoryMultiplierSlider = AddSlider(tooltipId: MyMedievalTexts.ToolTipWorldSettings_InventoryMultiplier, minValue: 1, maxValue: 10, defaultValue: (int)GameSettings.InventorySizeMultiplier, labelText: new StringBuilder("{0}x").ToString());
            m_inventoryMultiplierSlider.IntValue = true;
            m_inventoryMultiplierSlider.LabelDecimalPlaces = 0;
            table.CreateNewRowWithControls(m_inventoryMultiplierLabel, m_inventoryMultiplierSlider);

            m_maxSaveBackupsLabel = AddLabel(MyCommonTexts.WorldSettings_MaxBackupSaves);
            m_maxSaveBackupsSlider = AddSlider(tooltipId: MyCommonTexts.ToolTipWorldSettings_MaxBackupSaves, minValue: 0, maxValue: 1000, defaultValue: (int)GameSettings.MaxBackupSaves, labelText: null);
            // Only the label formatter is replaced. A value of 0 shows the disabled text; any
            // higher value shows the whole count with an x, so 12.7 shows "12x".
            m_maxSaveBackupsSlider.Properties.FormatLabel = delegate(float x)
            {
                return (x <= float.Epsilon) ? MyTexts.GetString(MyCommonTexts.WorldSettings_MaxBackupSavesDisabled) : $"{(int)x}x";
            };
            table.CreateNewRowWithControls(m_maxSaveBackupsLabel, m_maxSaveBackupsSlider);

            m_enableSpectatorLabel = AddLabel(MyMedievalTexts.WorldSettings_Spectator);
            m_enableSpectatorCheckbox = AddCheckbox(MyMedievalTexts.ToolTipWorldSettings_Spectator);
            table.CreateNewRowWithControls(m_enableSpectatorLabel, m_enableSpectatorCheckbox);

            m_enablePlayerNamesLabel = AddLabel(MyMedievalTexts.WorldSettings_ShowPlayerNames);
            // The same tooltip text is set on both the label and the checkbox, so hovering either
            // one shows it.
            m_enablePlayerNamesLabel.SetToolTip(MyMedievalTexts.WorldSettings_ShowPlayerNames_Tooltip);
            m_enablePlayerNamesCheckbox = AddCheckbox(MyMedievalTexts.WorldSettings_ShowPlayerNames_Tooltip);
            table.CreateNewRowWithControls(m_enablePlayerNamesLabel, m_enablePlayerNamesCheckbox);

            // A spacer row of SpacerSize separates sections; the same row is repeated before each
            // following heading.
            table.CreateNewRowWithControls(new MyGuiControlPanel(null, SpacerSize, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER));

            MyGuiControlLabel sunTitleLabel = AddLabel(MyMedievalTexts.WorldSettings_Sun, m_titleLabelStyle);
            MyGuiControlLabel sunTitleFiller = AddLabel(MyStringId.GetOrCompute(" "), m_titleLabelStyle);
            sunTitleFiller.Size = new Vector2(0.2f, sunTitleFiller.Size.Y);
            table.CreateNewRowWithControls(sunTitleLabel, sunTitleFiller);

            m_dayDurationLabel = AddLabel(MyMedievalTexts.WorldSettings_DayDuration);
            // The range is 0 to 2880 minutes, that is, up to two 1440-minute days.
            m_dayDurationSlider = AddSlider(tooltipId: MyMedievalTexts.ToolTipWorldSettingsDayDuration, minValue: 0, maxValue: 1440 * 2, defaultValue: (int)GameSettings.SunRotationIntervalMinutes, labelText: new StringBuilder("{0}").ToString());
            table.CreateNewRowWithControls(m_dayDurationLabel, m_dayDurationSlider);
            // Replacing Properties installs a linear mapping between bar ratio and minutes.
            // RatioToValue truncates, so ratio 0.5 gives 1440 and 0.3337 gives 961; ValueToRatio
            // divides back by 2880. A value of 0 shows the disabled text, matching
            // GetSettingsFromControls, which turns sun rotation off at 0.
            m_dayDurationSlider.Properties = new MyGuiSliderProperties
            {
                FormatLabel = delegate (float x)
                {
                    return (x <= float.Epsilon) ? MyTexts.GetString(MyMedievalTexts.ToolTipWorldSettingsDayDuration_Disabled) : $"{x}m";
                },
                RatioFilter = (float x) => x,
                RatioToValue = (float x) => (int)(x * 1440 * 2f),
                ValueToRatio = (float x) => x / (1440 * 2f)
            };

            m_seasonDurationLabel = AddLabel(MyMedievalTexts.WorldSettings_SeasonDuration);
            // The range is 1 to 91 days per season, shown like "30d".
            m_seasonDurationSlider = AddSlider(tooltipId: MyMedievalTexts.WorldSettings_SeasonDuration_Tooltip, minValue: 1, maxValue: 91, defaultValue: (int)GameSettings.DaysPerSeason, labelText: new StringBuilder("{0}d").ToString());
            table.CreateNewRowWithControls(m_seasonDurationLabel, m_seasonDurationSlider);

            m_solarAltitudeLabel = AddLabel(MyMedievalTexts.WorldSettings_SolarAltitude);
            // The slider is created with a 0 to 100 range that the next lines widen to 0 to 180.
            // The default, which can exceed 100, is assigned only after the range is widened.
            m_solarAltitudeSlider = AddSlider(MyMedievalTexts.WorldSettings_SolarAltitude_Tooltip, 0, 100, labelText: new StringBuilder("{0}").ToString());
            table.CreateNewRowWithControls(m_solarAltitudeLabel, m_solarAltitudeSlider);
            m_solarAltitudeSlider.MinValue = 0;
            m_solarAltitudeSlider.MaxValue = 180f;
            // The slider holds twice the altitude in degrees. A stored MaxSolarAltitude of π/4
            // radians (45°) becomes ToDegrees(π/2) = 90, so the 0 to 180 range covers 0° to 90° in
            // half-degree steps.
            m_solarAltitudeSlider.DefaultValue = MathHelper.ToDegrees(GameSettings.MaxSolarAltitude * 2f);
            // RatioToValue rounds to the nearest whole step: ratio 0.25 gives (int)(45 + 0.5) =
            // 45, and the label halves that to "22.5". The lambdas read MaxValue when they run, so
            // they use the 180 set above.
            m_solarAltitudeSlider.Properties = new MyGuiSliderProperties
            {
                FormatLabel = delegate (float x)
                {
                    return $"{x / 2:0.0}";
                },
                RatioFilter = (float x) => x,
                RatioToValue = (float x) => (int)(x * m_solarAltitudeSlider.MaxValue + 0.5f),
                ValueToRatio = (float x) => x / m_solarAltitudeSlider.MaxValue
            };

            table.CreateNewRowWithControls(new MyGuiControlPanel(null, SpacerSize, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER));

            MyGuiControlLabel destructionTitleLabel = AddLabel(MyMedievalTexts.WorldSettings_Destruction, m_titleLabelStyle);
            MyGuiControlLabel destructionTitleFiller = AddLabel(MyStringId.GetOrCompute(" "), m_titleLabelStyle);
            destructionTitleFiller.Size = new Vector2(0.2f, destructionTitleFiller.Size.Y);
            table.CreateNewRowWithControls(destructionTitleLabel, destructionTitleFiller);

            m_maxFloatingObjectsLabel = AddLabel(MyMedievalTexts.WorldSettings_MaxFloatingObjects);
            m_maxFloatingObjectsLabel.SetToolTip(MyMedievalTexts.WorldSettings_MaxFloatingObjects_Tooltip);
            // The range is 0 to 256 objects. A value of 0 shows the unlimited text instead of a
            // number.
            m_maxFloatingObjectsSlider = AddSlider(tooltipId: MyMedievalTexts.WorldSettings_MaxFloatingObjects_Tooltip, minValue: 0, maxValue: 64 * 4, defaultValue: (int)GameSettings.MaxFloatingObjects, labelText: new StringBuilder("{0}").ToString());
            // This is a linear, truncating mapping over MaxValue: ratio 0.25 gives 64, and
            // ValueToRatio maps 64 back to 0.25.
            m_maxFloatingObjectsSlider.Properties = new MyGuiSliderProperties
            {
                FormatLabel = delegate (float x)
                {
                    return (x <= float.Epsilon) ? MyTexts.GetString(MyMedievalTexts.WorldSettings_MaxFloatingObjects_Unlimited) : $"{x}x";
                },
                RatioFilter = (float x) => x,
                RatioToValue = (float x) => (int)(x * m_maxFloatingObjectsSlider.MaxValue),
                ValueToRatio = (float x) => x / m_maxFloatingObjectsSlider.MaxValue
            };
            table.CreateNewRowWithControls(m_maxFloatingObjectsLabel, m_maxFloatingObjectsSlider);

            m_maxFracturePiecesLabel = AddLabel(MyMedievalTexts.WorldSettings_MaxActiveFracturePieces);
            // The range is 16 to 1024 pieces, with a label like "128x".
            m_maxFracturePiecesSlider = AddSlider(MyMedievalTexts.WorldSettings_TooltipMaxFracturePieces, 16, 1024, GameSettings.MaxActiveFracturePieces, labelText: new StringBuilder("{0}x").ToString());
            table.CreateNewRowWithControls(m_maxFracturePiecesLabel, m_maxFracturePiecesSlider);

            m_enableStructuralIntegrityLabel = AddLabel(MyMedievalTexts.WorldSettings_StructuralIntegrity);
            m_enableStructuralIntegrityCheckbox = AddCheckbox(tooltipId: MyMedievalTexts.ToolTipWorldSettingsStructuralSimulation);
            table.CreateNewRowWithControls(m_enableStructuralIntegrityLabel, m_enableStructuralIntegrityCheckbox);

            m_enableLargeDynamicGridDecayLabel = AddLabel(MyMedievalTexts.WorldSettings_Decay);
            m_enableLargeDynamicGridDecayCheckbox = AddCheckbox(MyMedievalTexts.ToolTipWorldSettings_Decay);
            table.CreateNewRowWithControls(m_enableLargeDynamicGridDecayLabel, m_enableLargeDynamicGridDecayCheckbox);

            table.CreateNewRowWithControls(new MyGuiControlPanel(null, SpacerSize, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER));

            MyGuiControlLabel npcsTitleLabel = AddLabel(MyMedievalTexts.WorldSettings_NPCs, m_titleLabelStyle);
            MyGuiControlLabel npcsTitleFiller = AddLabel(MyStringId.GetOrCompute(" "), m_titleLabelStyle);
            npcsTitleFiller.Size = new Vector2(0.2f, npcsTitleFiller.Size.Y);
            table.CreateNewRowWithControls(npcsTitleLabel, npcsTitleFiller);

            m_maxBotsLabel = AddLabel(MyMedievalTexts.WorldSettings_MaxBots);
            // The range is 1 to 30 bots, with a label like "5x".
            m_maxBotsSlider = AddSlider(MyMedievalTexts.WorldSettings_MaxBots_Tooltip, 1, 30, (int)GameSettings.MaximumBots, labelText: new StringBuilder("{0}x").ToString());
            table.CreateNewRowWithControls(m_maxBotsLabel, m_maxBotsSlider);

            m_enableHostileAILabel = AddLabel(MyMedievalTexts.WorldSettings_HostileAI);
            m_enableHostileAICheckbox = AddCheckbox(MyMedievalTexts.WorldSettings_HostileAI_Tooltip);
            table.CreateNewRowWithControls(m_enableHostileAILabel, m_enableHostileAICheckbox);

            table.CreateNewRowWithControls(new MyGuiControlPanel(null, SpacerSize, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER));

            MyGuiControlLabel fastTravelTitleLabel = AddLabel(MyMedievalTexts.WorldSettings_FastTravel, m_titleLabelStyle);
            MyGuiControlLabel fastTravelTitleFiller = AddLabel(MyStringId.GetOrCompute(" "), m_titleLabelStyle);
            fastTravelTitleFiller.Size = new Vector2(0.2f, fastTravelTitleFiller.Size.Y);
            table.CreateNewRowWithControls(fastTravelTitleLabel, fastTravelTitleFiller);

            m_enableFastTravelLabel = AddLabel(MyMedievalTexts.WorldSettings_EnableFastTravel);
            m_enableFastTravelCheckbox = AddCheckbox(MyMedievalTexts.ToolTipWorldSettings_FastTravel);
            table.CreateNewRowWithControls(m_enableFastTravelLabel, m_enableFastTravelCheckbox);

            m_enableTravelReachabilityLabel = AddLabel(MyMedievalTexts.WorldSettings_TravelReachability);
            m_enableTravelReachabilityCheckbox = AddCheckbox(MyMedievalTexts.ToolTipWorldSettings_TravelReachability);
            table.CreateNewRowWithControls(m_enableTravelReachabilityLabel, m_enableTravelReachabilityCheckbox);

            // All rows must be added before these two calls. The parent takes the table's total
            // size, so the scroll panel wraps the full height of the content.
            m_parent.Size = table.RecomputeSize();
            table.UpdateControlPositions();

            // Checkboxes are shrunk to a fixed size after positions are computed. Since
            // AddCheckbox gives them a centered origin, each one stays centered on the position
            // its table cell assigned.
            Vector2 settingsCheckboxSize = new Vector2(0.035625f, 0.045f);
            foreach (MyGuiControlBase control in m_parent.Controls)
            {
                if (control is MyGuiControlCheckbox)
                {
                    control.Size = settingsCheckboxSize;
                }
            }

            // The slider hint text is shown as this wrapper's label, with the scroll panel as its
            // child.
            MyLabelledControl content = new MyLabelledControl(true);
            content.LayoutStyle = MyGuiControlLayoutStyle.Stack;
            content.Label = MyTexts.GetString(MyMedievalTexts.WorldSettings_SliderHint);

            m_scrollPanel = new MyGuiControlScrollablePanel(m_parent);
            m_scrollPanel.ScrollbarVEnabled = true;
            m_scrollPanel.LayoutStyle = MyGuiControlLayoutStyle.Stack;
            // The vertical scrollbar uses the three textures chosen at the top of the method,
            // tinted by the given color.
            m_scrollPanel.ApplyScrollbarStyleVertical(thumbTexture, thumbHighlightTexture, scrollbarBackgroundTexture, new Color(0xFF, 0xE1, 0xB2));

            content.Child = m_scrollPanel;

            // The buttons are added to the main panel itself, not to the scrolled parent, so they
            // stay put while the list scrolls.
            m_mainPanel.Controls.Add(m_okButton);
            m_mainPanel.Controls.Add(m_cancelButton);
            m_mainPanel.Controls.Add(content);
        }

        /// <summary>
        /// Like Cancel, this closes the screen without setting m_isConfirmed or raising
        /// OnOkButtonClicked.
        /// </summary>
        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Runs UpdateControls before the base update each frame, so the reachability checkbox's
        /// enabled state follows the fast travel checkbox while the user toggles it.
        /// </summary>
        public override bool Update(bool hasFocus)
        {
            UpdateControls();
            return base.Update(hasFocus);
        }

        public void UpdateControls()
        {
            UpdateFastTravel();
        }

        /// <summary>
        /// Creates and styles a label from a localized text id without adding it anywhere; the
        /// caller places it through the table. A null style falls back to m_labelStyle.
        /// </summary>
        private MyGuiControlLabel AddLabel(MyStringId textId, MyGuiControlLabel.StyleDefinition style = null)
        {
            MyGuiControlLabel result = new MyGuiControlLabel(text: MyTexts.GetString(textId));
            result.ApplyStyle(style ?? m_labelStyle);
            return result;
        }

        /// <summary>
        /// Creates a checkbox that carries only a tooltip, has a centered origin, and uses the
        /// given style or m_checkboxStyle.
        /// </summary>
        private MyGuiControlCheckbox AddCheckbox(MyStringId tooltipId, MyGuiControlCheckbox.StyleDefinition style = null)
        {
            MyGuiControlCheckbox result = new MyGuiControlCheckbox(toolTip: MyTexts.GetString(tooltipId), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            result.ApplyStyle(style ?? m_checkboxStyle);
            return result;
        }

	    /// <summary>
	    /// Builds a slider whose bar is twice the back-button width, uses a "{0}" label format when
	    /// none is given, and has SliderClicked attached for Ctrl-click entry. The label style is
	    /// looked up in the skin by the slider style's LabelStyle name; with no skin, no name or no
	    /// match, m_labelStyle is used.
	    /// </summary>
	    private MyGuiControlSlider AddSlider(MyStringId tooltipId, int minValue = 0, int maxValue = 100, int? defaultValue = null, MyGuiControlSliderBase.StyleDefinition style = null, string labelText = null)
	    {
	    	float barWidth = MyGuiConstants.BACK_BUTTON_SIZE.X * 2;
		    string tooltip = MyTexts.GetString(tooltipId);
		    MyGuiControlSlider slider = new MyGuiControlSlider(null, minValue, maxValue, barWidth, defaultValue, null, labelText ?? new StringBuilder("{0}").ToString(), 0, 1f, 0.06f, MyGuiConstants.DEFAULT_FONT, tooltip, MyGuiControlSliderStyleEnum.Default, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
		    slider.SliderClicked += SliderClicked;

		    style = style ?? m_sliderStyle;

		    MyGuiControlLabel.StyleDefinition labelStyle = null;

		    if (MyGuiSkinManager.Skin != null && style.LabelStyle != null)
		    {
			    MyGuiSkinManager.Skin.LabelStyles.TryGetValue(style.LabelStyle.Value, out labelStyle);
		    }

		    slider.ApplyStyle(style);
		    slider.ApplyLabelStyle(labelStyle ?? m_labelStyle);

		    return slider;
	    }

	    public void UpdateGameMode(bool survivalEnabled)
        {
        }


        #region Settings set and get

        private MyGameModeEnum GetGameMode()
        {
            return m_survivalModeButton.Checked ? MyGameModeEnum.Survival : MyGameModeEnum.Creative;
        }

        /// <summary>
        /// Only the enabled state changes. A checked reachability box stays checked while disabled,
        /// and GetSettingsFromControls still copies its value.
        /// </summary>
        private void UpdateFastTravel()
        {
            m_enableTravelReachabilityCheckbox.Enabled = m_enableFastTravelCheckbox.IsChecked;
        }

         /// <summary>
         /// Copies each control into the given settings object, converting where units differ. A
         /// day duration of 0 also clears EnableSunRotation. Solar altitude is halved and turned
         /// into radians, so 90 becomes 45°, about 0.785 rad. Backups, floating objects and bots
         /// are cast to short. Game mode is not written.
         /// </summary>
         public void GetSettingsFromControls(MyObjectBuilder_MedievalSessionSettings settings)
        {
            settings.InventorySizeMultiplier = m_inventoryMultiplierSlider.Value;
            settings.EnableSpectator = m_enableSpectatorCheckbox.IsChecked;
            settings.ShowPlayerNamesOnHud = m_enablePlayerNamesCheckbox.IsChecked;

            settings.MaxBackupSaves = (short)m_maxSaveBackupsSlider.Value;
            settings.SunRotationIntervalMinutes = m_dayDurationSlider.Value;
            settings.EnableSunRotation = m_dayDurationSlider.Value > 0;
            settings.DaysPerSeason = m_seasonDurationSlider.Value;
            settings.MaxSolarAltitude = MathHelper.ToRadians(m_solarAltitudeSlider.Value / 2f);

            settings.MaxFloatingObjects = (short)m_maxFloatingObjectsSlider.Value;
            settings.MaxActiveFracturePieces = (int)m_maxFracturePiecesSlider.Value;
            settings.EnableStructuralSimulation = m_enableStructuralIntegrityCheckbox.IsChecked;
            settings.EnableLargeDynamicGridDecay = m_enableLargeDynamicGridDecayCheckbox.IsChecked;

            settings.MaximumBots = (short)m_maxBotsSlider.Value;
            settings.EnableHostileAI = m_enableHostileAICheckbox.IsChecked;

            settings.EnableFastTravel = m_enableFastTravelCheckbox.IsChecked;
            settings.EnableTravelReachability = m_enableTravelReachabilityCheckbox.IsChecked;
        }

        /// <summary>
        /// Reverses GetSettingsFromControls: it calls UpdateGameMode with whether the mode is
        /// Survival, then pushes each value into its control. Solar altitude is doubled and
        /// converted to degrees, e.g. 0.785 rad becomes 90.
        /// </summary>
        public void SetSettingsToControls(MyObjectBuilder_MedievalSessionSettings settings)
        {
            UpdateGameMode(settings.GameMode == MyGameModeEnum.Survival);

            m_inventoryMultiplierSlider.Value = settings.InventorySizeMultiplier;
            m_enableSpectatorCheckbox.IsChecked = settings.EnableSpectator;
            m_enablePlayerNamesCheckbox.IsChecked = settings.ShowPlayerNamesOnHud;

            m_maxSaveBackupsSlider.Value = settings.MaxBackupSaves;
            m_dayDurationSlider.Value = settings.SunRotationIntervalMinutes;
            m_seasonDurationSlider.Value = settings.DaysPerSeason;
            m_solarAltitudeSlider.Value = MathHelper.ToDegrees(settings.MaxSolarAltitude * 2f);

            m_maxFloatingObjectsSlider.Value = settings.MaxFloatingObjects;
            m_maxFracturePiecesSlider.Value = settings.MaxActiveFracturePieces;
            m_enableStructuralIntegrityCheckbox.IsChecked = settings.EnableStructuralSimulation;
            m_enableLargeDynamicGridDecayCheckbox.IsChecked = settings.EnableLargeDynamicGridDecay;

            m_maxBotsSlider.Value = settings.MaximumBots;
            m_enableHostileAICheckbox.IsChecked = settings.EnableHostileAI;

            m_enableFastTravelCheckbox.IsChecked = settings.EnableFastTravel;
            m_enableTravelReachabilityCheckbox.IsChecked = settings.EnableTravelReachability;
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns a fixed name, the same one the constructor writes to the log.
        /// </summary>
        public override string GetFriendlyName()
        {
            return "MyGuiScreenAdvancedWorldSettingsMedieval";
        }

        #region Button clicks

        private void OnCancelButtonClick(object sender)
        {
            CloseScreen();
        }

        /// <summary>
        /// Sets the flag before raising the event, so handlers already see IsConfirmed as true. The
        /// screen closes last, so handlers can still read the controls.
        /// </summary>
        private void OnOkButtonClick(object sender)
        {
            m_isConfirmed = true;
            OnOkButtonClicked?.Invoke();
            CloseScreen();
        }

        private void OnCreativeClick(object sender)
        {
            UpdateGameMode(false); //Not used in Medieval
        }
        private void OnSurvivalClick(object sender)
        {
            UpdateGameMode(true); //Not used in Medieval
        }

        /// <summary>
        /// With Ctrl held, a click opens a numeric input dialog for the clicked slider and returns
        /// true. Without Ctrl it returns false and does nothing else.
        /// </summary>
        private bool SliderClicked(MyGuiControlSliderBase obj)
        {	
	        MyGuiControlSlider slider = obj as MyGuiControlSlider;

	        if (MyInput.Static.IsAnyCtrlKeyDown())
	        {
		        MyFloatInputDialog dlg = null;

		        // The solar altitude slider holds doubled degrees, so the dialog shows its upper
		        // limit and current value halved, giving 0 to 90. The callback doubles the entered
		        // number back, so entering 30 sets 60.
		        if (slider == m_solarAltitudeSlider)
		        {
			        dlg = new MyFloatInputDialog(MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption), slider.MinValue, slider.MaxValue / 2f, slider.Value / 2f);
			        dlg.ResultCallback += v => slider.Value = v * 2f;
		        }
		        else
		        {
			        // Other sliders are edited in their own units over their MinValue to MaxValue
			        // range.
			        dlg = new MyFloatInputDialog(MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption), slider.MinValue, slider.MaxValue, slider.Value);
			        dlg.ResultCallback += v => slider.Value = v;
		        }

		        MyGuiSandbox.AddScreen(dlg);
		        return true;
	        }

	        return false;
        }

        #endregion
    }
}
