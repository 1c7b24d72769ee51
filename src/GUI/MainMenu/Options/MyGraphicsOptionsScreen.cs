/*
 * Builds the graphics options screen: one combobox per renderer setting, a quality preset combobox
 * and a field-of-view slider, all filled from the current video settings. CurrentSettings reads
 * the controls back into a MyGraphicsOptionsData and falls back to MyVideoSettingsManager for any
 * control not yet created. SaveData passes that data to SaveAndApplySettings, which applies it and
 * stores it. Picking a preset writes the preset's values into the controls through
 * RestoreSettings, and changing any other combobox works out again which preset, if any, the
 * controls now match. Grass and vegetation choices are named levels that helper methods map to and
 * from fixed numbers, with an input dialog for a custom vegetation distance.
 */
using System;
using System.Text;
using Medieval.GameSystems;
using Sandbox;
using Sandbox.Engine.Platform;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRage.Input;
using VRage.Audio;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using Medieval;

namespace Medieval.GUI.MainMenu.Options
{
    /// <summary>
    /// The screen's state lives in the combobox and slider fields. The preset objects below are the
    /// reference points for matching, and MyGraphicsOptionsData is the settings type that
    /// CurrentSettings, SaveData and RestoreSettings pass around.
    /// </summary>
    public class MyGraphicsOptionsScreen : MyOptionsScreenBase<MyGraphicsOptionsData>
    {
        /// <summary>
        /// Levels for the grass combobox, whose keys are these values' ordinals. One level sets
        /// both a density factor and a draw distance through GetGrassDensityFactor and
        /// GetGrassDistance. Custom is what GetGrassDensityEnum returns for a factor that matches
        /// no constant.
        /// </summary>
        public enum MyGrassDensity
        {
            Disabled,
            Low,
            Medium,
            High,
            Custom
        };

        /// <summary>
        /// Levels for the vegetation distance combobox, also used as keys by ordinal. Custom is a
        /// real item here: choosing it opens an input dialog in HandleDataChange, and
        /// GetVegetationDistance resolves it to the stored distance.
        /// </summary>
        public enum MyVegetationDistance
        {
            Minimal,
            Near,
            Medium,
            Far,
            VeryFar,
            Custom
        };

        /// <summary>
        /// Keys of the preset combobox. The items added in RecreateControls follow the same order,
        /// so Low is 0, Medium 1, High 2 and Custom 3.
        /// </summary>
        private enum PresetEnum
        {
            Low,
            Medium,
            High,
            Custom,
        };

        /// <summary>
        /// Grass density factors per level. GetGrassDensityEnum compares stored factors with these
        /// exactly, so a factor such as 0.4 maps to Custom.
        /// </summary>
        private const float GrassDensityDisabled = 0;

        private const float GrassDensityLow = 0.3f;

        private const float GrassDensityMedium = 0.5f;

        private const float GrassDensityHigh = 1;


        /// <summary>
        /// Grass draw distances paired with the density levels. A level always picks the factor and
        /// the distance together; for example, Medium gives 0.5 and 150.
        /// </summary>
        private const float GrassDistanceDisabled = 0;

        private const float GrassDistanceLow = 45;

        private const float GrassDistanceMedium = 150;

        private const float GrassDistanceHigh = 300;


        /// <summary>
        /// Vegetation distances per level, each double the one before from Near on (80, 160, 320,
        /// 640). A stored value equal to none of them, such as 200, is shown as Custom.
        /// </summary>
        private const float VegetationDistanceMinimal = 0;

        private const float VegetationDistanceNear = 80;

        private const float VegetationDistanceMedium = 160;

        private const float VegetationDistanceFar = 320;

        private const float VegetationDistanceVeryFar = 640;


        /// <summary>
        /// Set in RecreateControls. While a field is still null, CurrentSettings falls back to the
        /// video settings manager for that value.
        /// </summary>
        private MyGuiControlCombobox m_qualityPresetCombobox;
        private MyGuiControlCombobox m_antiAliasingCombobox;
        private MyGuiControlCombobox m_shadowQualityCombobox;
        private MyGuiControlCombobox m_ambientOcclusionCombobox;
        private MyGuiControlCombobox m_textureQualityCombobox;
        private MyGuiControlCombobox m_modelQualityCombobox;
        private MyGuiControlCombobox m_shadingQualityCombobox;
        private MyGuiControlCombobox m_terrainDetailCombobox;
        private MyGuiControlCombobox m_anisotropicFilteringCombobox;
        private MyGuiControlCombobox m_grassDensityCombobox;
        private MyGuiControlCombobox m_vegetationViewDistanceCombobox;
        /// <summary>
        /// Holds the field of view in whole degrees; CurrentSettings converts it to radians.
        /// </summary>
        private MyGuiControlSlider m_fovSlider;

