/*
 * Shows a popup that edits session settings, either for a scenario preset that can then be saved
 * or played, or for an existing world checkpoint that is written back to its file. In preset mode
 * the list first holds the public scenario definitions. A chained workshop query then appends
 * planet items and, after that, world items. Picking a row rewrites the preset's base scenario,
 * mod id and mod type and updates the preview. Radio groups and the advanced and mods sub-screens
 * write straight into the shared Settings object. Play starts the session behind a blank loading
 * backdrop once mods are resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.GUI.Controls;
using Medieval.GUI.Helpers;
using Medieval.GUI.MainMenu.WorldOptions;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Analytics;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.World;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Styles;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.ModAPI;
using VRage.GameServices;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ParallelWorkers;
using VRage.Utils;
using VRageMath;
namespace Medieval.GUI.MainMenu
{
    public class MyCustomizeSettingsScreen : MyGuiScreenBase, IListDatasource
    {
        /// <summary>
        /// One row of the scenario list: a scenario definition, a workshop item, or both. Planet
        /// rows carry the modded-planet scenario together with their workshop item. World rows
        /// carry only the workshop item.
        /// </summary>
        private class ScenarioEntry
        {
            /// <summary>
            /// Null for World entries; for Planet entries this is the first public scenario that
            /// supports modded planets.
            /// </summary>
            public MyScenarioDefinition m_scenarioDefinition;
            /// <summary>
            /// Null for plain Scenario entries; when set it takes precedence over the definition
            /// for title, description and icons.
            /// </summary>
            public MyWorkshopItem m_workshopItem;
            /// <summary>
            /// Set by the object initializer at each creation site rather than by the constructor,
            /// so it is read later to decide between world loading and preset play.
            /// </summary>
            public EntryTypes EntryType;

            public enum EntryTypes
            {
                Scenario,
                Planet,
                World
            }

            public ScenarioEntry(MyScenarioDefinition scenario, MyWorkshopItem workshopItem)
            {
                m_scenarioDefinition = scenario;
                m_workshopItem = workshopItem;
            }

            /// <summary>
            /// Prefers the workshop title, then the definition name, then a localized placeholder
            /// when both sources are null.
            /// </summary>
            public string Title
            {
                get
                {
                    if (m_workshopItem != null)
                    {
                        return m_workshopItem.Title;
                    }
                    if (m_scenarioDefinition != null)
                    {
                        return m_scenarioDefinition.DisplayNameText;
                    }
                    return MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_UnknownScenario);
                }
            }

            /// <summary>
            /// Same precedence as Title, but falls back to an empty string rather than a
            /// placeholder.
            /// </summary>
            public string Description
            {
                get
                {
                    if (m_workshopItem != null)
                    {
                        return m_workshopItem.Description;
                    }
                    if (m_scenarioDefinition != null)
                    {
                        return m_scenarioDefinition.DescriptionText;
                    }
                    return string.Empty;
                }
            }

            /// <summary>
            /// A workshop item yields a one-element array holding its thumbnail; a definition
            /// yields its own icon list; with neither source the result is null.
            /// </summary>
            public string[] Icons
            {
                get
                {
                    if (m_workshopItem != null)
                    {
                        return new string[1]
                        {
                            m_workshopItem.Thumbnail,
                        };
                    }
                    if (m_scenarioDefinition != null)
                    {
                        return m_scenarioDefinition.Icons;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Visual row for the scenario list: icon on the left, name and description stacked to its
        /// right, with a hover tooltip. UserData holds the source definition or workshop item,
        /// which UpdateSelectedItem later reads back by type.
        /// </summary>
        private class MyScenarioListElement : MyGuiControlParent
        {
            private MyGuiControlLabel m_nameLabel;

            private MyGuiControlLabel m_descriptionLabel;

            private MyGuiControlImage m_icon;

            /// <summary>
            /// Row tints are a warm base colour at 0.6 alpha normally and 0.7 on hover. Selected
            /// rows use a dark opaque colour, and their name text switches to SelectedFontColor.
            /// </summary>
            private static readonly Color DefaultColor = new Color(new Color(249, 212, 157), 0.6f);

            private static readonly Color ActiveColor = new Color(new Color(249, 212, 157), 0.7f);

            private static readonly Color SelectedColor = new Color(new Color(69, 43, 12), 1f);

            private static readonly Color DefaultBorder = new Color(0, 0, 0, 125);

            private static readonly Color HighlightBorder = new Color(241, 241, 233, 192);

            private static readonly Color SelectedFontColor = new Color(241, 241, 233, 255);

            /// <summary>
            /// Overwritten in CreateControls with the colour the label style applied, so
            /// deselecting restores the styled text colour rather than this initial value.
            /// </summary>
            private Color DefaultFontColor = new Color(0, 0, 0, 125);

            private bool m_isSelected = false;

            /// <summary>
            /// The setter only repaints when the value really changes. On deselect it picks the
            /// hover or normal tint from the current mouse state, so a row deselected under the
            /// cursor stays highlighted.
            /// </summary>
            public bool Selected
            {
                get => m_isSelected;
                set
                {
                    if (m_isSelected != value)
                    {
                        m_isSelected = value;
                        if (Selected)
                        {
                            base.ColorMask = SelectedColor;
                        }
                        else
                        {
                            base.ColorMask = (base.IsMouseOver ? ActiveColor : DefaultColor);
                        }
                        m_nameLabel.ColorMask = (Selected ? SelectedFontColor : DefaultFontColor);
                    }
                }
            }

            /// <summary>
            /// Builds the row from a scenario definition and picks a tooltip wrap width so the
            /// tooltip is not too tall and narrow.
            /// </summary>
            public MyScenarioListElement(MyScenarioDefinition scenario)
            {
                base.UserData = scenario;
                CreateControls();
                m_nameLabel.Text = scenario.DisplayNameText;
                m_icon.SetTextures(scenario.Icons);
                m_descriptionLabel.Text = scenario.DescriptionText;
                // The loop starts at a wrap width of 0.2 and widens by 0.1 per pass, rebuilding
                // the tooltip each time. It stops once width divided by height reaches 0.75 or the
                // width reaches 1. For example, a 0.2 by 0.5 tooltip gives 0.4 and is retried
                // wider; the last tooltip built is the one attached.
                MyTooltip myTooltip = null;
                float tooltipAspect = 0f;
                for (float wrapWidth = 0.2f; tooltipAspect < 0.75f && wrapWidth < 1; wrapWidth += 0.1f)
                {
                    myTooltip = new MyTooltip();
                    StringBuilder stringBuilder = new StringBuilder(scenario.DescriptionText);
                    stringBuilder.Autowrap(wrapWidth, myTooltip.BodyFont.Font, myTooltip.BodyFont.Size);
                    myTooltip.AddTitle(scenario.DisplayNameText);
                    myTooltip.AddLine(stringBuilder.ToString());
                    tooltipAspect = myTooltip.Size.X / myTooltip.Size.Y;
                }
                SetToolTip(myTooltip);
            }

            /// <summary>
            /// Same as the definition constructor but sourced from a workshop item's title,
            /// thumbnail and description.
            /// </summary>
            public MyScenarioListElement(MyWorkshopItem item)
            {
                base.UserData = item;
                CreateControls();
                m_nameLabel.Text = item.Title;
                m_icon.SetTexture(item.Thumbnail);
                m_descriptionLabel.Text = item.Description;
                MyTooltip myTooltip = null;
                float tooltipAspect = 0f;
                string text = item.Description;
                // Only the tooltip text is cut to 768 characters; the description label below
                // still receives the full text.
                if (text.Length > 768)
                {
                    text = text.Substring(0, 768);
                }
                for (float wrapWidth = 0.2f; tooltipAspect < 0.75f && wrapWidth < 1; wrapWidth += 0.1f)
                {
                    myTooltip = new MyTooltip();
                    StringBuilder stringBuilder = new StringBuilder(text);
                    stringBuilder.Autowrap(wrapWidth, myTooltip.BodyFont.Font, myTooltip.BodyFont.Size);
                    myTooltip.AddTitle(item.Title);
                    myTooltip.AddLine(stringBuilder.ToString());
                    tooltipAspect = myTooltip.Size.X / myTooltip.Size.Y;
                }
                SetToolTip(myTooltip);
            }

            /// <summary>
            /// Shared by both constructors and must run before they set label text and icons,
            /// because it creates those controls.
            /// </summary>
            private void CreateControls()
            {
                // Starts with a 2-wide border; the hover handler later always redraws it 1 wide,
                // so the width changes after the first hover.
                Border = new MyBorderStyle(true, 2, new Color(0, 0, 0, 125));
                base.IsActiveControl = true;
                base.OnMouseOverChanged += HandleMouseOverChanged;
                BackgroundTexture = MyGuiConstants.TEXTURE_GUI_BLANK;
                base.ColorMask = DefaultColor;
                m_icon = new MyGuiControlImage();
                m_icon.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                m_icon.SetTexture("Textures/GUI/Keen_Logo_64.png");
                m_icon.ColorMask = new Color(0.7f, 0.7f, 0.7f, 0.9f);
                // A width-to-height ratio of 0.75 matches the height/1.3333 icon sizing done in
                // OnSizeChanged.
                m_icon.AspectRatio = 0.75f;
                m_icon.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
                base.Controls.Add(m_icon);
                m_nameLabel = new MyGuiControlLabel();
                m_nameLabel.ApplyStyle("CustomizePreset_ElementLabel");
                m_nameLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                m_nameLabel.AutoEllipsis = true;
                m_nameLabel.ScissorContent = true;
                base.Controls.Add(m_nameLabel);
                m_descriptionLabel = new MyGuiControlLabel();
                m_descriptionLabel.ApplyStyle("CustomizePreset_DescriptionLabel");
                m_descriptionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                m_descriptionLabel.AutoEllipsis = true;
                m_descriptionLabel.ScissorContent = true;
                base.Controls.Add(m_descriptionLabel);
                // Reads the colour only after ApplyStyle so the captured value is the style's
                // colour.
                DefaultFontColor = m_nameLabel.ColorMask;
            }

            /// <summary>
            /// Lays children out relative to the row's centre, since positions here are offsets
            /// from the parent centre with top-left origins.
            /// </summary>
            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // X is a 10-pixel margin in normalized units; Y is the row height minus 20 pixels,
                // which becomes the icon height.
                Vector2 vector = new Vector2(10f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, base.Size.Y - 20f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                // Width is height divided by 1.3333, a 3:4 icon; for a usable height of 0.06 the
                // icon is 0.045 wide.
                m_icon.Size = new Vector2(vector.Y / 1.33333337f, vector.Y);
                // -0.5 * Size is the row's top-left corner; the offset adds the left margin and
                // centres the icon vertically.
                m_icon.Position = -0.5f * base.Size + new Vector2(vector.X, 0.5f * base.Size.Y - 0.5f * m_icon.Size.Y);
                m_nameLabel.Position = m_icon.Position + new Vector2(m_icon.Size.X + vector.X, 0f);
                // Label width is the row width minus the icon width and three margins (left of
                // icon, between icon and text, right edge).
                m_nameLabel.Size = new Vector2(base.Size.X - 3f * vector.X - m_icon.Size.X, m_nameLabel.Size.Y);
                m_descriptionLabel.Position = m_nameLabel.Position + new Vector2(0f, m_nameLabel.Size.Y);
                // The description takes whatever height the icon has left below the name label, so
                // it never extends past the icon's bottom.
                m_descriptionLabel.Size = new Vector2(base.Size.X - 3f * vector.X - m_icon.Size.X, m_icon.Size.Y - m_nameLabel.Size.Y);
                // Rewraps on every resize because the wrap width depends on the row width just
                // computed.
                m_descriptionLabel.Wordwrap(m_descriptionLabel.Size.X);
            }

            /// <summary>
            /// Repaints tint, border and name colour on hover changes while keeping the selected
            /// tint when the row is selected.
            /// </summary>
            private void HandleMouseOverChanged(MyGuiControlBase control, bool isOver)
            {
                if (Selected)
                {
                    base.ColorMask = SelectedColor;
                }
                else
                {
                    base.ColorMask = (isOver ? ActiveColor : DefaultColor);
                }
                Border = new MyBorderStyle(true, 1, isOver ? HighlightBorder : DefaultBorder);
                m_nameLabel.ColorMask = (Selected ? SelectedFontColor : DefaultFontColor);
            }
        }

        /// <summary>
        /// Async job that fetches subscribed workshop items tagged "planet" on a worker thread and
        /// exposes them through IMyAsyncResult.
        /// </summary>
        private class ModsLoad : IMyAsyncResult
        {
            public bool IsCompleted { get; private set; }

            public WorkHandle Task { get; private set; }

            public List<MyWorkshopItem> Mods { get; private set; }

            /// <summary>
            /// The work starts as soon as Create returns the object; callers poll IsCompleted and
            /// then read Mods.
            /// </summary>
            public static ModsLoad Create()
            {
                ModsLoad res = new ModsLoad();
                res.Task = Workers.Do(res.LoadMods);
                return res;
            }

            /// <summary>
            /// Runs on the worker: fetches blocking, sorts by name, then publishes.
            /// </summary>
            private void LoadMods()
            {
                List<MyWorkshopItem> list = new List<MyWorkshopItem>();
                MyWorkshop.GetSubscribedItemsBlocking(list, new string[1]
                {
                    "planet"
                });
                list.Sort(MyWorkshopItem.NameComparer);
                // Mods is assigned before IsCompleted is set, so a caller that sees completion
                // also finds the list.
                Mods = list;
                IsCompleted = true;
            }

            public void Cancel()
            {
            }
        }

        /// <summary>
        /// The preset this screen was opened for; null in checkpoint mode. It drives the title and
        /// is passed to the save screen.
        /// </summary>
        private MyScenarioPreset m_sourcePreset;

        /// <summary>
        /// Editable preset object builder; null in checkpoint mode. List selection, the radio
        /// groups and the save and play handlers all modify it.
        /// </summary>
        private MyObjectBuilder_ScenarioPreset m_preset;

        /// <summary>
        /// World checkpoint being edited; null in preset mode. Its presence selects the narrower
        /// layout with Save/Cancel instead of Save Preset/Play.
        /// </summary>
        private MyObjectBuilder_Checkpoint m_checkpoint;

        /// <summary>
        /// File location passed to MyLocalCache.SaveCheckpoint when Save is pressed.
        /// </summary>
        private string m_checkpointPath;

        private MyDecoratedPanel m_panel;

        private MyGuiControlLabel m_selectedScenarioName;

        private MyGuiControlImage m_selectedScenarioImage;

        private MyGuiControlLabel m_selectedScenarioDescription;

        /// <summary>
        /// Created only in preset mode; the workshop query in OnShow is skipped while it is null.
        /// </summary>
        private MyList m_scenarioList;

        /// <summary>
        /// First public scenario with SupportsModdedPlanets found by the constructor. Every
        /// workshop row selection uses its Id as the base scenario.
        /// </summary>
        private MyScenarioDefinition m_customPlanetScenario;

        /// <summary>
        /// Set only when the world query finishes, so leaving and reopening the screen before then
        /// restarts the chain in OnShow.
        /// </summary>
        private bool m_workshopChecked;

        /// <summary>
        /// Non-null while either workshop query is running; this also adds the spinner row in
        /// NumberOfItems.
        /// </summary>
        private MyWorkshopQuery m_activeQuery;

        private MyScenarioListElement m_selectedListItem;

        /// <summary>
        /// Parallel to m_selectedListItem but indexes the entry list; it decides whether Play loads
        /// a workshop world or starts a preset.
        /// </summary>
        private ScenarioEntry m_selectedEntry;

        /// <summary>
        /// List order is public definitions first, then planet items page by page, then world
        /// items; list row indexes map straight into it.
        /// </summary>
        private List<ScenarioEntry> m_scenarioEntries = new List<ScenarioEntry>();

        /// <summary>
        /// Returns the preset's settings when there is a preset, otherwise the checkpoint's.
        /// Controls write into this same object, so edits are live on it.
        /// </summary>
        private MyObjectBuilder_SessionSettings Settings
        {
            get
            {
                if (m_preset != null)
                {
                    return m_preset.Settings;
                }
                if (m_checkpoint != null)
                {
                    return m_checkpoint.Settings;
                }
                return null;
            }
        }

        /// <summary>
        /// Preset mode. overrideSettings, when given, replaces the builder taken from the preset.
        /// </summary>
        public MyCustomizeSettingsScreen(MyScenarioPreset preset, MyObjectBuilder_ScenarioPreset overrideSettings = null)
        {
            CanHideOthers = true;
            EnabledBackgroundFade = true;
            m_isTopScreen = true;
            m_sourcePreset = preset;
            m_preset = (overrideSettings ?? ((MyObjectBuilder_ScenarioPreset)preset.GetObjectBuilder()));
            // Both constructors must fill the entry list and set m_preset or m_checkpoint before
            // RecreateControls, which reads Settings right away.
            IEnumerable<MyScenarioDefinition> scenarioDefinitions = MyDefinitionManager.GetOfType<MyScenarioDefinition>();
            if (scenarioDefinitions != null)
            {
                foreach (MyScenarioDefinition item in scenarioDefinitions)
                {
                    if (item.Public)
                    {
                        m_scenarioEntries.Add(new ScenarioEntry(item, null)
                        {
                            EntryType = ScenarioEntry.EntryTypes.Scenario
                        });
                        // Only the first public scenario that supports modded planets is kept, in
                        // definition order.
                        if (item.SupportsModdedPlanets && m_customPlanetScenario == null)
                        {
                            m_customPlanetScenario = item;
                        }
                    }
                }
            }
            RecreateControls(true);
        }

        /// <summary>
        /// Checkpoint mode: edits the checkpoint's settings and mod setup, with no scenario list or
        /// workshop query.
        /// </summary>
        public MyCustomizeSettingsScreen(MyObjectBuilder_Checkpoint checkpoint, string path)
        {
            CanHideOthers = true;
            EnabledBackgroundFade = true;
            m_isTopScreen = true;
            m_checkpoint = checkpoint;
            m_checkpointPath = path;
            IEnumerable<MyScenarioDefinition> scenarioDefinitions = MyDefinitionManager.GetOfType<MyScenarioDefinition>();
            if (scenarioDefinitions != null)
            {
                foreach (MyScenarioDefinition item in scenarioDefinitions)
                {
                    if (item.Public)
                    {
                        m_scenarioEntries.Add(new ScenarioEntry(item, null)
                        {
                            EntryType = ScenarioEntry.EntryTypes.Scenario
                        });
                        if (item.SupportsModdedPlanets && m_customPlanetScenario == null)
                        {
                            m_customPlanetScenario = item;
                        }
                    }
                }
            }
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "Customize Preset Screen";
        }

        /// <summary>
        /// Builds the panel, the bottom buttons, the scenario column in preset mode, and the basic
        /// settings column shared by both modes.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            Vector2 spacing = new Vector2(30f, 25f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            // Checkpoint mode has no scenario column, so the panel is 840 pixels wide instead of
            // 1400.
            float panelWidth = (m_checkpoint != null) ? 840 : 1400;
            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.PopupPanel);
            m_panel.Size = new Vector2(panelWidth, 1100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_panel.OnTopRightButtonClicked += HandleCloseClicked;
            // Children are laid out left to right with horizontal gaps of spacing.X, and the
            // bottom padding is increased by two vertical spacings to leave room for the bottom
            // buttons.
            m_panel.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.TOP, m_panel.Padding + new MyGuiBorderThickness(0f, 0f, 0f, spacing.Y * 2f), spacing.X);
            base.Controls.Add(m_panel);
            if (m_sourcePreset != null)
            {
                // A default preset that does not start immediately gets the generic "new" title;
                // any other preset is named in the title.
                if (m_sourcePreset.IsDefault && !m_sourcePreset.StartsImmediately)
                {
                    m_panel.Title = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CustomizeNew);
                }
                else
                {
                    m_panel.Title = string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CustomizeName), m_sourcePreset.DisplayName);
                }
            }
            else if (m_checkpoint != null)
            {
                m_panel.Title = string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CustomizeName), m_checkpoint.SessionName);
            }
            else
            {
                m_panel.Title = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Customize);
            }
            MyLabelledControl basicSettingsControl;
            if (m_checkpoint == null)
            {
                MyGuiControlImageButton savePresetButton = new MyGuiControlImageButton();
                savePresetButton.ApplyStyle("DecoratedPanel_Button");
                savePresetButton.Text = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_SavePreset);
                savePresetButton.LayoutStyle = MyGuiControlLayoutStyle.Fixed;
                savePresetButton.Size = new Vector2(300f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                savePresetButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
                // Buttons sit at plus and minus a quarter of the panel's inner width from centre,
                // bottom-aligned halfway into the bottom padding.
                savePresetButton.Position = new Vector2(-0.25f * (m_panel.Size.X - m_panel.Padding.HorizontalSum), 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom);
                savePresetButton.ButtonClicked += HandleSavePresetClicked;
                base.Controls.Add(savePresetButton);
                MyGuiControlImageButton playButton = new MyGuiControlImageButton();
                playButton.ApplyStyle("DecoratedPanel_Button");
                playButton.Text = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play);
                playButton.LayoutStyle = MyGuiControlLayoutStyle.Fixed;
                playButton.Size = new Vector2(300f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                playButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
                playButton.Position = new Vector2(0.25f * (m_panel.Size.X - m_panel.Padding.HorizontalSum), 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom);
                playButton.ButtonClicked += HandlePlayPresetClicked;
                base.Controls.Add(playButton);
            }
            else
            {
                MyGuiControlImageButton saveButton = new MyGuiControlImageButton();
                saveButton.ApplyStyle("DecoratedPanel_Button");
                saveButton.Text = MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave);
                saveButton.LayoutStyle = MyGuiControlLayoutStyle.Fixed;
                saveButton.Size = new Vector2(200f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                saveButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
                saveButton.Position = new Vector2(-0.25f * (m_panel.Size.X - m_panel.Padding.HorizontalSum), 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom);
                saveButton.ButtonClicked += HandleSaveSettingsClicked;
                base.Controls.Add(saveButton);
                MyGuiControlImageButton cancelButton = new MyGuiControlImageButton();
                cancelButton.ApplyStyle("DecoratedPanel_Button");
                cancelButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);
                cancelButton.LayoutStyle = MyGuiControlLayoutStyle.Fixed;
                cancelButton.Size = new Vector2(200f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                cancelButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
                cancelButton.Position = new Vector2(0.25f * (m_panel.Size.X - m_panel.Padding.HorizontalSum), 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom);
                cancelButton.ButtonClicked += HandleCancelClicked;
                base.Controls.Add(cancelButton);
            }
            if (m_checkpoint == null)
            {
                MyGuiControlParent scenarioColumn = new MyGuiControlParent();
                scenarioColumn.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
                scenarioColumn.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, null, spacing.Y);
                scenarioColumn.Size = new Vector2(530f, 0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                // Inserted at the panel's DecorationLayer index rather than appended, placing it
                // among the panel's own controls at that position.
                m_panel.Controls.Insert(m_panel.DecorationLayer, scenarioColumn);
                MyLabelledControl previewControl = new MyLabelledControl(fillHorizontalSpace: true);
                previewControl.Label = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_MyLabelledControl_Preview);
                previewControl.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
                previewControl.Size = new Vector2(0f, 400f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
                MyGuiControlParent previewContainer = new MyGuiControlParent();
                previewContainer.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
                previewContainer.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, new MyGuiBorderThickness(5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0f), 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                previewControl.Child = previewContainer;
                m_selectedScenarioName = new MyGuiControlLabel();
                m_selectedScenarioName.ApplyStyle("MainMenuLabel");
                m_selectedScenarioName.Text = MyTexts.GetString(MyStringId.GetOrCompute("DisplayName_ArenaStart"));
                previewContainer.Controls.Add(m_selectedScenarioName);
                m_selectedScenarioImage = new MyGuiControlImage();
                m_selectedScenarioImage.SetTexture("Scenarios\\Planet\\Thumbnails\\Quickstart.png");
                m_selectedScenarioImage.AspectRatio = 0.75f;
                m_selectedScenarioImage.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
                previewContainer.Controls.Add(m_selectedScenarioImage);
                m_selectedScenarioDescription = new MyGuiControlLabel();
                m_selectedScenarioDescription.ApplyStyle("ContextMenuSliderLabel");
                m_selectedScenarioDescription.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
                m_selectedScenarioDescription.Text = "Temporary text that gets replaced later";
                // Rewraps the preview description to the label's own width whenever it is resized.
                m_selectedScenarioDescription.SizeChanged += delegate(IMyGuiControlsOwner control, Vector2 size)
                {
                    ((MyGuiControlLabel)control).Wordwrap(size.X);
                };
                previewContainer.Controls.Add(m_selectedScenarioDescription);
                MyLabelledControl scenarioListControl = new MyLabelledControl(fillHorizontalSpace: true);
                scenarioListControl.Label = MyTexts.GetString(MyMedievalTexts.ScreenCustomWorld_ScenarioLabel);
                scenarioListControl.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
                scenarioColumn.Controls.Add(scenarioListControl);
                m_scenarioList = new MyList();
                m_scenarioList.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
                // The screen itself serves the list's rows through NumberOfItems and
                // GetControlForIndex.
                m_scenarioList.Datasource = this;
                m_scenarioList.Padding = 8f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
                // Selection changes are routed through HandleScenarioSelected, which keeps row
                // highlight and preset fields in step.
                m_scenarioList.OnItemSelected += HandleScenarioSelected;
                scenarioListControl.Child = m_scenarioList;
            }
            basicSettingsControl = new MyLabelledControl(fillHorizontalSpace: true);
            basicSettingsControl.Label = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_MyLabelledControl_BasicSettings);
            basicSettingsControl.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
            m_panel.Controls.Insert(m_panel.DecorationLayer, basicSettingsControl);
            MyGuiControlParent basicSettingsContainer = new MyGuiControlParent();
            basicSettingsContainer.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
            // Contents are stacked top to bottom and left-aligned, with the screen spacing as
            // inner border and 5 pixels between items.
            basicSettingsContainer.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.LEFT, new MyGuiBorderThickness(spacing.X, spacing.Y), 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyCommonTexts.WorldSettings_GameMode), isTitle: true);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_GameModeDescription), isTitle: false);
            MyRadioButtonGroup<MyGameModeEnum> gameModeGroup = new MyRadioButtonGroup<MyGameModeEnum>(MyStringId.GetOrCompute("CustomizePreset_ValueLabel"), MyStringId.GetOrCompute("ThinButton"));
            gameModeGroup.AddOption(MyGameModeEnum.Creative, MyTexts.GetString(MyCommonTexts.WorldSettings_GameModeCreative), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CreativeTooltip));
            gameModeGroup.AddOption(MyGameModeEnum.Survival, MyTexts.GetString(MyCommonTexts.WorldSettings_GameModeSurvival), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_SurvivalTooltip));
            gameModeGroup.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
            gameModeGroup.Size = new Vector2(basicSettingsContainer.Size.X, 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            // Each group is seeded from Settings and its change handler writes back to the same
            // object immediately, with no separate apply step.
            gameModeGroup.SelectedValue = Settings.GameMode;
            gameModeGroup.OnSelectedValueChanged += delegate(MyRadioButtonGroup<MyGameModeEnum> group, MyGameModeEnum value)
            {
                Settings.GameMode = value;
            };
            basicSettingsContainer.Controls.Add(gameModeGroup);
            CreateVerticalSpacing(basicSettingsContainer);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyCommonTexts.WorldSettings_AutoSave), isTitle: true);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveDescription), isTitle: false);
            MyRadioButtonGroup<uint> autoSaveGroup = new MyRadioButtonGroup<uint>(MyStringId.GetOrCompute("CustomizePreset_ValueLabel"), MyStringId.GetOrCompute("ThinButton"));
            // Values are minutes stored into AutoSaveInMinutes; 0 means off, and the labels show
            // the same numbers.
            autoSaveGroup.AddOption(0u, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Off), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveDisableTooltip));
            autoSaveGroup.AddOption(5u, "05", string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveEveryXTooltip), "5"));
            autoSaveGroup.AddOption(15u, "15", string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveEveryXTooltip), "15"));
            autoSaveGroup.AddOption(30u, "30", string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveEveryXTooltip), "30"));
            autoSaveGroup.AddOption(60u, "60", MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AutoSaveHourlyTooltip));
            autoSaveGroup.Label = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Minutes);
            autoSaveGroup.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
            autoSaveGroup.Size = new Vector2(basicSettingsContainer.Size.X, 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            autoSaveGroup.SelectedValue = Settings.AutoSaveInMinutes;
            autoSaveGroup.OnSelectedValueChanged += delegate(MyRadioButtonGroup<uint> group, uint value)
            {
                Settings.AutoSaveInMinutes = value;
            };
            basicSettingsContainer.Controls.Add(autoSaveGroup);
            CreateVerticalSpacing(basicSettingsContainer);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineMode), isTitle: true);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_OnlineModeDescription), isTitle: false);
            MyRadioButtonGroup<MyOnlineModeEnum> onlineModeGroup = new MyRadioButtonGroup<MyOnlineModeEnum>(MyStringId.GetOrCompute("CustomizePreset_ValueLabel"), MyStringId.GetOrCompute("ThinButton"));
            onlineModeGroup.AddOption(MyOnlineModeEnum.OFFLINE, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModeOffline), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_OfflineTooltip));
            onlineModeGroup.AddOption(MyOnlineModeEnum.PRIVATE, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModePrivate), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_PrivateTooltip));
            onlineModeGroup.AddOption(MyOnlineModeEnum.FRIENDS, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModeFriends), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_FriendsTooltip));
            onlineModeGroup.AddOption(MyOnlineModeEnum.PUBLIC, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModePublic), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_PublicTooltip));
            onlineModeGroup.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
            onlineModeGroup.Size = new Vector2(basicSettingsContainer.Size.X, 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            onlineModeGroup.SelectedValue = Settings.OnlineMode;
            onlineModeGroup.OnSelectedValueChanged += delegate(MyRadioButtonGroup<MyOnlineModeEnum> group, MyOnlineModeEnum value)
            {
                Settings.OnlineMode = value;
            };
            basicSettingsContainer.Controls.Add(onlineModeGroup);
            CreateVerticalSpacing(basicSettingsContainer);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_MyLabelledControl_ManageMods), isTitle: true);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_ModsDescription), isTitle: false);
            MyGuiControlImageButton modsButton = new MyGuiControlImageButton();
            modsButton.ApplyStyle("DecoratedPanel_Button");
            modsButton.Text = MyTexts.GetString(MyCommonTexts.WorldSettings_Mods);
            modsButton.Size = new Vector2(300f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            modsButton.ButtonClicked += ManageModsClicked;
            basicSettingsContainer.Controls.Add(modsButton);
            CreateVerticalSpacing(basicSettingsContainer);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.NewWorld_SetupAdvancedSettings), isTitle: true);
            CreateLabel(basicSettingsContainer, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_AdvamcedSettingsDescription), isTitle: false);
            MyGuiControlImageButton advancedSettingsButton = new MyGuiControlImageButton();
            advancedSettingsButton.ApplyStyle("DecoratedPanel_Button");
            advancedSettingsButton.Text = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Advanced);
            advancedSettingsButton.Size = new Vector2(300f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            advancedSettingsButton.ButtonClicked += ManageAdvancedSettingsClicked;
            basicSettingsContainer.Controls.Add(advancedSettingsButton);
            basicSettingsControl.Child = basicSettingsContainer;
            // Forces a layout pass once every child is added, so the SizeChanged handlers from
            // CreateLabel wrap the labels to the container width.
            basicSettingsContainer.Layout.RefreshLayout();
        }

        /// <summary>
        /// Starts the workshop lookup the first time the screen is shown in preset mode; the planet
        /// query chains into the world query on completion.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();
            // Skipped when both queries already finished, when one is still running, or in
            // checkpoint mode where there is no list.
            if (!m_workshopChecked && m_activeQuery == null && m_scenarioList != null)
            {
                m_activeQuery = MyGameService.CreateWorkshopQuery();
                m_activeQuery.CacheExpirationTime = 30u;
                m_activeQuery.RequiredTags = new List<string>();
                m_activeQuery.RequiredTags.Add("Planet");
                m_activeQuery.ReturnLongDescription = true;
                m_activeQuery.UserId = MyGameService.UserId;
                m_activeQuery.QueryPageCompleted += OnPlanetsReceived;
                m_activeQuery.QueryCompleted += OnPlanetsCompleted;
                m_activeQuery.Run();
                // Refreshing now that m_activeQuery is set adds the spinner row at the end of the
                // list.
                m_scenarioList.RefreshList(false);
            }
        }

        /// <summary>
        /// Each page of world results becomes World entries with no scenario definition, appended
        /// after all planet entries.
        /// </summary>
        private void OnWorldsReceived(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            foreach (MyWorkshopItem item in query.Items)
            {
                m_scenarioEntries.Add(new ScenarioEntry(null, item)
                {
                    EntryType = ScenarioEntry.EntryTypes.World
                });
            }
            m_scenarioList.RefreshList(false);
        }

        /// <summary>
        /// End of the chain: clearing the query drops the spinner row on the next refresh and
        /// blocks any further queries from OnShow.
        /// </summary>
        private void OnWorldsCompleted(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            m_workshopChecked = true;
            m_activeQuery = null;
        }

        /// <summary>
        /// Each page of planet results becomes Planet entries paired with the modded-planet
        /// scenario, so they can be played on that scenario.
        /// </summary>
        private void OnPlanetsReceived(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            foreach (MyWorkshopItem item in query.Items)
            {
                m_scenarioEntries.Add(new ScenarioEntry(m_customPlanetScenario, item)
                {
                    EntryType = ScenarioEntry.EntryTypes.Planet
                });
            }
            m_scenarioList.RefreshList(false);
        }

        /// <summary>
        /// Planet lookup finished; a second query for items tagged "World" replaces it, keeping
        /// m_activeQuery non-null so the spinner stays.
        /// </summary>
        private void OnPlanetsCompleted(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            m_activeQuery = MyGameService.CreateWorkshopQuery();
            m_activeQuery.CacheExpirationTime = 30u;
            m_activeQuery.RequiredTags = new List<string>();
            m_activeQuery.RequiredTags.Add("World");
            m_activeQuery.ReturnLongDescription = true;
            m_activeQuery.UserId = MyGameService.UserId;
            m_activeQuery.QueryPageCompleted += OnWorldsReceived;
            m_activeQuery.QueryCompleted += OnWorldsCompleted;
            m_activeQuery.Run();
            m_scenarioList.RefreshList(false);
        }

        /// <summary>
        /// Prepares settings and mods for a preset, then downloads mods asynchronously before the
        /// session is created. Returns without action when the preset has no base scenario.
        /// </summary>
        private void StartSession(MyScenarioPreset preset, string loadingScreenImage)
        {
            if (preset.BaseScenario == null)
            {
                return;
            }
            MyObjectBuilder_SessionSettings sessionSettings = preset.Settings;
            // A preset with no settings falls back to new survival settings with friends-only
            // online mode.
            if (sessionSettings == null)
            {
                sessionSettings = MyObjectBuilderSerializer.CreateNewObject<MyObjectBuilder_MedievalSessionSettings>();
                sessionSettings.GameMode = MyGameModeEnum.Survival;
                sessionSettings.OnlineMode = MyOnlineModeEnum.FRIENDS;
            }
            MyModSetup myModSetup = preset.Mods;
            if (myModSetup == null)
            {
                myModSetup = new MyModSetup();
            }
            // Uses the screen's m_preset for the selected workshop mod id, not the preset
            // argument, and adds it only once.
            if (m_preset.ModId.HasValue && !myModSetup.Mods.Any((SerializableModReference x) => x.PublishedFileId == m_preset.ModId.Value))
            {
                myModSetup.Mods.Add(new SerializableModReference(m_preset.ModId.Value));
            }
            // The second argument is true only for offline sessions; when local mods are rejected
            // an error box is shown and nothing starts.
            if (!MyWorkshop.CheckLocalModsAllowed(myModSetup, sessionSettings.OnlineMode == MyOnlineModeEnum.OFFLINE))
            {
                MyMessageBox.Show(MyCommonTexts.DialogTextLocalModsDisabledInMultiplayer, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error, MyMessageBoxDefaultButton.Button1, null);
            }
            else
            {
                MyWorkshop.ResolveAndDownloadModSetupAsync(myModSetup, delegate(MyWorkshop.ResultData result)
                {
                    // The session continues if downloading succeeded, or if it is offline and the
                    // mods can run without downloading. Otherwise the error is shown and the blank
                    // loading backdrop closed, back to this screen.
                    if (result.Success || (sessionSettings.OnlineMode == MyOnlineModeEnum.OFFLINE && MyWorkshop.CanRunOffline(myModSetup)))
                    {
                        // Mismatched mods ask the user first; cancelling unloads and returns to
                        // the menu, anything else proceeds to create the session.
                        MySessionLoadingHelper.CheckMismatchmods(result.MismatchMods, delegate(ResultEnum val)
                        {
                            if (val == ResultEnum.CANCEL)
                            {
                                MySessionLoadingHelper.UnloadAndExitToMenu();
                            }
                            else
                            {
                                StartSession(preset, loadingScreenImage, sessionSettings, myModSetup, result.Mods);
                            }
                        });
                    }
                    else
                    {
                        MyScreenManager.GetFirstScreenOfType<MyGuiScreenBlank>()?.CloseScreen();
                        MyMessageBox.Show(MyCommonTexts.DialogTextDownloadModsFailed, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error, MyMessageBoxDefaultButton.Button1, null);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Clears every screen and starts loading. Inside the load callback it clears pending
        /// worker callbacks and records a custom-game analytics entry before starting the session.
        /// </summary>
        private void StartSession(MyScenarioPreset preset, string loadingScreenImage, MyObjectBuilder_SessionSettings settings, MyModSetup modSetup, List<MyWorkshopItem> mods)
        {
            MyScreenManager.RemoveAllScreensExcept(null);
            MyGuiScreenGamePlay.StartLoading(delegate
            {
                Workers.ClearCallbacks();
                MyAnalyticsHelper.Instance.SetEntry(MyGameEntryEnum.Custom);
                // The session name is the preset's display name, a space, and the current local
                // time formatted as year-month-day hour:minute.
                MySession.Start(string.Format("{0} {1}", preset.DisplayName, DateTime.Now.ToString("yyyy-MM-dd HH:mm")), "", "", settings, modSetup, mods, new MyWorldGenerator.Args
                {
                    Scenario = preset.BaseScenario
                });
            }, loadingScreenImage);
        }

        /// <summary>
        /// Fills in missing metadata, flags the preset as a saved custom one, and hands it to the
        /// save screen.
        /// </summary>
        private void HandleSavePresetClicked(MyGuiControlImageButton obj)
        {
            if (string.IsNullOrWhiteSpace(m_preset.DisplayName))
            {
                m_preset.DisplayName = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CustomPreset);
            }
            if (string.IsNullOrWhiteSpace(m_preset.Description))
            {
                // The description uses the custom preset text as a format string with the
                // previewed scenario name as its argument.
                m_preset.Description = string.Format(MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_CustomPreset), m_selectedScenarioName.Text);
            }
            // Uses the first texture currently set on the preview image as the preset thumbnail.
            m_preset.Thumbnail = m_selectedScenarioImage.Textures[0];
            m_preset.IsDefault = false;
            m_preset.StartsImmediately = true;
            m_preset.ModType = MyObjectBuilder_ScenarioPreset.ModTypes.None;
            // World is the only mod type kept; every other selection saves as None.
            if (m_selectedEntry != null && m_selectedEntry.EntryType == ScenarioEntry.EntryTypes.World)
            {
                m_preset.ModType = MyObjectBuilder_ScenarioPreset.ModTypes.World;
            }
            // Makes sure the selected workshop mod is also listed in the preset's mods, without
            // adding it twice.
            if (m_preset.ModId.HasValue && !m_preset.Mods.Any((SerializableModReference x) => x.PublishedFileId == m_preset.ModId.Value))
            {
                m_preset.Mods.Add(new SerializableModReference(m_preset.ModId.Value));
            }
            // The save screen is built from the current fields before this screen closes and is
            // added afterwards.
            MySavePresetScreen screen = new MySavePresetScreen(m_sourcePreset, m_preset);
            CloseScreen();
            MyGuiSandbox.AddScreen(screen);
        }

        /// <summary>
        /// Moves the highlight from the old row to the new one and reads the entry by the same list
        /// index.
        /// </summary>
        private void HandleScenarioSelected(MyList list, int index, MyGuiControlBase item)
        {
            if (m_selectedListItem != null)
            {
                m_selectedListItem.Selected = false;
            }
            // Rows that are not scenario elements leave no highlighted row.
            m_selectedListItem = (item as MyScenarioListElement);
            if (m_selectedListItem != null)
            {
                m_selectedListItem.Selected = true;
            }
            m_selectedEntry = m_scenarioEntries[index];
            UpdateSelectedItem(m_selectedListItem);
        }

        /// <summary>
        /// Copies the chosen row's source into the preset and the preview. The row's UserData type
        /// decides which branch runs.
        /// </summary>
        private void UpdateSelectedItem(MyScenarioListElement item)
        {
            MyScenarioDefinition selectedScenario = item.UserData as MyScenarioDefinition;
            if (selectedScenario != null)
            {
                m_preset.BaseScenario = selectedScenario.Id;
                // A scenario without modded-planet support clears any workshop mod id; a
                // supporting one keeps a previously chosen planet mod.
                if (!selectedScenario.SupportsModdedPlanets)
                {
                    m_preset.ModId = null;
                }
                m_preset.ModType = MyObjectBuilder_ScenarioPreset.ModTypes.None;
                m_selectedScenarioName.Text = selectedScenario.DisplayNameText;
                m_selectedScenarioImage.SetTexture(selectedScenario.Icons[0]);
                m_selectedScenarioDescription.Text = selectedScenario.DescriptionText;
                m_selectedScenarioDescription.Wordwrap(item.Size.X);
                m_preset.DisplayName = selectedScenario.DisplayNameText;
            }
            else
            {
                MyWorkshopItem selectedWorkshopItem = item.UserData as MyWorkshopItem;
                if (selectedWorkshopItem != null)
                {
                    // Every workshop row uses the modded-planet scenario as its base; mod type is
                    // World only for World entries.
                    m_preset.BaseScenario = m_customPlanetScenario.Id;
                    m_preset.ModId = selectedWorkshopItem.Id;
                    m_preset.ModType = ((m_selectedEntry.EntryType == ScenarioEntry.EntryTypes.World) ? MyObjectBuilder_ScenarioPreset.ModTypes.World : MyObjectBuilder_ScenarioPreset.ModTypes.None);
                    m_selectedScenarioName.Text = selectedWorkshopItem.Title;
                    m_selectedScenarioImage.SetTexture(selectedWorkshopItem.Thumbnail);
                    m_selectedScenarioDescription.Text = selectedWorkshopItem.Description;
                    m_selectedScenarioDescription.Wordwrap(item.Size.X);
                    m_preset.DisplayName = selectedWorkshopItem.Title;
                }
            }
        }

        /// <summary>
        /// Adds a title or description label and rewraps it, 80 pixels narrower than the container,
        /// each time the container resizes.
        /// </summary>
        private void CreateLabel(MyGuiControlParent settingsContainer, string text, bool isTitle)
        {
            MyGuiControlLabel label = new MyGuiControlLabel();
            label.ApplyStyle(isTitle ? "CustomizePreset_TitleLabel" : "CustomizePreset_DescriptionLabel");
            label.Text = text;
            settingsContainer.Controls.Add(label);
            settingsContainer.SizeChanged += delegate(IMyGuiControlsOwner control, Vector2 size)
            {
                label.Wordwrap(size.X - 80f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
                // Resizing to the wrapped text's size lets the vertical layout give the label its
                // real height.
                label.Size = label.GetTextSize();
            };
        }

        /// <summary>
        /// A 30-pixel tall empty control between setting groups.
        /// </summary>
        private void CreateVerticalSpacing(MyGuiControlParent settingsContainer)
        {
            MyGuiControlParent spacer = new MyGuiControlParent();
            spacer.Size = new Vector2(0f, 30f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            spacer.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
            settingsContainer.Controls.Add(spacer);
        }

        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Writes the checkpoint, including any settings changed in place, to its path and closes.
        /// </summary>
        private void HandleSaveSettingsClicked(MyGuiControlImageButton obj)
        {
            MyLocalCache.SaveCheckpoint(m_checkpoint, m_checkpointPath);
            CloseScreen();
        }

        /// <summary>
        /// Closes without writing to disk; the checkpoint object itself already holds any changes
        /// made on this screen.
        /// </summary>
        private void HandleCancelClicked(MyGuiControlImageButton obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Opens the advanced settings screen on the current Settings and copies its values back
        /// into the same object only when OK is pressed.
        /// </summary>
        private void ManageAdvancedSettingsClicked(MyGuiControlImageButton obj)
        {
            MyAdvancedWorldSettingsScreen advancedScreen = new MyAdvancedWorldSettingsScreen();
            advancedScreen.SetSettingsToControls(Settings as MyObjectBuilder_MedievalSessionSettings);
            advancedScreen.OnOkButtonClicked += delegate
            {
                advancedScreen.GetSettingsFromControls(Settings as MyObjectBuilder_MedievalSessionSettings);
            };
            MyGuiSandbox.AddScreen(advancedScreen);
        }

        /// <summary>
        /// Edits mods through the mods screen. In preset mode a new setup wraps the preset's mod
        /// list and, on OK, a copy of that list is stored back on the preset.
        /// </summary>
        private void ManageModsClicked(MyGuiControlImageButton obj)
        {
            MyModSetup myModSetup = null;
            if (m_preset != null)
            {
                myModSetup = new MyModSetup
                {
                    Mods = m_preset.Mods
                };
            }
            else if (m_checkpoint != null)
            {
                // In checkpoint mode the mods screen gets the checkpoint's own setup object, and
                // nothing is copied back afterwards.
                myModSetup = m_checkpoint?.ModSetup;
            }
            if (myModSetup != null)
            {
                MyModsScreen modScreen = new MyModsScreen(myModSetup);
                modScreen.Closed += delegate(MyGuiScreenBase source)
                {
                    if (modScreen.ClosedWithOk && m_preset != null)
                    {
                        m_preset.Mods = new List<SerializableModReference>(myModSetup.Mods);
                    }
                };
                MyGuiSandbox.AddScreen(modScreen);
            }
        }

        /// <summary>
        /// World entries load the workshop world directly; anything else builds a preset and starts
        /// it behind a loading backdrop.
        /// </summary>
        private void HandlePlayPresetClicked(MyGuiControlImageButton obj)
        {
            if (m_selectedEntry != null && m_selectedEntry.EntryType == ScenarioEntry.EntryTypes.World)
            {
                if (m_selectedEntry.m_workshopItem != null)
                {
                    MySessionLoadingHelper.CreateAndLoadWorkshopWorld(m_selectedEntry.m_workshopItem);
                }
                return;
            }
            // Play works on a new MyScenarioPreset built from the edited builder and its package,
            // not on m_sourcePreset.
            MyScenarioPreset scenarioPreset = new MyScenarioPreset();
            scenarioPreset.Init(m_preset, m_preset.Package);
            // When the scenario has no loading image, a random numbered background is picked
            // instead.
            string loadingScreenBackgroundScenario = MySessionLoadingHelper.GetLoadingScreenBackgroundScenario(scenarioPreset.BaseScenario);
            if (string.IsNullOrWhiteSpace(loadingScreenBackgroundScenario))
            {
                // The upper bound is raised by one so the range's last index can also be drawn.
                int backgroundIndex = MyUtils.GetRandomInt(MyPerGameSettings.GUI.LoadingScreenIndexRange.X, MyPerGameSettings.GUI.LoadingScreenIndexRange.Y + 1);
                // Pads to three digits, so index 7 becomes "007" and the path ends in
                // loading_background_007.dds.
                string paddedIndex = backgroundIndex.ToString().PadLeft(3, '0');
                loadingScreenBackgroundScenario = "Textures\\GUI\\Screens\\loading_background_" + paddedIndex + ".dds";
            }
            MyGuiScreenBlank loadingBackdrop = MyGuiSandbox.CreateScreen<MyGuiScreenBlank>(loadingScreenBackgroundScenario);
            // The session start waits until the backdrop is shown; on a failed mod download the
            // callback closes this same blank screen again.
            loadingBackdrop.OnShown += delegate
            {
                StartSession(scenarioPreset, loadingScreenBackgroundScenario);
            };
            MyGuiSandbox.AddScreen(loadingBackdrop);
        }

        /// <summary>
        /// One extra slot while a workshop query runs, for the spinner row; 5 entries plus an
        /// active query give 6 items, row 5 being the spinner.
        /// </summary>
        public int NumberOfItems => m_scenarioEntries.Count + ((m_activeQuery == null) ? 0 : 1);

        /// <summary>
        /// Builds the row control for a list index. A row that matches the preset is marked
        /// selected, and that also updates the preview and preset fields.
        /// </summary>
        public MyGuiControlBase GetControlForIndex(MyList list, int index)
        {
            // Rows are 100 pixels tall and as wide as the list minus 1.2 scrollbar widths.
            Vector2 size = new Vector2(0f, 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            size.X = list.Size.X - 1.2f * list.ScrollbarSize;
            // The index just past the entries becomes the spinner while a query is active; any
            // other out-of-range index gives null.
            if (index < 0 || index >= m_scenarioEntries.Count)
            {
                if (index == m_scenarioEntries.Count && m_activeQuery != null)
                {
                    MyGuiControlParent spinnerRow = new MyGuiControlParent
                    {
                        Size = size
                    };
                    MyGuiControlRotatingWheel loadingWheel = new MyGuiControlRotatingWheel(null, null, 0.36f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, "Textures\\GUI\\screens\\screen_loading_wheel.dds")
                    {
                        OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER
                    };
                    spinnerRow.Controls.Add(loadingWheel);
                    return spinnerRow;
                }
                return null;
            }
            ScenarioEntry scenarioEntry = m_scenarioEntries[index];
            MyScenarioListElement element = null;
            if (scenarioEntry.m_workshopItem != null)
            {
                element = new MyScenarioListElement(scenarioEntry.m_workshopItem);
                // An unset mod id compares as 0, so a workshop row is selected only when its id
                // equals the preset's mod id.
                ulong? modId = m_preset.ModId;
                element.Selected = (modId.HasValue ? modId.GetValueOrDefault() : 0uL) == scenarioEntry.m_workshopItem.Id;
            }
            else if (scenarioEntry.m_scenarioDefinition != null)
            {
                element = new MyScenarioListElement(scenarioEntry.m_scenarioDefinition);
                // A definition row counts as selected only when it is the base scenario and no
                // workshop mod is chosen, so planet rows win over their shared scenario.
                element.Selected = (m_preset.BaseScenario == scenarioEntry.m_scenarioDefinition.Id) && !m_preset.ModId.HasValue;
            }
            element.Size = size;
            // Building a selected row updates the selection fields and calls UpdateSelectedItem,
            // so refreshing the list also rewrites the preset's scenario, mod id and display name.
            if (element.Selected)
            {
                m_selectedListItem = element;
                m_selectedEntry = scenarioEntry;
                UpdateSelectedItem(m_selectedListItem);
            }
            return element;
        }
    }
}