        /// <summary>
        /// Reference preset used in two ways: RestoreSettings fills the controls from it, and
        /// EqualsPreset decides whether the current controls match it. All three presets use a 70
        /// degree field of view, which matches the slider's default.
        /// </summary>
        private MyGraphicsOptionsData PresetLow = new MyGraphicsOptionsData {
            AntialiasingMode = MyAntialiasingMode.NONE,
            ShadowQuality = MyShadowsQuality.LOW,
            AmbientOcclusion = MyAmbientOcclusion.DISABLED,
            TextureQuality = MyTextureQuality.LOW,
            ModelQuality = MyRenderQualityEnum.LOW,
            ShadingQuality = MyRenderQualityEnum.LOW,
            TerrainQuality = MyRenderQualityEnum.LOW,
            AnisotropicFiltering = MyTextureAnisoFiltering.NONE,

            //Grass
            GrassDensityFactor = GrassDensityLow,
            GrassDrawDistance = GrassDistanceLow,

            //Vegetation
            VegetationDistance = VegetationDistanceMinimal,

            FieldOfView = MathHelper.ToRadians(70),
        };

        private MyGraphicsOptionsData PresetMedium = new MyGraphicsOptionsData {
            AntialiasingMode = MyAntialiasingMode.FXAA,
            ShadowQuality = MyShadowsQuality.MEDIUM,
            AmbientOcclusion = MyAmbientOcclusion.SSAO,
            TextureQuality = MyTextureQuality.MEDIUM,
            ModelQuality = MyRenderQualityEnum.NORMAL,
            ShadingQuality = MyRenderQualityEnum.NORMAL,
            TerrainQuality = MyRenderQualityEnum.NORMAL,
            AnisotropicFiltering = MyTextureAnisoFiltering.X4,

            //Grass
            GrassDensityFactor = GrassDensityMedium,
            GrassDrawDistance = GrassDistanceMedium,

            //Vegetation
            VegetationDistance = VegetationDistanceMedium,

            FieldOfView = MathHelper.ToRadians(70),
        };

        private MyGraphicsOptionsData PresetHigh = new MyGraphicsOptionsData {
            AntialiasingMode = MyAntialiasingMode.FXAA,
            ShadowQuality = MyShadowsQuality.HIGH,
            AmbientOcclusion = MyAmbientOcclusion.HBAO,
            TextureQuality = MyTextureQuality.HIGH,
            ModelQuality = MyRenderQualityEnum.HIGH,
            ShadingQuality = MyRenderQualityEnum.HIGH,
            TerrainQuality = MyRenderQualityEnum.HIGH,
            AnisotropicFiltering = MyTextureAnisoFiltering.X16,

            //Grass
            GrassDensityFactor = GrassDensityHigh,
            GrassDrawDistance = GrassDistanceHigh,

            //Vegetation
            VegetationDistance = VegetationDistanceFar,

            FieldOfView = MathHelper.ToRadians(70),
        };


        /// <summary>
        /// Fixed, untranslated name returned to the screen system.
        /// </summary>
        public override string GetFriendlyName()
        {
            return "Graphics Options";
        }

        /// <summary>
        /// Builds a fresh settings object from the controls on every read, so each read reflects
        /// the present selections, and changing the result does not alter the screen. For each
        /// field, a null control means the value comes from
        /// MyVideoSettingsManager.CurrentGraphicsSettings instead. That happens during the first
        /// RecreateControls call, before any control exists.
        /// </summary>
        protected override MyGraphicsOptionsData CurrentSettings
        {
            get {
                // Terrain quality, vegetation distance and field of view fall back to fields on
                // the graphics settings object itself rather than on UserSettings, the same places
                // SaveAndApplySettings writes them. The grass combobox feeds two fields: key
                // Medium yields factor 0.5 and draw distance 150. With the vegetation box on
                // Custom, GetVegetationDistance returns the manager's stored distance instead of a
                // constant.
                return new MyGraphicsOptionsData {
                    AntialiasingMode      = (m_antiAliasingCombobox != null)      ? (MyAntialiasingMode)   m_antiAliasingCombobox.GetSelectedKey()      : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.AntialiasingMode,
                    ShadowQuality         = (m_shadowQualityCombobox != null)     ? (MyShadowsQuality)     m_shadowQualityCombobox.GetSelectedKey()     : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.ShadowQuality,
                    AmbientOcclusion      = (m_ambientOcclusionCombobox != null)  ? (MyAmbientOcclusion)   m_ambientOcclusionCombobox.GetSelectedKey()  : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.AmbientOcclusion,
                    TextureQuality        = (m_textureQualityCombobox != null)    ? (MyTextureQuality)     m_textureQualityCombobox.GetSelectedKey()    : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.TextureQuality,
                    ModelQuality          = (m_modelQualityCombobox != null)      ? (MyRenderQualityEnum)  m_modelQualityCombobox.GetSelectedKey()      : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.ModelQuality,
                    ShadingQuality        = (m_shadingQualityCombobox != null)    ? (MyRenderQualityEnum)  m_shadingQualityCombobox.GetSelectedKey()    : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.ShadingQuality,
                    TerrainQuality        = (m_terrainDetailCombobox != null)     ? (MyRenderQualityEnum)  m_terrainDetailCombobox.GetSelectedKey()     : MyVideoSettingsManager.CurrentGraphicsSettings.TerrainLodQuality,
                    AnisotropicFiltering  = (m_anisotropicFilteringCombobox != null) ? (MyTextureAnisoFiltering) m_anisotropicFilteringCombobox.GetSelectedKey() 
                        : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.AnisotropicFiltering,
                    GrassDensityFactor    = (m_grassDensityCombobox != null)      ? GetGrassDensityFactor((MyGrassDensity) m_grassDensityCombobox.GetSelectedKey())       : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.GrassDensityFactor,
                    GrassDrawDistance     = (m_grassDensityCombobox != null)      ? GetGrassDistance((MyGrassDensity) m_grassDensityCombobox.GetSelectedKey())            : MyVideoSettingsManager.CurrentGraphicsSettings.UserSettings.GrassDrawDistance,
                    VegetationDistance    = (m_vegetationViewDistanceCombobox != null) ? GetVegetationDistance((MyVegetationDistance) m_vegetationViewDistanceCombobox.GetSelectedKey())     
                                            : MyVideoSettingsManager.CurrentGraphicsSettings.VegetationDistance,                                                     
                    FieldOfView           = (m_fovSlider != null) ? MathHelper.ToRadians(m_fovSlider.Value) : MyVideoSettingsManager.CurrentGraphicsSettings.FieldOfView,
                };
            }
        }

        /// <summary>
        /// The size is given in pixels and divided by the GUI optimal size to get the screen's
        /// relative size. The controls are built straight away, so the fields are set before any
        /// handler or SaveData can run.
        /// </summary>
        public MyGraphicsOptionsScreen()
            : base(MyCommonTexts.ScreenCaptionGraphicsOptions, new Vector2(900f, 860f) / MyGuiConstants.GUI_OPTIMAL_SIZE, 0.25f)
        {
            RecreateControls(true);
        }

        /// <summary>
        /// Rebuilds every control in display order and selects each one from lastData. Each
        /// ItemSelected handler is attached only after that control's first selection, so filling
        /// the screen triggers neither HandleDataChange nor HandleQualityPresetChange.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            // The bounds arrive in radians from the video settings manager and are turned into
            // degrees before the slider uses them.
            float fovMin, fovMax;

            base.RecreateControls(constructor);

            // Read before the new controls are assigned. On the constructor's call every field is
            // null, so all values come from the video settings manager. On a later call the fields
            // still point at the previous controls, so their current selections carry over.
            MyGraphicsOptionsData lastData = CurrentSettings;

            // Add and initialize quality preset combobox
            m_qualityPresetCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_QualityPreset, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_QualityPreset);
            // Keys 0 to 3 are the PresetEnum values, which the handlers cast back and forth.
            m_qualityPresetCombobox.AddItem(0, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityPreset_Low));
            m_qualityPresetCombobox.AddItem(1, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityPreset_Medium));
            m_qualityPresetCombobox.AddItem(2, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityPreset_High));
            m_qualityPresetCombobox.AddItem(3, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityPreset_Custom));
            // Picks the first preset the starting data matches, checking Low, then Medium, then
            // High, and falls back to Custom when none matches.
            if (lastData.EqualsPreset(PresetLow)) {
                m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Low);
            } else if (lastData.EqualsPreset(PresetMedium)) {
                m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Medium);
            } else if (lastData.EqualsPreset(PresetHigh)) {
                m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.High);
            } else {
                m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Custom);
            }
            m_qualityPresetCombobox.ItemSelected += HandleQualityPresetChange;
            // The first keyboard focus goes to the preset box.
            FocusedControl = m_qualityPresetCombobox;

            // Add and initialize AA combobox
            m_antiAliasingCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_AntiAliasing, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_AntiAliasing);
            // CurrentSettings casts each key straight to MyAntialiasingMode, and RestoreSettings
            // casts back, so each key must equal the enum value it stands for. The presets select
            // NONE and FXAA through these keys.
            m_antiAliasingCombobox.AddItem(0, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_AntiAliasing_None));
            m_antiAliasingCombobox.AddItem(1, "FXAA");
            m_antiAliasingCombobox.SelectItemByKey((int)lastData.AntialiasingMode);
            m_antiAliasingCombobox.ItemSelected += HandleDataChange;

            // Add and initialize shadow map combobox
            m_shadowQualityCombobox = CreateCombobox(text: MyMedievalTexts.ScreenGraphicsOptions_ShadowQuality, tooltip: MyMedievalTexts.TooltipScreenGraphicsOptions_ShadowQuality);
            // Disabled is listed first but carries key 3, so the order on screen differs from the
            // key order. Keys are cast directly to MyShadowsQuality and must equal those enum
            // values.
            m_shadowQualityCombobox.AddItem(3, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_ShadowMapResolution_Disabled));
            m_shadowQualityCombobox.AddItem(0, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_ShadowMapResolution_Low));
            m_shadowQualityCombobox.AddItem(1, VRage.MyTexts.GetString(MyMedievalTexts.ScreenGraphicsOptions_ShadowQuality_Medium));
            m_shadowQualityCombobox.AddItem(2, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_ShadowMapResolution_High));
            m_shadowQualityCombobox.SelectItemByKey((int)lastData.ShadowQuality);
            m_shadowQualityCombobox.ItemSelected += HandleDataChange;

            // Add and initialize SSAO combobox
            m_ambientOcclusionCombobox = CreateCombobox(text: MyMedievalTexts.ScreenGraphicsOptions_AmbientOcclusion, tooltip: MyMedievalTexts.TooltipScreenGraphicsOptions_AmbientOcclusion);
            // Keys 0 to 2 are cast directly to MyAmbientOcclusion. The presets use the values
            // DISABLED, SSAO and HBAO.
            m_ambientOcclusionCombobox.AddItem(0, MyMedievalTexts.ScreenGraphicsOptions_AmbientOcclusion_Disabled, toolTip: MyMedievalTexts.TooltipScreenGraphicsOptions_AmbientOcclusion_Disabled);
            m_ambientOcclusionCombobox.AddItem(1, MyMedievalTexts.ScreenGraphicsOptions_AmbientOcclusion_SSAO, toolTip: MyMedievalTexts.TooltipScreenGraphicsOptions_AmbientOcclusion_SSAO);
            m_ambientOcclusionCombobox.AddItem(2, MyMedievalTexts.ScreenGraphicsOptions_AmbientOcclusion_HBAO, toolTip: MyMedievalTexts.TooltipScreenGraphicsOptions_AmbientOcclusion_HBAO);
            m_ambientOcclusionCombobox.SelectItemByKey((int)lastData.AmbientOcclusion);
            m_ambientOcclusionCombobox.ItemSelected += HandleDataChange;

            // Add and initialize texture quality combobox
            m_textureQualityCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_TextureQuality, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_TextureQuality);
            // Here and in the quality boxes below, the keys are the enum values themselves, so no
            // separate mapping is needed.
            m_textureQualityCombobox.AddItem((int)MyTextureQuality.LOW, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_TextureQuality_Low));
            m_textureQualityCombobox.AddItem((int)MyTextureQuality.MEDIUM, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_TextureQuality_Medium));
            m_textureQualityCombobox.AddItem((int)MyTextureQuality.HIGH, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_TextureQuality_High));

            m_textureQualityCombobox.SelectItemByKey((int)lastData.TextureQuality);
            m_textureQualityCombobox.ItemSelected += HandleDataChange;

            // Add and initialize model quality combobox
            m_modelQualityCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_ModelQuality, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_ModelQuality);
            // EXTREME can be picked by hand, but none of the three presets uses it.
            m_modelQualityCombobox.AddItem((int)MyRenderQualityEnum.LOW, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Low));
            m_modelQualityCombobox.AddItem((int)MyRenderQualityEnum.NORMAL, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Normal));
            m_modelQualityCombobox.AddItem((int)MyRenderQualityEnum.HIGH, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_High));
            m_modelQualityCombobox.AddItem((int)MyRenderQualityEnum.EXTREME, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Extreme));
            m_modelQualityCombobox.SelectItemByKey((int)lastData.ModelQuality);
            m_modelQualityCombobox.ItemSelected += HandleDataChange;

            // Add and initialize shading quality combobox
            m_shadingQualityCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_ShadingQuality, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_ShadingQuality);
            m_shadingQualityCombobox.AddItem((int)MyRenderQualityEnum.LOW, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Low));
            m_shadingQualityCombobox.AddItem((int)MyRenderQualityEnum.NORMAL, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Normal));
            m_shadingQualityCombobox.AddItem((int)MyRenderQualityEnum.HIGH, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_High));
            m_shadingQualityCombobox.AddItem((int)MyRenderQualityEnum.EXTREME, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Extreme));
            m_shadingQualityCombobox.SelectItemByKey((int)lastData.ShadingQuality);
            m_shadingQualityCombobox.ItemSelected += HandleDataChange;

            // Add and initialize terrain tessellation level combobox
            m_terrainDetailCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_TerrainLodQuality, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_TerrainLodQuality);
            // Terrain quality reuses the render quality enum, but it is stored on the graphics
            // settings as TerrainLodQuality rather than in UserSettings.
            m_terrainDetailCombobox.AddItem((int)MyRenderQualityEnum.LOW, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Low));
            m_terrainDetailCombobox.AddItem((int)MyRenderQualityEnum.NORMAL, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Normal));
            m_terrainDetailCombobox.AddItem((int)MyRenderQualityEnum.HIGH, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_High));
            m_terrainDetailCombobox.AddItem((int)MyRenderQualityEnum.EXTREME, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_QualityEnum_Extreme));
            m_terrainDetailCombobox.SelectItemByKey((int)lastData.TerrainQuality);
            m_terrainDetailCombobox.ItemSelected += HandleDataChange;            
            
            // The keys are enum values. The presets use NONE, X4 and X16, so X1 and X8 can only be
            // picked by hand.
            m_anisotropicFilteringCombobox = CreateCombobox(text: MyCommonTexts.ScreenGraphicsOptions_AnisotropicFiltering, tooltip: MyCommonTexts.TooltipScreenGraphicsOptions_AnisotropicFiltering);
            m_anisotropicFilteringCombobox.AddItem((int)MyTextureAnisoFiltering.NONE, VRage.MyTexts.GetString(MyCommonTexts.ScreenGraphicsOptions_AnisotropicFiltering_Off));
            m_anisotropicFilteringCombobox.AddItem((int)MyTextureAnisoFiltering.X1, "1x");
            m_anisotropicFilteringCombobox.AddItem((int)MyTextureAnisoFiltering.X4, "4x");
            m_anisotropicFilteringCombobox.AddItem((int)MyTextureAnisoFiltering.X8, "8x");
            m_anisotropicFilteringCombobox.AddItem((int)MyTextureAnisoFiltering.X16, "16x");
            m_anisotropicFilteringCombobox.SelectItemByKey((int)lastData.AnisotropicFiltering);
            m_anisotropicFilteringCombobox.ItemSelected += HandleDataChange;

            // Only four levels are added, so MyGrassDensity's Custom has no item in this box.
            m_grassDensityCombobox = CreateCombobox(text: MyCommonTexts.WorldSettings_GrassDensity,tooltip: MyCommonTexts.TooltipWorldSettings_GrassDensity);
            m_grassDensityCombobox.AddItem((int) MyGrassDensity.Disabled, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Disabled), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Disabled_Tooltip));
            m_grassDensityCombobox.AddItem((int) MyGrassDensity.Low, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Low), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Low_Tooltip));
            m_grassDensityCombobox.AddItem((int) MyGrassDensity.Medium, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Medium), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_Medium_Tooltip));
            m_grassDensityCombobox.AddItem((int) MyGrassDensity.High, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_High), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_GrassDensity_High_Tooltip));            
            // The selection comes from the density factor alone and ignores the stored draw
            // distance, so a factor of 0.3 selects Low whatever the distance is.
            m_grassDensityCombobox.SelectItemByKey((int) GetGrassDensityEnum(lastData.GrassDensityFactor));
            m_grassDensityCombobox.ItemSelected += HandleDataChange;

            // Six items, including Custom, whose value is typed into a dialog rather than taken
            // from a constant.
            m_vegetationViewDistanceCombobox = CreateCombobox(text: MyCommonTexts.WorldSettings_VegetationDistance ,tooltip: MyCommonTexts.TooltipWorldSettings_VegetationDistance);
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.Minimal, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Minimal), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Minimal_Tooltip));
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.Near, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Near), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Near_Tooltip));
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.Medium, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Medium), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Medium_Tooltip));
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.Far, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Far), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Far_Tooltip));
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.VeryFar, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_VeryFar), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_VeryFar_Tooltip));
            m_vegetationViewDistanceCombobox.AddItem((int) MyVegetationDistance.Custom, VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Custom), toolTip: VRage.MyTexts.GetString(MyMedievalTexts.Settings_Graphics_VegetationDistance_Custom_Tooltip));            
            // A stored value that exactly matches a constant, such as 320, selects Far. Any other
            // value, for example one typed into the Custom dialog, selects Custom.
            m_vegetationViewDistanceCombobox.SelectItemByKey((int) GetVegetationDistanceEnum(lastData.VegetationDistance));
            m_vegetationViewDistanceCombobox.ItemSelected += HandleDataChange;

            // Initialize FoV slider
            MyVideoSettingsManager.GetFovBounds(out fovMin, out fovMax);
            // Degrees are used from here on, both for the slider range and in the lambdas below,
            // which capture these converted locals.
            fovMin = MathHelper.ToDegrees(fovMin);
            fovMax = MathHelper.ToDegrees(fovMax);
            m_fovSlider = CreateSlider(text: MyCommonTexts.FieldOfView, tooltip: MyCommonTexts.ToolTipVideoOptionsFieldOfView, labelText: "{0}");
            m_fovSlider.MinValue = fovMin;
            m_fovSlider.MaxValue = fovMax;
            // 70 matches the field of view of every preset.
            m_fovSlider.DefaultValue = 70;
            // ValueToRatio and RatioToValue convert between degrees and the slider position from 0
            // to 1, and RatioToValue rounds to a whole degree. With bounds of, say, 40 and 90, a
            // ratio of 0.5 gives 0.5*50+40 = 65, and 65 maps back to 0.5. FormatLabel adds a
            // degree sign, and RatioFilter passes the ratio through unchanged.
            m_fovSlider.Properties = new MyGuiSliderProperties {
                FormatLabel = x => string.Format("{0}°", x),
                ValueToRatio = x => (float)((x - fovMin) / (fovMax - fovMin)),
                RatioToValue = x => (int)Math.Round(x * (fovMax - fovMin) + fovMin),
                RatioFilter = x => x
            };
            // lastData holds radians, so the value is converted to degrees to fit the slider's
            // range.
            m_fovSlider.Value = MathHelper.ToDegrees(lastData.FieldOfView);
        }

        #region Input handling

        /// <summary>
        /// Shared ItemSelected handler for every combobox except the preset box. It either opens
        /// the custom vegetation distance dialog or works out again which preset the controls now
        /// match. It updates the preset box but applies nothing to the graphics settings on its
        /// own.
        /// </summary>
        private void HandleDataChange(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            // Only the vegetation box's Custom item needs a value from the user; every other
            // choice is resolved from constants.
            if (combobox == m_vegetationViewDistanceCombobox && selectedItemKey == (long) MyVegetationDistance.Custom)       {
                // Show input dialog for custom value
                MyFloatInputDialog customViewDistanceDialog = new MyFloatInputDialog(caption: VRage.MyTexts.GetString(MyCommonTexts.WorldSettings_VegetationDistance), minValue: 0, maxValue: 5000, defaultValue: CurrentSettings.VegetationDistance);
                // Unlike other changes, a custom distance is saved and applied at once, because
                // Custom carries no number of its own. GetVegetationDistance reads the value back
                // from the manager, so it must be stored there. For example, entering 1000 stores
                // it, and later reads of CurrentSettings return 1000 while Custom stays selected.
                customViewDistanceDialog.ResultCallback += (float v) => {
                    var curSettings = CurrentSettings;
                    curSettings.VegetationDistance = v;
                    SaveAndApplySettings(curSettings);
                    // A typed-in distance counts as a custom setup, so the preset box goes to
                    // Custom without checking the presets.
                    m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Custom, false);
                };
                MyGuiSandbox.AddScreen(customViewDistanceDialog);
            } else {
                // Update the quality combobox if user is changing combobox
                if (CurrentSettings.EqualsPreset(PresetLow)) {
                    m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Low, false);
                } else if (CurrentSettings.EqualsPreset(PresetMedium)) {
                    m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Medium, false);
                } else if (CurrentSettings.EqualsPreset(PresetHigh)) { 
                    m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.High, false);
                } else {
                    m_qualityPresetCombobox.SelectItemByKey((int)PresetEnum.Custom, false);
                }
            }
        }

        /// <summary>
        /// Loads a preset by pushing its values into the controls through RestoreSettings. Custom,
        /// and any key outside the enum, leaves the controls as they are, so the user's current
        /// combination stays.
        /// </summary>
        private void HandleQualityPresetChange(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            // Change values based on preset
            switch ((PresetEnum)selectedItemKey) {
                case PresetEnum.Low:
                    RestoreSettings(PresetLow);
                    break;
                case PresetEnum.Medium:
                    RestoreSettings(PresetMedium);
                    break;
                case PresetEnum.High:
                    RestoreSettings(PresetHigh);
                    break;
                case PresetEnum.Custom:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Disabled and Custom both fall to the default case, so each yields a factor of 0.
        /// </summary>
        private float GetGrassDensityFactor(MyGrassDensity density) {
            switch (density) {
                case MyGrassDensity.Low: return GrassDensityLow;
                case MyGrassDensity.Medium: return GrassDensityMedium;
                case MyGrassDensity.High: return GrassDensityHigh;
                default: return GrassDensityDisabled;
            }
        }

        /// <summary>
        /// Uses the same level mapping as GetGrassDensityFactor to give the draw distance; for
        /// example, High gives 300, and Disabled or Custom gives 0.
        /// </summary>
        private float GetGrassDistance(MyGrassDensity density) {
            switch (density) {
                case MyGrassDensity.Low: return GrassDistanceLow;
                case MyGrassDensity.Medium: return GrassDistanceMedium;
                case MyGrassDensity.High: return GrassDistanceHigh;
                default: return GrassDistanceDisabled;
            }
        }

        /// <summary>
        /// Minimal and any unlisted value yield 0. Custom returns the distance currently stored in
        /// the video settings, which the Custom dialog keeps up to date, rather than a constant.
        /// </summary>
        private float GetVegetationDistance(MyVegetationDistance distance) {
            switch (distance) {
                case MyVegetationDistance.Near: return VegetationDistanceNear;
                case MyVegetationDistance.Medium: return VegetationDistanceMedium;
                case MyVegetationDistance.Far: return VegetationDistanceFar;
                case MyVegetationDistance.VeryFar: return VegetationDistanceVeryFar;
                case MyVegetationDistance.Custom: return MyVideoSettingsManager.CurrentGraphicsSettings.VegetationDistance;
                default: return VegetationDistanceMinimal;
            }
        }

        /// <summary>
        /// Exact float comparison works here because factors set through this screen come from
        /// these same constants; any other factor yields Custom. The order of the checks does not
        /// matter, since all four constants differ.
        /// </summary>
        private MyGrassDensity GetGrassDensityEnum(float value) {
            if (value == GrassDensityDisabled) return MyGrassDensity.Disabled;
            if (value == GrassDensityLow) return MyGrassDensity.Low;
            if (value == GrassDensityMedium) return MyGrassDensity.Medium;
            if (value == GrassDensityHigh) return MyGrassDensity.High;
            return MyGrassDensity.Custom;
        }

        /// <summary>
        /// Checked from the largest constant down; since all five differ, the order does not change
        /// the result. 0 gives Minimal, and a value matching none of them, such as 1000, gives
        /// Custom.
        /// </summary>
        private MyVegetationDistance GetVegetationDistanceEnum(float value) {
            if (value == VegetationDistanceVeryFar) return MyVegetationDistance.VeryFar;
            if (value == VegetationDistanceFar) return MyVegetationDistance.Far;
            if (value == VegetationDistanceMedium) return MyVegetationDistance.Medium;
            if (value == VegetationDistanceNear) return MyVegetationDistance.Near;
            if (value == VegetationDistanceMinimal) return MyVegetationDistance.Minimal;
            return MyVegetationDistance.Custom;
        }

        /// <summary>
        /// Copies every field of newSettings onto the manager's current graphics settings, then
        /// applies and stores them. SaveData calls it, and so does the custom vegetation dialog
        /// directly.
        /// </summary>
        private void SaveAndApplySettings(MyGraphicsOptionsData newSettings)
        {
            // All changes are made on this object and then handed to Apply below.
            MyGraphicsSettings graphicsSettings = MyVideoSettingsManager.CurrentGraphicsSettings;

            // Set user settings
            graphicsSettings.UserSettings.AntialiasingMode = newSettings.AntialiasingMode;
            graphicsSettings.UserSettings.ShadowQuality = newSettings.ShadowQuality;
            graphicsSettings.UserSettings.AmbientOcclusion = newSettings.AmbientOcclusion;
            graphicsSettings.UserSettings.TextureQuality = newSettings.TextureQuality;
            graphicsSettings.UserSettings.ModelQuality = newSettings.ModelQuality;
            graphicsSettings.UserSettings.ShadingQuality = newSettings.ShadingQuality;         
            
            // Terrain quality, vegetation distance and field of view live on the graphics settings
            // object itself, not in UserSettings. CurrentSettings reads its fallbacks from the
            // same places.
            graphicsSettings.TerrainLodQuality = newSettings.TerrainQuality;
            graphicsSettings.UserSettings.AnisotropicFiltering = newSettings.AnisotropicFiltering;
            graphicsSettings.UserSettings.GrassDensityFactor = newSettings.GrassDensityFactor;
            graphicsSettings.UserSettings.GrassDrawDistance = newSettings.GrassDrawDistance;
            graphicsSettings.VegetationDistance = newSettings.VegetationDistance;
            graphicsSettings.FieldOfView = newSettings.FieldOfView;

            // Apply settings
            MyVideoSettingsManager.Apply(graphicsSettings);
            MyVideoSettingsManager.SaveCurrentSettings();
        }
        
        /// <summary>
        /// Reads the controls once, applies and stores the result, then lets the base class finish
        /// and return its result.
        /// </summary>
        protected override bool SaveData()
        {
            MyGraphicsOptionsData newSettings = CurrentSettings;
            SaveAndApplySettings(newSettings);
            return base.SaveData();
        }

        /// <summary>
        /// Puts the given settings back into the controls; HandleQualityPresetChange uses it to
        /// load a preset. The controls must already exist, because each combobox is used without a
        /// null check.
        /// </summary>
        protected override void RestoreSettings(MyGraphicsOptionsData oldSettings)
        {
            base.RestoreSettings(oldSettings);

            m_antiAliasingCombobox.SelectItemByKey((int)oldSettings.AntialiasingMode);
            m_shadowQualityCombobox.SelectItemByKey((int)oldSettings.ShadowQuality);
            m_ambientOcclusionCombobox.SelectItemByKey((int)oldSettings.AmbientOcclusion);
            m_textureQualityCombobox.SelectItemByKey((int)oldSettings.TextureQuality);
            m_modelQualityCombobox.SelectItemByKey((int)oldSettings.ModelQuality);
            m_shadingQualityCombobox.SelectItemByKey((int)oldSettings.ShadingQuality);
            m_terrainDetailCombobox.SelectItemByKey((int)oldSettings.TerrainQuality);
            m_anisotropicFilteringCombobox.SelectItemByKey((int)oldSettings.AnisotropicFiltering);
            // Grass is restored from the density factor alone and vegetation from its exact
            // distance, so a distance that matches no constant selects Custom.
            m_grassDensityCombobox.SelectItemByKey((int) GetGrassDensityEnum(oldSettings.GrassDensityFactor));
            m_vegetationViewDistanceCombobox.SelectItemByKey((int) GetVegetationDistanceEnum(oldSettings.VegetationDistance));
        }
    }
}
