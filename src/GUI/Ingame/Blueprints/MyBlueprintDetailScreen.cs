/*
 * Shows one blueprint's details and lets the user act on it: thumbnail, title, description,
 * author, tags, a required-resources grid, a context menu, a warnings panel, and place and save
 * buttons. The constructor subscribes to the controller's OnUpdated event and requests a load. It
 * then builds every control through RecreateControls, and from then on OnBlueprintUpdated
 * refreshes the data-dependent parts whenever the controller reports new data. The place button
 * starts disabled. Only OnBlueprintUpdated enables it, and only when no research or mods are
 * missing and the blueprint version is recent enough. Two nested data sources feed the
 * requirements grid and a searchable list of local blueprints; a pick from that list comes back
 * through an event to UpdateActiveBlueprint. Place and delete record a CloseReason before closing
 * the screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Medieval.GameSystems;
using Medieval.GameSystems.Building;
using Medieval.GUI.Controls;
using Medieval.GUI.Helpers;
using Medieval.GUI.ItemRenderers;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Networking;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.GameServices;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Gui;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Vector2 = VRageMath.Vector2;
using Vector4 = VRageMath.Vector4;

namespace Medieval.GUI.Ingame.Blueprints
{
    /// <summary>
    /// The detail screen does not hide other screens and fades the background behind itself; all
    /// state lives in the fields below and in the controller passed to the constructor.
    /// </summary>
    public class  MyBlueprintDetailScreen : Sandbox.Graphics.GUI.MyGuiScreenBase
    {
        /// <summary>
        /// Number format shared by tooltip titles and grid labels. It has zero decimal digits, so
        /// the "N" format prints whole numbers only. The group separator is copied from the current
        /// culture once, when the type initializes. Under a culture whose separator is a comma,
        /// 9500 prints as "9,500".
        /// </summary>
        private static NumberFormatInfo ResourceCountNumberFormat = new NumberFormatInfo()
        {
            NumberGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator,
            NumberDecimalDigits = 0,
        };

        /// <summary>
        /// The controller whose data this screen shows and edits; the constructor subscribes this
        /// screen to its OnUpdated event, and nearly every handler reads or writes it.
        /// </summary>
        public MyBlueprintDetailController Blueprint { get; private set; }
        /// <summary>
        /// Stays Normal unless the place or delete handler sets it just before CloseScreen, so
        /// closing through the panel's top-right button leaves it at Normal.
        /// </summary>
        public CloseReasons CloseReason { get; private set; }
        /// <summary>
        /// Why the screen closed: plain close, a request to place the blueprint, or a confirmed
        /// delete.
        /// </summary>
        public enum CloseReasons
        {
            Normal,
            PlaceBlueprint,
            DeleteBlueprint
        }

        // We want to store these control for later access
        private MyDecoratedPanel m_requiredResourcesPanel;
        /// <summary>
        /// The requirements list and the local blueprints panel are placed at the same spot to the
        /// left of the details panel; HandleUpdateClicked shows one and hides the other.
        /// </summary>
        private MyList m_requiredResourcesList;
        private MyDecoratedPanel m_localBlueprintsPanel;
        private MySearchBox m_localBlueprintsSearch;

        private MyList m_localBlueprintsList;
        /// <summary>
        /// One data source instance for the screen's lifetime. The constructor subscribes to its
        /// update request before any control exists, and CreateLocalBlueprintsList only attaches it
        /// to the list.
        /// </summary>
        private LocalBlueprintsListDataSource m_localBlueprintsDataSource;

        private MyDecoratedPanel m_mainDetailPanel;
        private MyGuiControlImage m_thumbnail;
        private MyGuiControlImageButton m_updateThumbnailButton;
        private MyGuiControlTextbox m_title;
        private MyGuiControlMultilineEditableText m_descriptionBox;
        private MyGuiControlParent m_footer;
        /// <summary>
        /// Null until a blueprint with tags is built or OnBlueprintUpdated first runs;
        /// OnBlueprintUpdated uses the null to choose between building the tag bar and reusing its
        /// child parent.
        /// </summary>
        private MyLabelledControl m_tagsBar;

        private MyGuiControlImageButton m_saveButton;
        private MyGuiControlImageButton m_placeButton;

        /// <summary>
        /// m_errorPanel is replaced every time the warnings are rebuilt. m_menuPanel stays null
        /// when the author id is present and zero, and the warnings panel then moves up beside the
        /// details panel.
        /// </summary>
        private MyDecoratedPanel m_errorPanel;
        private MyDecoratedPanel m_menuPanel;
        /// <summary>
        /// Kept from RecreateControls so OnBlueprintUpdated can rebuild the warnings panel with the
        /// same width and spacing.
        /// </summary>
        private int m_sidePanelWidth;
        private int m_padding;

        private static readonly Version FullySupportedVersion = new Version(0, 7, 0, 0);

        /// <summary>
        /// The order matters: subscribe, request the load, build the controls, then pull already
        /// loaded data.
        /// </summary>
        public MyBlueprintDetailScreen(MyBlueprintDetailController blueprint) : base()
        {
            CanHideOthers = false;
            EnabledBackgroundFade = true;
            CloseReason = CloseReasons.Normal;
            Blueprint = blueprint;
            // Subscribing before RequestLoad means a load that finishes later still reaches
            // OnBlueprintUpdated.
            Blueprint.OnUpdated += OnBlueprintUpdated;
            Blueprint.RequestLoad();

            m_localBlueprintsDataSource = new LocalBlueprintsListDataSource();
            // A confirmed pick in the local blueprints list reaches UpdateActiveBlueprint through
            // this event.
            m_localBlueprintsDataSource.OnBlueprintUpdateRequested += this.UpdateActiveBlueprint;

            // The controls must exist before OnBlueprintUpdated runs, since it writes into the
            // title, description, thumbnail, footer and place button.
            RecreateControls(true);
            // Data already loaded raises no update, so the screen takes it now.
            if (Blueprint.BlueprintData != null)
                OnBlueprintUpdated(Blueprint, BlueprintRequestResult.OK);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Each scrollbar texture comes from the current skin when the skin defines it, else
            // from the built-in default; the warnings panel builder repeats the same three
            // lookups.
            MyGuiCompositeTexture scrollbarVThumb;

            if (!Sandbox.Gui.Skins.MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollbarVThumb))
                scrollbarVThumb = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;

            MyGuiCompositeTexture scrollbarVThumbHighlight;

            if (!Sandbox.Gui.Skins.MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollbarVThumbHighlight))
                scrollbarVThumbHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;

            MyGuiCompositeTexture scrollbarVThumbBackground;

            if (!Sandbox.Gui.Skins.MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarVThumbBackground))
                scrollbarVThumbBackground = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            
            // Pixel sizes in a layout 1600 units wide, later divided by GUI_OPTIMAL_SIZE into
            // normalized units. sidePanelWidth works out to (1600 - 730 - 2 * 25) / 2 = 410. After
            // the ±30 adjustment further down, the left panels are 440 wide and the right panels
            // 380.
            int guiOptimalWidth = 1600;

            int detailPanelWidth = 730;
            int padding = 25;

            int sidePanelWidth = (guiOptimalWidth - detailPanelWidth - 2 * padding) / 2;
            m_sidePanelWidth = sidePanelWidth;
            m_padding = padding;

            // Setup blueprint details panel
            m_mainDetailPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.LargeBackgroundWithScroll);
            // A left-top origin placed at minus half the width centres the details panel
            // horizontally; every side panel is positioned relative to this panel's position.
            m_mainDetailPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_mainDetailPanel.Size = new Vector2(detailPanelWidth, 1000f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            // Local blueprints are titled Published when they have a workshop id and Local
            // otherwise. Workshop blueprints are titled Published when the author id equals the
            // signed-in user's id, with a missing id counted as 0, and Workshop otherwise.
            if (Blueprint.IsLocal)
            {
                m_mainDetailPanel.Title = Blueprint.WorkshopId != null ? MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Details_Published) : MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Details_Local);
            }
            else
            {
                m_mainDetailPanel.Title = (Blueprint.AuthorId ?? 0) == VRage.GameServices.MyGameService.UserId ? MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Details_Published) : MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Details_Workshop);
            }

            m_mainDetailPanel.TitleColor = Color.LightBlue;
            m_mainDetailPanel.TitleFixedWidth = m_mainDetailPanel.Size.X * 0.7f;
            // The vertical offset of -475 in a 1000-tall layout puts the 1000-tall panel's top
            // near the top edge.
            m_mainDetailPanel.Position = new Vector2(-0.5f * m_mainDetailPanel.Size.X, -475.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            m_mainDetailPanel.OnTopRightButtonClicked += OnCloseClicked;
            Controls.Add(m_mainDetailPanel);

            m_thumbnail = new MyGuiControlImage();
            m_thumbnail.Size = new Vector2(650, 365) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            // Set from the controller's current thumbnail path; OnBlueprintUpdated and
            // UpdateScreen unload and reload this texture when the image may have changed.
            m_thumbnail.SetTexture(Blueprint.Thumbnail);

            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_thumbnail);

            // The update-image button is created only for local blueprints with a nonzero author
            // id; HandleThumbnailPositionChanged moves it along when the layout moves the
            // thumbnail.
            if (Blueprint.IsLocal && (Blueprint.AuthorId ?? 0) != 0)
            {
                m_updateThumbnailButton = new MyGuiControlImageButton();
                m_updateThumbnailButton.LayoutStyle = MyGuiControlLayoutStyle.Manual;
                m_updateThumbnailButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
                // A right-bottom origin at the thumbnail's far corner, pulled in by 0.05 on both
                // axes, places the button over the image's lower right area.
                m_updateThumbnailButton.Position = m_thumbnail.Position + m_thumbnail.Size - new Vector2(0.05f);
                m_updateThumbnailButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                m_updateThumbnailButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Button_UpdateImage);
                m_updateThumbnailButton.ButtonClicked += HandleTakeScreenshot;
                m_thumbnail.PositionChanged += HandleThumbnailPositionChanged;

                m_mainDetailPanel.Controls.Add(m_updateThumbnailButton);
            }

            MyLabelledControl titleBar = new MyLabelledControl(true);
            titleBar.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_TitleBar_Label);
            titleBar.Size = new Vector2(m_thumbnail.Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, titleBar);

            // The title box is editable only for local blueprints. For workshop blueprints it
            // starts disabled and is enabled only in update mode; DisabledColor keeps its text
            // white while disabled.
            m_title = new MyGuiControlTextbox();
            m_title.ApplyStyle(MyStringId.GetOrCompute("TextboxWithoutBackground"));
            m_title.Text = Blueprint.Title;
            m_title.TextScale = 0.9f;
            m_title.UseScissor = false;
            m_title.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            m_title.TextChanged += HandleTitleChanged;
            m_title.DisabledColor = Color.White;
            m_title.Enabled = Blueprint.IsLocal;

            titleBar.Child = m_title;

            MyLabelledControl descriptionBar = new MyLabelledControl(true);
            descriptionBar.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_DescriptionBar_Label);
            descriptionBar.Size = new Vector2(titleBar.Size.X, 280f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            descriptionBar.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, descriptionBar);

            m_descriptionBox = new MyGuiControlMultilineEditableText();
            m_descriptionBox.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
            m_descriptionBox.ApplyScrollbarStyle(
                scrollbarVThumb,
                scrollbarVThumbHighlight,
                scrollbarVThumbBackground,
                new Color(255, 225, 178));
            m_descriptionBox.OnMouseOverChanged += HandleDescriptionMouseOver;
            m_descriptionBox.ScrollbarPositionOffset = new Vector2(0.01f, 0.0f);
            m_descriptionBox.TextChanged += HandleDescriptionChanged;
            // Selectable and CanHaveFocus are the switches that make the description editable;
            // HandleUpdateClicked turns them on and off together with the title box.
            m_descriptionBox.Selectable = Blueprint.IsLocal;
            m_descriptionBox.CanHaveFocus = Blueprint.IsLocal;
            m_descriptionBox.TextBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_descriptionBox.LayoutStyle = MyGuiControlLayoutStyle.Fill;

            descriptionBar.Child = m_descriptionBox;

            // Autowrap breaks the text into lines that fit the box width at its font and scale;
            // OnBlueprintUpdated repeats this whenever the description changes.
            StringBuilder description = new StringBuilder(Blueprint.Description);
            StringBuilderExtensions.Autowrap(description, m_descriptionBox.Size.X, m_descriptionBox.Font, m_descriptionBox.TextScale);
            m_descriptionBox.Text = description;
            
            m_footer = new MyGuiControlParent();
            m_footer.LayoutStyle = MyGuiControlLayoutStyle.Static;
            // The footer lays its children out side by side, centred vertically; the author and
            // tag bars each take half of its width.
            m_footer.Size = new Vector2(descriptionBar.Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            m_footer.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center);
            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_footer);

            MyLabelledControl authorBar = new MyLabelledControl(true);
            authorBar.LayoutStyle = MyGuiControlLayoutStyle.FillVertical;
            authorBar.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_AuthorBar_Label);
            authorBar.Size = new Vector2(0.5f * m_footer.Size.X, m_footer.Size.Y);
            m_footer.Controls.Add(authorBar);

            // This parent is used to to give the author label custom anchoring and size
            MyGuiControlParent authorBarLabelParent = new MyGuiControlParent();
            authorBarLabelParent.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            authorBarLabelParent.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Top);
            authorBar.Child = authorBarLabelParent;

            // This label controls the name of the author, any clicking and opening the steam page from this control
            MyGuiControlLabel authorNameLabel = new MyGuiControlLabel();
            authorNameLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_BoldLabel"));
            authorNameLabel.AutoEllipsis = true;

            // An author id that is present and equal to 0 gets a fixed studio name instead of a
            // persona lookup, and the same test hides the menu panel. Otherwise a local blueprint
            // shows the signed-in user's persona name and a workshop blueprint shows its author's
            // name.
            if (Blueprint.AuthorId.HasValue && Blueprint.AuthorId.Value == 0)
            {
                authorNameLabel.Text = "Example Studios";
            }
            else
            {
                authorNameLabel.Text = MyGameService.GetPersonaName(!Blueprint.IsLocal ? (Blueprint.AuthorId ?? 0) : VRage.GameServices.MyGameService.UserId);
            }

            authorNameLabel.LayoutStyle = MyGuiControlLayoutStyle.Fill;

            // Only a nonzero author id becomes clickable; OnAuthorMouseOver tints the name and
            // OnAuthorClicked opens the author's workshop page.
            if (Blueprint.AuthorId != null && Blueprint.AuthorId.Value != 0) // make the author name clickable
            {
                authorNameLabel.IsActiveControl = true;
                authorNameLabel.MouseOverSound = GuiSounds.MouseOver;
                authorNameLabel.OnMouseOverChanged += OnAuthorMouseOver;
                authorNameLabel.OnMouseClicked += OnAuthorClicked;
            }

            authorBarLabelParent.Controls.Add(authorNameLabel);

            // The tags are displayed on the right
            if (Blueprint.Tags.Length > 0)
            {
                // Built here only when tags exist; otherwise m_tagsBar stays null and
                // OnBlueprintUpdated creates the bar later.
                m_tagsBar = new MyLabelledControl(true);
                m_tagsBar.LayoutStyle = MyGuiControlLayoutStyle.FillVertical;
                m_tagsBar.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_TagsBar_Label);
                m_tagsBar.Size = new Vector2(0.5f * m_footer.Size.X, m_footer.Size.Y);
                m_footer.Controls.Add(m_tagsBar);

                MyGuiControlParent tagParent = new MyGuiControlParent();
                tagParent.LayoutStyle = MyGuiControlLayoutStyle.Fill;
                tagParent.Layout = new MyHorizontalLayoutBehavior(size: 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
                m_tagsBar.Child = tagParent;

                foreach (string tag in Blueprint.Tags)
                {
                    // Each tag id is looked up as a workshop blueprint category. Categories
                    // flagged Hidden are skipped, and known categories supply their image and
                    // localized name. Unknown ids fall back to the generic workshop icon, with the
                    // raw id as their tooltip.
                    var data = Sandbox.Engine.Networking.MyWorkshop.GetBlueprintCategoryById(tag);

                    if (data != null && data.Value.Hidden)
                    {
                        continue;
                    }

                    string imageName = data != null ? data.Value.Image : null;

                    if (imageName == null)
                    {
                        imageName = "Textures/GUI/Icons/Controls/Blueprint_Workshop.png";
                    }

                    MyGuiControlImage tagImage = new MyGuiControlImage();
                    tagImage.SetTexture(imageName);

                    if (data != null)
                    {
                        tagImage.SetToolTip(data.Value.LocalizableName);
                    }
                    else
                    {
                        tagImage.SetToolTip(tag);
                    }

                    // Width is the height divided by 4/3, i.e. three quarters of it: a parent 60
                    // units high gives icons 45 wide and 60 high.
                    tagImage.Size = new Vector2(tagParent.Size.Y / (4.0f / 3.0f), tagParent.Size.Y);
                    
                    tagParent.Controls.Add(tagImage);
                }
            }

            // Save starts disabled and is visible only for local blueprints; HandleTitleChanged
            // and HandleDescriptionChanged enable it once the text differs from the stored values.
            m_saveButton = new MyGuiControlImageButton();
            m_saveButton.ApplyStyle("DecoratedPanel_Button");
            m_saveButton.Text = MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave);
            m_saveButton.Enabled = false;
            m_saveButton.Visible = Blueprint.IsLocal;
            m_saveButton.LayoutStyle = MyGuiControlLayoutStyle.Manual;
            m_saveButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            // Save and place sit at -0.27 and +0.27 of the panel's inner width, bottom-aligned at
            // the lower padding edge, so they flank the centre below the laid-out content.
            m_saveButton.Position = new Vector2(-0.27f * (m_mainDetailPanel.Size.X - m_mainDetailPanel.Padding.HorizontalSum), 0.5f * m_mainDetailPanel.Size.Y + m_mainDetailPanel.Padding.BottomRightOffset.Y);
            m_saveButton.Size = new Vector2(270f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_saveButton.ButtonClicked += HandleSaveButtonClicked;
            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_saveButton);

            m_placeButton = new MyGuiControlImageButton();
            m_placeButton.ApplyStyle("DecoratedPanel_Button");
            m_placeButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_PlaceButton);
            m_placeButton.LayoutStyle = MyGuiControlLayoutStyle.Manual;
            m_placeButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            m_placeButton.Position = new Vector2(0.27f * (m_mainDetailPanel.Size.X - m_mainDetailPanel.Padding.HorizontalSum), 0.5f * m_mainDetailPanel.Size.Y + m_mainDetailPanel.Padding.BottomRightOffset.Y);
            m_placeButton.Size = new Vector2(270f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_placeButton.ButtonClicked += HandlePlaceBlueprintClicked;
            m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_placeButton);

            // Horizontal inset of 40 px on both sides. The top keeps the panel's padding. The
            // bottom reserves the panel padding, the button height and 2 × 15 px, so laid-out
            // content ends above the save and place buttons. Children are spaced 10 px apart.
            float padZero = 40f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            float padTop = m_mainDetailPanel.Padding.Top;
            float padBottom = m_mainDetailPanel.Padding.Bottom + m_placeButton.Size.Y + 2f * 15f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;

            m_mainDetailPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(padZero, padZero, padTop, padBottom), 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            // The left panels are widened by 30 and the right panels narrowed by 30, which keeps
            // their sum at twice sidePanelWidth.
            int sideParentExtend = 30;

            CreateRequiredResourcesPanel(sidePanelWidth + sideParentExtend, padding);
            CreateLocalBlueprintsList(sidePanelWidth + sideParentExtend, padding);

            // The menu panel must exist before the warnings panel is built, because the warnings
            // panel is positioned below it when it exists.
            CreateMenuPanel(sidePanelWidth - sideParentExtend, padding);

            bool isMissingResearch, isMissingMods;
            CreateErrorPanel(sidePanelWidth - sideParentExtend, padding, out isMissingResearch, out isMissingMods);
            // Place stays disabled here whatever the warnings report; OnBlueprintUpdated sets its
            // final state once the data is shown.
            m_placeButton.Enabled = false;
        }

        private void UpdateScreen(long deltaFrames)
        {
            // Runs once the screenshot delay has passed: it drops the loaded thumbnail texture so
            // the newly written image is read again, then reruns the full refresh as if a load had
            // succeeded.
            VRageRender.MyRenderProxy.UnloadTexture(Blueprint.Thumbnail);
            OnBlueprintUpdated(Blueprint, BlueprintRequestResult.OK);

        }

        /// <summary>
        /// Works out what blocks placing. It builds the warnings panel when anything applies and
        /// reports through the out parameters whether research or mods are missing.
        /// </summary>
        void CreateErrorPanel(int sidePanelWidth, int padding, out bool isMissingResearch, out bool isMissingMods)
        {
            // Sets borrowed from the pool and returned at the end; the out values are read from
            // their counts before the sets go back.
            HashSet<MyBlueprintDetailController.RequiredMod> missingMods = PoolManager.Get<HashSet<MyBlueprintDetailController.RequiredMod>>();

            if (Blueprint?.RequiredMods != null)
            {
                foreach (var requiredMod in Blueprint.RequiredMods)
                {
                    // A required mod counts as missing when no session mod has a workshop item
                    // with the same id. With no session at all, the null-conditional chain yields
                    // null, so every required mod counts as missing.
                    var contextMod = MySession.Static?.Mods.FirstOrDefault(x => x.WorkshopItem.Id == requiredMod.Id);
                    if (contextMod == null)
                        missingMods.Add(requiredMod);
                }
            }

            var missingResearches = PoolManager.Get<HashSet<MyResearchDefinition>>();
            // Research is checked only when the local character has a research component; without
            // one, no research is reported missing.
            var researchComponent = MySession.Static?.LocalCharacter?.Get<MyResearchComponent>();
            if (researchComponent != null)
            {
                if (Blueprint?.RequiredResearch != null)
                {
                    foreach (var requiredResearchId in Blueprint.RequiredResearch)
                    {
                        if (!researchComponent.IsUnlocked(requiredResearchId))
                        {
                            var researchDefinition = MyDefinitionManager.Get<MyResearchDefinition>(requiredResearchId);
                            missingResearches.Add(researchDefinition);
                        }
                    }
                }
            }

            // The panel is rebuilt when mods or research are missing or the blueprint is older
            // than FullySupportedVersion; in every other case no new panel is built.
            if (missingMods.Count > 0 || missingResearches.Count > 0 || (Blueprint != null && Blueprint.Version < FullySupportedVersion))
                CreateErrorPanel(sidePanelWidth, padding, missingMods, missingResearches);

            isMissingResearch = missingResearches.Count > 0;
            isMissingMods = missingMods.Count > 0;
            
            PoolManager.Return(ref missingResearches);
            PoolManager.Return(ref missingMods);
        }
        
        private void HandleDescriptionMouseOver(MyGuiControlBase control, bool isOver)
        {
            // if hovering over the text box...
            if (isOver && m_descriptionBox.Selectable)
            {
                m_descriptionBox.TextColor = Color.White;
            }
            else
            {
                m_descriptionBox.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
            }
            m_descriptionBox.RefreshText(false);
        }
        
        // Creation of parts of the panel
        private void CreateRequiredResourcesPanel(int sidePanelWidth, int padding)
        {
            // Calculate the dynamic size of the panel
            int width, rowHeight, num_rows, panelHeight;
            // The panel height grows with the grid: four columns, 85 px per row plus a fixed 115
            // px, and at least 150 px. For example, 9 resources give (9 + 3) / 4 = 3 rows and 115
            // + 255 = 370 px, while none give 0 rows and 115 px, raised to 150. OnBlueprintUpdated
            // repeats this formula when the data changes.
            width = 115;
            rowHeight = 85;
            num_rows = ((Blueprint?.RequiredResources?.Count ?? 0) + 3) / 4;
            panelHeight = Math.Max(150, width + num_rows * rowHeight);

            m_requiredResourcesPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SmallBackgroundWithScroll);
            m_requiredResourcesPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
            m_requiredResourcesPanel.Size = new Vector2(sidePanelWidth, panelHeight) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_requiredResourcesPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Requirements);
            m_requiredResourcesPanel.TitleColor = Color.LightBlue;
            m_requiredResourcesPanel.TitleFixedWidth = m_requiredResourcesPanel.Size.X * 0.7f;
            // A right-top origin at the details panel's left edge, moved left by the padding, puts
            // this panel left of the details panel with a 25 px gap.
            m_requiredResourcesPanel.Position = m_mainDetailPanel.Position - new Vector2(padding / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0);

            m_requiredResourcesPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(m_requiredResourcesPanel.Padding), 0.0f);
            Controls.Add(m_requiredResourcesPanel);

            m_requiredResourcesList = new MyList();
            m_requiredResourcesList.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            // The data source keeps the controller itself, so RefreshList after a load shows the
            // new resource list.
            m_requiredResourcesList.Datasource = new RequirementsListDatasource(Blueprint);

            m_requiredResourcesPanel.Controls.Add(m_requiredResourcesList);
        }
        void CreateLocalBlueprintsList(int sidePanelWidth, int padding)
        {
            m_localBlueprintsPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SmallBackgroundWithScroll);
            m_localBlueprintsPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
            m_localBlueprintsPanel.Size = new Vector2(sidePanelWidth, 1000f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_localBlueprintsPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_SelectBlueprint);
            m_localBlueprintsPanel.TitleColor = Color.LightBlue;
            m_localBlueprintsPanel.TitleFixedWidth = m_localBlueprintsPanel.Size.X * 0.7f;
            m_localBlueprintsPanel.Position = m_mainDetailPanel.Position - new Vector2(padding / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0);
            // Hidden until update mode; it takes the place of the requirements panel when
            // HandleUpdateClicked swaps the two.
            m_localBlueprintsPanel.Visible = false;

            m_localBlueprintsPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(m_localBlueprintsPanel.Padding), 0.0f);
            Controls.Add(m_localBlueprintsPanel);

            m_localBlueprintsSearch = new MySearchBox(size: new Vector2(0.1f, 0.04f), origin: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            m_localBlueprintsSearch.LayoutStyle = MyGuiControlLayoutStyle.FillHorizontal;
            // Each text change passes the new filter to the data source and refreshes the list in
            // OnLocalBlueprintsSearchTextUpdated.
            m_localBlueprintsSearch.OnTextChanged += OnLocalBlueprintsSearchTextUpdated;
            m_localBlueprintsPanel.Insert(m_localBlueprintsSearch);

            MyGuiControlParent spacer = new MyGuiControlParent();
            spacer.Size = new Vector2(0.1f, 0.01f);
            spacer.LayoutStyle = MyGuiControlLayoutStyle.FillHorizontal;
            m_localBlueprintsPanel.Insert(spacer);

            m_localBlueprintsList = new MyList();
            m_localBlueprintsList.Padding = 4 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            m_localBlueprintsList.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            m_localBlueprintsList.Datasource = m_localBlueprintsDataSource;
            m_localBlueprintsPanel.Insert(m_localBlueprintsList);
        }

        void CreateMenuPanel(int sidePanelWidth, int padding)
        {
            // No menu when the author id is present and zero; m_menuPanel then stays null.
            if (Blueprint.AuthorId.HasValue && Blueprint.AuthorId.Value == 0)
                return;

            m_menuPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SmallBackgroundWithScroll);
            m_menuPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_menuPanel.Size = new Vector2(sidePanelWidth, 310f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_menuPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Menu);
            m_menuPanel.TitleColor = Color.LightBlue;
            m_menuPanel.TitleFixedWidth = m_menuPanel.Size.X * 0.7f;
            // Left-top origin at the details panel's right edge plus the padding puts the menu to
            // the right with a 25 px gap.
            m_menuPanel.Position = m_mainDetailPanel.Position + new Vector2(m_mainDetailPanel.Size.X + padding / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.0f);
            m_menuPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(m_menuPanel.Padding), 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            Controls.Add(m_menuPanel);

            // Local blueprints, and workshop entries without a workshop item, get publish, edit
            // tags and delete. Both branches here return early, so only one button set is ever
            // added.
            if (Blueprint.IsLocal || Blueprint.WorkshopItem == null)
            {
                MyGuiControlImageButton publishButton = new MyGuiControlImageButton();
                publishButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Publish);
                publishButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                publishButton.CanHaveFocus = false;
                publishButton.ButtonClicked += HandlePublishClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, publishButton);

                MyGuiControlImageButton editTagsButton = new MyGuiControlImageButton();
                editTagsButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_EditTags);
                editTagsButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                editTagsButton.CanHaveFocus = false;
                editTagsButton.ButtonClicked += HandleEditTagsClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, editTagsButton);

                MyGuiControlImageButton deleteButton = new MyGuiControlImageButton();
                deleteButton.Text = MyTexts.GetString(MyCommonTexts.Blueprint_Delete);
                deleteButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                deleteButton.CanHaveFocus = false;
                deleteButton.ButtonClicked += HandleDeleteClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, deleteButton);

                return;
            }
            else if ((Blueprint.IsLocal && Blueprint.WorkshopId != null) || (Blueprint.AuthorId != null && Blueprint.AuthorId.Value == VRage.GameServices.MyGameService.UserId))
            {
                // Reached by workshop blueprints that have a workshop item and whose author id
                // equals the signed-in user's id; they get update, edit tags and delete.
                MyGuiControlImageButton updateButton = new MyGuiControlImageButton();
                updateButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Update);
                updateButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                updateButton.CanHaveFocus = false;
                updateButton.ButtonClicked += HandleUpdateClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, updateButton);

                MyGuiControlImageButton editTagsButton = new MyGuiControlImageButton();
                editTagsButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_EditTags);
                editTagsButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                editTagsButton.CanHaveFocus = false;
                editTagsButton.ButtonClicked += HandleEditTagsClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, editTagsButton);

                MyGuiControlImageButton deleteButton = new MyGuiControlImageButton();
                deleteButton.Text = MyTexts.GetString(MyCommonTexts.Blueprint_Delete);
                deleteButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                deleteButton.CanHaveFocus = false;
                deleteButton.ButtonClicked += HandleDeleteClicked;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, deleteButton);

                return;
            }
            
            // The earlier branches both return, so this runs for workshop blueprints that have a
            // workshop item and a different or missing author; they get a workshop page button
            // plus favorite and subscribe toggles.
            if (!Blueprint.IsLocal)
            {
                MyGuiControlImageButton visitWorkshopButton = new MyGuiControlImageButton();
                visitWorkshopButton.Text = MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSubscribedWorlds);
                visitWorkshopButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                visitWorkshopButton.CanHaveFocus = false;
                visitWorkshopButton.ButtonClicked += HandleVisitWorkshop;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, visitWorkshopButton);

                MyGuiControlImageButton favoriteButton = new MyGuiControlImageButton();
                // The labels start from the controller's current favorite and subscription state.
                favoriteButton.Text = Blueprint.IsFavorite
                    ? MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_UnmarkFavorite)
                    : MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_MarkFavorite);
                favoriteButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                favoriteButton.CanHaveFocus = false;
                favoriteButton.ButtonClicked += HandleFavoriteChange;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, favoriteButton);

                MyGuiControlImageButton subscribeButton = new MyGuiControlImageButton();
                subscribeButton.Text = Blueprint.IsSubscribed
                    ? MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Unsubscribe)
                    : MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Subscribe);
                subscribeButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
                subscribeButton.CanHaveFocus = false;
                subscribeButton.ButtonClicked += HandleSubscriptionChange;
                m_menuPanel.Controls.Insert(m_menuPanel.DecorationLayer, subscribeButton);
            }
        }
        
        // HANDLES

        private void HandleUpdateClicked(MyGuiControlImageButton editToggleButton)
        {
            // Toggles update mode, keyed on whether the requirements panel is visible. Entering
            // update mode swaps in the local blueprints list, shows save, makes the title and
            // description editable and relabels this button Cancel. It also refreshes the
            // manager's local blueprints so the list is current. Leaving restores view mode and
            // the Update label.
            if (m_requiredResourcesPanel.Visible)
            {
                m_requiredResourcesPanel.Visible = false;
                m_localBlueprintsPanel.Visible = true;
                m_saveButton.Visible = true;
                m_saveButton.Enabled = false; // description has not yet changed

                m_descriptionBox.Selectable = true;
                m_descriptionBox.CanHaveFocus = true;
                m_title.Enabled = true;
                editToggleButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);

                MyBlueprintManager.Static.RefreshLocalBlueprints();
            }
            else
            {
                m_requiredResourcesPanel.Visible = true;
                m_localBlueprintsPanel.Visible = false;
                m_saveButton.Visible = false;
                m_saveButton.Enabled = false;

                m_descriptionBox.Selectable = false;
                m_descriptionBox.CanHaveFocus = false;
                m_title.Enabled = false;

                editToggleButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Update);
            }
        }

        private void HandlePublishClicked(MyGuiControlImageButton obj)
        {
            // Publishing with no tags asks for confirmation first and publishes only on Yes; with
            // tags it publishes straight away. Both paths pass true to Publish.
            if (Blueprint.Tags.Length == 0)
            {
                MyMessageBox.Show(
                   MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_NoTagsMessage),
                   MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                   MyMessageBoxButtons.YesNo,
                   MyMessageBoxIcon.Question,
                   MyMessageBoxDefaultButton.Button1,
                   delegate (MyDialogResult result)
                   {
                       if (result == MyDialogResult.Yes)
                       {
                           Blueprint.Publish(true);
                       }
                   });
            }
            else
            {
                Blueprint.Publish(true);
            }
        }

        private void HandleEditTagsClicked(MyGuiControlImageButton obj)
        {
            // Opens the tag picker with the current tags preselected; the choice is applied in
            // HandleTagSelectionClosed when that screen closes.
            var data = new MyBlueprintTagsSelectionScreen();
            data.SetSelectedTags(Blueprint.Tags);
            data.Closed += this.HandleTagSelectionClosed;
            MyGuiSandbox.AddScreen(data);

            return;
        }

        void HandleTagSelectionClosed(MyGuiScreenBase source)
        {
            // this should never fail, because HandleTagSelectionClosed is handled only for MyBlueprintTagsSelectionScreen
            var data = source as MyBlueprintTagsSelectionScreen;

            // Any result other than Yes, or a screen of another type, leaves the tags unchanged.
            if (data == null || data.Result != MyGuiScreenMessageBox.ResultEnum.YES)
                return;

            Blueprint.SetTags(data.SelectedTags);
        }

        void HandleDeleteClicked(MyGuiControlImageButton obj)
        {
            // After Yes the screen only records DeleteBlueprint and closes; no deletion happens in
            // this class.
            MyMessageBox.Show(
                MyTexts.GetString(MyCommonTexts.Blueprint_Delete),
                MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                MyMessageBoxButtons.YesNo,
                MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.Button1,
                delegate (MyDialogResult result)
                {
                    if (result == MyDialogResult.Yes)
                    {
                        CloseReason = CloseReasons.DeleteBlueprint;
                        CloseScreen();
                    }
                });
        }
        
        /// <summary>
        /// Builds the warnings panel from up to three sections in fixed order: missing mods,
        /// missing research, then the version warning. It replaces any panel from an earlier call.
        /// Its final height is the padding plus the height the vertical layout computes for the
        /// sections.
        /// </summary>
        private void CreateErrorPanel(int sidePanelWidth, int padding, HashSet<MyBlueprintDetailController.RequiredMod> missingMods, HashSet<MyResearchDefinition> missingResearches)
        {
            MyGuiCompositeTexture scrollbarVThumb;

            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out scrollbarVThumb))
                scrollbarVThumb = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;

            MyGuiCompositeTexture scrollbarVThumbHighlight;

            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out scrollbarVThumbHighlight))
                scrollbarVThumbHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;

            MyGuiCompositeTexture scrollbarVThumbBackground;

            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out scrollbarVThumbBackground))
                scrollbarVThumbBackground = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            
            float separatorSize = 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            
            Vector2 size = new Vector2(sidePanelWidth, 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            // the panel may have already been created
            if (m_errorPanel != null)
            {
                // Removing the earlier panel first keeps repeated refreshes from stacking warnings
                // panels on top of each other.
                Controls.Remove(m_errorPanel, true);
                m_errorPanel = null;
            }

            m_errorPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.SmallBackgroundWithScroll);
            m_errorPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_errorPanel.Size = size;
            m_errorPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Warnings);
            m_errorPanel.TitleColor = Color.LightBlue;
            m_errorPanel.TitleFixedWidth = m_errorPanel.Size.X * 0.7f;

            // The panel goes below the menu panel with a padding gap when the menu exists, else
            // into the menu's spot beside the details panel.
            if (m_menuPanel != null)
                m_errorPanel.Position = m_menuPanel.Position + new Vector2(0.0f, m_menuPanel.Size.Y + padding / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            else
                m_errorPanel.Position = m_mainDetailPanel.Position + new Vector2(m_mainDetailPanel.Size.X + padding / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.0f);

            m_errorPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(m_errorPanel.Padding), separatorSize);
            Controls.Add(m_errorPanel);

            float panelHeight = 0.0f;

            List<MyGuiControlBase> childControls = new List<MyGuiControlBase>();

            // The mod names sit in a vertical parent wrapped by a scrollable panel, inside a
            // labelled control.
            if (missingMods.Count > 0)
            {
                // Mods
                MyLabelledControl modsLabelled = new MyLabelledControl(true);
                modsLabelled.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_MissingMods);
                
                MyGuiControlParent missingModsParent = new MyGuiControlParent();
                missingModsParent.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Left, size: 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

                MyGuiControlScrollablePanel modsScrollablePanel = new MyGuiControlScrollablePanel(missingModsParent);
                modsScrollablePanel.LayoutStyle = MyGuiControlLayoutStyle.Fill;

                // Mods are listed alphabetically by name. Each label keeps its RequiredMod in
                // UserData for OnMissingModClicked and reacts to hover through OnMouseOverModItem.
                foreach (var missingMod in missingMods.OrderBy(x => x.Name))
                {
                    MyGuiControlLabel modLabel = new MyGuiControlLabel();
                    modLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_SmallText"));
                    modLabel.Text = missingMod.Name;
                    modLabel.UserData = missingMod;
                    modLabel.MouseOverSound = GuiSounds.MouseOver;
                    modLabel.IsActiveControl = true;

                    modLabel.OnMouseOverChanged += OnMouseOverModItem;
                    modLabel.OnMouseClicked += OnMissingModClicked;

                    missingModsParent.Controls.Add(modLabel);
                }

                // The parent is sized to the height its vertical layout computed from the labels,
                // and the labelled control takes that same height.
                missingModsParent.Size = missingModsParent.Layout.ComputedSize;

                modsLabelled.Size = new Vector2(0.0f, missingModsParent.Layout.ComputedSize.Y);
                modsLabelled.Child = modsScrollablePanel;
                modsLabelled.LayoutStyle = MyGuiControlLayoutStyle.FillHorizontal;
                m_errorPanel.Controls.Insert(m_errorPanel.DecorationLayer, modsLabelled);
                childControls.Add(modsLabelled);

                // The vertical scrollbar is enabled when the scroll panel is no taller than its
                // content.
                modsScrollablePanel.ScrollbarVEnabled = modsScrollablePanel.Size.Y <= missingModsParent.Size.Y;
                modsScrollablePanel.ScrollbarColor = new Color(255, 225, 178);
                modsScrollablePanel.ApplyScrollbarVStyle(scrollbarVThumb, scrollbarVThumbHighlight, scrollbarVThumbBackground);
                modsScrollablePanel.RefreshInternals();

                panelHeight += modsLabelled.Size.Y;
            }

            if (missingResearches.Count > 0)
            {
                // Reseach
                MyLabelledControl researchesLabelled = new MyLabelledControl(true);
                researchesLabelled.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_MissingResearch);
                
                MyGuiControlParent missingResearchesParent = new MyGuiControlParent();
                missingResearchesParent.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center);

                MyGuiControlParent missingResearchesSubParent = new MyGuiControlParent();
                // At most numIconsMax icons are shown, in the set's enumeration order, each 78 px
                // square. For example, 5 missing researches show 3 icons plus the "and more"
                // label.
                int numIconsShown = 0;
                int numIconsMax = 3;
                int researchIconSize = 78;

                foreach (var missingResearch in missingResearches)
                {
                    MyGuiControlImage modIcon = new MyGuiControlImage();
                    modIcon.SetTextures(missingResearch.Icons);
                    modIcon.Size = new Vector2(researchIconSize, researchIconSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;

                    // Recalculation stays off while the title and description lines go in, and the
                    // size is computed once at the end.
                    MyTooltip tt = new MyTooltip
                    {
                        RecalculateOnChange = false
                    };
                    tt.AddTitle(missingResearch.DisplayNameText);
                    tt.AddLine(missingResearch.DescriptionText);
                    tt.RecalculateOnChange = true;
                    tt.RecalculateSize();
                    modIcon.SetToolTip(tt);

                    modIcon.ShowTooltipWhenDisabled = true;
                    missingResearchesSubParent.Controls.Add(modIcon);

                    numIconsShown += 1;

                    if (numIconsShown >= numIconsMax)
                        break;
                }

                missingResearchesSubParent.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, size: 1f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
                // The strip is always as wide as three icons plus 10 px, i.e. 244 by 78 px, even
                // when fewer icons are shown.
                missingResearchesSubParent.Size = new Vector2(numIconsMax * researchIconSize + 10.0f, researchIconSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;

                missingResearchesParent.Controls.Add(missingResearchesSubParent);

                // Determine needed panel height (icons + optional label)
                float researchPanelSize = missingResearchesSubParent.Size.Y;

                // Only when more research is missing than the icons show does the extra label
                // appear, and its height is added to the section.
                if (missingResearches.Count > numIconsMax)
                {
                    // Information about more than numIconMax missing research
                    MyGuiControlLabel researchLabel = new MyGuiControlLabel();
                    researchLabel.ApplyStyle(MyStringId.GetOrCompute("MapCooldown"));
                    researchLabel.Text = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_AndMore);
                    missingResearchesParent.Controls.Add(researchLabel);
                    researchPanelSize += researchLabel.Size.Y;
                }

                // The content width is the panel's inner width minus the labelled control's
                // minimum width.
                float scrollSize = m_errorPanel.Size.X - m_errorPanel.Padding.HorizontalSum - researchesLabelled.MinSize.X;
                missingResearchesParent.Size = new Vector2(scrollSize, researchPanelSize);

                researchesLabelled.Size = new Vector2(m_errorPanel.Size.X - m_errorPanel.Padding.HorizontalSum, researchPanelSize);
                researchesLabelled.Child = missingResearchesParent;
                m_errorPanel.Controls.Insert(m_errorPanel.DecorationLayer, researchesLabelled);
                childControls.Add(researchesLabelled);
            
                panelHeight += researchesLabelled.Size.Y;
            }

            if (Blueprint.Version < FullySupportedVersion)
            {
                // Version checker
                MyLabelledControl researchesLabelled = new MyLabelledControl(false);
                researchesLabelled.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_VersionCheck);

                float scrollSize = m_errorPanel.Size.X - m_errorPanel.Padding.HorizontalSum - researchesLabelled.MinSize.X;

                MyGuiControlMultilineText versionLabel = new MyGuiControlMultilineText();
                versionLabel.ApplyFontStyle(MyStringId.GetOrCompute("NewsText"));
                versionLabel.ApplyScrollbarStyle(
                    scrollbarVThumb,
                    scrollbarVThumbHighlight,
                    scrollbarVThumbBackground,
                    new Color(255, 225, 178));
                versionLabel.ScrollbarPositionOffset = new Vector2(0.01f, 0.0f);
                versionLabel.TextBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;

                StringBuilder warningText = new StringBuilder(MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_OldBlueprintWarning));
                // The warning is wrapped to the content width and measured. It is then given the
                // full content width and 0.02 extra height, and the labelled control adds its own
                // minimum height on top.
                StringBuilderExtensions.Autowrap(warningText, scrollSize, versionLabel.Font, versionLabel.TextScale);
                var newsSize = MyFontHelper.MeasureString(versionLabel.Font, warningText, versionLabel.TextScale);
                newsSize.X = scrollSize;
                newsSize.Y += 0.02f;
                versionLabel.Size = newsSize;
                versionLabel.Text = warningText;

                researchesLabelled.Size = new Vector2(m_errorPanel.Size.X - m_errorPanel.Padding.HorizontalSum, researchesLabelled.MinSize.Y + versionLabel.Size.Y);
                researchesLabelled.Child = versionLabel;
                m_errorPanel.Controls.Insert(m_errorPanel.DecorationLayer, researchesLabelled);
                childControls.Add(researchesLabelled);

                panelHeight += researchesLabelled.Size.Y;
            }

            panelHeight += Math.Max(childControls.Count - 1, 0) * separatorSize;

            // Set final height of the panel
            size.Y = (m_errorPanel.Padding.SizeChange + m_errorPanel.Layout.ComputedSize).Y;

            // The width stays as created and only the height changes, to the computed layout
            // height plus the panel padding.
            m_errorPanel.Size = size;
        }

        void OnMissingModClicked(MyGuiControlBase control, bool isPrimary)
        {
            // UserData holds the RequiredMod set in CreateErrorPanel. An id of 0 has no workshop
            // page, so such a click opens nothing.
            var md = (MyBlueprintDetailController.RequiredMod)control.UserData;

            if (md.Id != 0)
                MyGuiSandbox.OpenUrl($"https://steamcommunity.com/sharedfiles/filedetails/?id={md.Id}", UrlOpenMode.SteamOrExternal);
        }

        void OnMouseOverModItem(MyGuiControlBase control, bool isOver)
        {
            // Mod labels turn white under the pointer and black otherwise.
            control.ColorMask = isOver ? Color.White : Color.Black;
        }

        void HandleModLinkClicked(MyGuiControlBase sender, string url)
        {
            // Opens the given URL with the SteamOrExternal open mode.
            MyGuiSandbox.OpenUrl(url, UrlOpenMode.SteamOrExternal);
        }

        public override string GetFriendlyName()
        {
            return "Blueprint Detail Screen";
        }
        
        // HANDLES
        private void HandlePlaceBlueprintClicked(MyGuiControlImageButton obj)
        {
            // Place only records the reason and closes; no placing happens in this class.
            CloseReason = CloseReasons.PlaceBlueprint;
            CloseScreen();
        }

        private void HandleSaveButtonClicked(MyGuiControlImageButton obj)
        {
            // Writes the edited title and description through the controller and maps the result.
            // Not-local, already-exists and failed-to-save each show an error box and leave save
            // enabled. Any other result refreshes the manager's local blueprints, and save is
            // disabled only when the result is OK.
            var result = Blueprint.UpdateTitleAndDescription(m_title.Text, m_descriptionBox.Text.ToString());

            switch (result)
            {
                case MyBlueprintDetailController.SaveResult.NotLocal:
                {
                    MyMessageBox.Show(
                        MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_CannotSaveToWorkshopMessage),
                        MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                        MyMessageBoxButtons.OK,
                        MyMessageBoxIcon.Error,
                        MyMessageBoxDefaultButton.Button1,
                        null);
                    break;
                }
                case MyBlueprintDetailController.SaveResult.AlreadyExists:
                {
                    MyMessageBox.Show(
                        MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_BlueprintExistsMessage),
                        MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                        MyMessageBoxButtons.OK,
                        MyMessageBoxIcon.Error,
                        MyMessageBoxDefaultButton.Button1,
                        null);
                    break;
                }
                case MyBlueprintDetailController.SaveResult.FailedToSave:
                {
                    MyMessageBox.Show(
                        MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_SaveErrorMessage),
                        MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError),
                        MyMessageBoxButtons.OK,
                        MyMessageBoxIcon.Error,
                        MyMessageBoxDefaultButton.Button1,
                        null);
                    break;
                }
                default:
                {
                    m_saveButton.Enabled = result != MyBlueprintDetailController.SaveResult.OK;
                    MyBlueprintManager.Static.RefreshLocalBlueprints();
                    break;
                }
            }
        }

        void OnCloseClicked(MyDecoratedPanel obj)
        {
            // Closing here leaves CloseReason at Normal.
            CloseScreen();
        }
        
        void OnBlueprintUpdated(MyBlueprintDetailController blueprint, BlueprintRequestResult result)
        {
            // Refreshes every data-dependent control from the controller. It runs on each
            // OnUpdated, from the constructor when data is already loaded, and from UpdateScreen
            // after a screenshot. The requirements height uses the same formula as
            // CreateRequiredResourcesPanel: 5 resources give 2 rows and 115 + 170 = 285 px.
            int num_ingredients = Blueprint?.RequiredResources != null ? Blueprint.RequiredResources.Count : 0;
            const int width = 115;
            const int rowHeight = 85;
            const int num_columns = 4;
            int num_rows = (num_ingredients + num_columns - 1) / num_columns;
            int panelHeight = Math.Max(150, width + num_rows * rowHeight);
            
            // These null checks cover an update that arrives before the matching control has been
            // built.
            if (m_requiredResourcesPanel != null)
            {
                // update the size of the panel
                m_requiredResourcesPanel.Size = new Vector2(m_requiredResourcesPanel.Size.X, panelHeight / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                m_requiredResourcesList.RefreshList();
            }
            
            if (m_descriptionBox != null)
            {
                StringBuilder descriptionText = new StringBuilder(Blueprint.Description);
                StringBuilderExtensions.Autowrap(descriptionText, m_descriptionBox.Size.X, m_descriptionBox.Font, m_descriptionBox.TextScale);
                m_descriptionBox.Text = descriptionText;
            }
            
            // Reconstruct the tags
            if (m_tagsBar == null)
            {
                // We need to construct the tag bar from scratch
                m_tagsBar = new MyLabelledControl(true);
                m_tagsBar.LayoutStyle = MyGuiControlLayoutStyle.FillVertical;
                m_tagsBar.Label = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Tags);
                m_tagsBar.Size = new Vector2(0.5f * m_footer.Size.X, m_footer.Size.Y);
                m_footer.Controls.Add(m_tagsBar);

                MyGuiControlParent tagParent = new MyGuiControlParent();
                tagParent.LayoutStyle = MyGuiControlLayoutStyle.Fill;
                tagParent.Layout = new MyHorizontalLayoutBehavior(size: 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
                m_tagsBar.Child = tagParent;

                foreach (string tag in Blueprint.Tags)
                {
                    var data = Sandbox.Engine.Networking.MyWorkshop.GetBlueprintCategoryById(tag);

                    if (data != null && data.Value.Hidden)
                        continue;

                    string imageName = data != null ? data.Value.Image : null;

                    if (imageName == null)
                    {
                        imageName = "Textures/GUI/Icons/Controls/Blueprint_Workshop.png";
                    }

                    MyGuiControlImage tagImage = new MyGuiControlImage();
                    tagImage.SetTexture(imageName);

                    if (data != null)
                    {
                        tagImage.SetToolTip(data.Value.LocalizableName);
                    }
                    else
                    {
                        tagImage.SetToolTip(tag);
                    }

                    tagImage.Size = new Vector2(tagParent.Size.Y / (4.0f / 3.0f), tagParent.Size.Y);

                    tagParent.Controls.Add(tagImage);
                }
            }
            else
            {
                // We reconstruct the tag bar from existing components
                MyGuiControlParent tagParent = m_tagsBar.Child as MyGuiControlParent;
                // The old tag images are cleared and the set is rebuilt, so tags removed since the
                // last refresh disappear.
                tagParent.Controls.Clear(true);

                foreach (string tag in Blueprint.Tags)
                {
                    var data = Sandbox.Engine.Networking.MyWorkshop.GetBlueprintCategoryById(tag);

                    if (data != null && data.Value.Hidden)
                        continue;

                    string imageName = data != null ? data.Value.Image : null;

                    if (imageName == null)
                    {
                        imageName = "Textures/GUI/Icons/Controls/Blueprint_Workshop.png";
                    }

                    MyGuiControlImage tagImage = new MyGuiControlImage();
                    tagImage.SetTexture(imageName);

                    if (data != null)
                    {
                        tagImage.SetToolTip(data.Value.LocalizableName);
                    }
                    else
                    {
                        tagImage.SetToolTip(tag);
                    }

                    tagImage.Size = new Vector2(tagParent.Size.Y / (4.0f / 3.0f), tagParent.Size.Y);

                    tagParent.Controls.Add(tagImage);
                }
            }

            if (m_title != null)
            {
                m_title.Text = Blueprint.Title;
            }

            if (m_thumbnail != null)
            {
                // Unloading first makes SetTexture load the thumbnail file again rather than keep
                // the loaded texture, so a new image saved to the same path shows up.
                VRageRender.MyRenderProxy.UnloadTexture(Blueprint.Thumbnail);
                m_thumbnail.SetTexture(Blueprint.Thumbnail);
            }
            
            bool isMissingResearch, isMissingMods;
            // Rebuilt with the width RecreateControls gave it, m_sidePanelWidth - 30, i.e. 410 -
            // 30 = 380.
            CreateErrorPanel(m_sidePanelWidth - 30, m_padding, out isMissingResearch, out isMissingMods);
            
            // Place needs no missing research, no missing mods, and a version no more than one
            // minor below the running game. With a game version of 0.8 the bound is 0.7, so a
            // 0.7.x blueprint passes and a 0.6.x one fails.
            m_placeButton.Enabled = !isMissingResearch && !isMissingMods && blueprint.Version >= new Version(MyMedievalGame.ME_VERSION.Major, MyMedievalGame.ME_VERSION.Minor - 1);

            // The tooltip names only the first failing reason, checked in the order research,
            // mods, version.
            if (!m_placeButton.Enabled)
            {
                if (isMissingResearch)
                {
                    m_placeButton.SetToolTip(MyMedievalTexts.BlueprintDetailScreen_PlaceButton_MissingResearch_Tooltip);
                } else if (isMissingMods)
                {
                    m_placeButton.SetToolTip(MyMedievalTexts.BlueprintDetailScreen_PlaceButton_MissingMods_Tooltip);
                }
                else
                {
                    m_placeButton.SetToolTip(MyMedievalTexts.BlueprintDetailScreen_PlaceButton_OutOfDate_Tooltip);
                }
            }
            else
            {
                // The tooltip is cleared when placing is allowed.
                m_placeButton.SetToolTip(MyStringId.NullOrEmpty);
            }
        }
        
        void HandleVisitWorkshop(MyGuiControlImageButton obj)
        {
            // Opens the blueprint's workshop page; this button is only added for workshop
            // blueprints that have a workshop item.
            MyGuiSandbox.OpenUrl($"https://steamcommunity.com/sharedfiles/filedetails/?id={Blueprint.WorkshopId.Value}", UrlOpenMode.SteamOrExternal);
        }
        
        private void HandleFavoriteChange(MyGuiControlImageButton favoriteButton)
        {
            // Flips the favorite flag through the controller, then relabels the button from the
            // state read back afterwards.
            Blueprint.SetFavorite(!Blueprint.IsFavorite);

            favoriteButton.Text = Blueprint.IsFavorite
                ? MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_MarkFavorite)
                : MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_UnmarkFavorite);
        }
        
        private void HandleSubscriptionChange(MyGuiControlImageButton unsubscribeButton)
        {
            // Flips the subscription through the controller, then relabels the button from the
            // state read back afterwards.
            Blueprint.SetSubscribed(!Blueprint.IsSubscribed);

            unsubscribeButton.Text = !Blueprint.IsSubscribed
                ? MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Unsubscribe)
                : MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Subscribe);
        }
        
        private void HandleDescriptionChanged(MyGuiControlMultilineEditableText textbox, StringBuilder text)
        {
            // Enables save once the text differs from the stored description. Neither change
            // handler disables it, so save stays enabled until a save returns OK or update mode is
            // left.
            if (text.ToString().CompareTo(Blueprint.Description) != 0)
                m_saveButton.Enabled = true;
        }

        private void HandleTitleChanged(MyGuiControlTextbox titleBox)
        {
            // Same rule for the title: any difference from the stored title enables save.
            if (titleBox.Text.CompareTo(Blueprint.Title) != 0)
                m_saveButton.Enabled = true;
        }
        
        /// <summary>
        /// The author name turns white under the pointer and dark brown (60, 32, 0) otherwise.
        /// </summary>
        private void OnAuthorMouseOver(MyGuiControlBase control, bool isOver)
        {
            (control as MyGuiControlLabel).ColorMask = isOver ? Color.White : new Color(60, 32, 0);
        }

        private void OnAuthorClicked(MyGuiControlBase control, bool isPrimary)
        {
            // Only a primary click on a nonzero author opens that author's workshop files page,
            // and this mode asks for confirmation before leaving the game.
            ulong authorId = Blueprint.AuthorId ?? 0;

            if (isPrimary && authorId != 0)
            {
                MyGuiSandbox.OpenUrl(string.Format("https://steamcommunity.com/profiles/{0}/myworkshopfiles/?appid=YOUR_STEAM_APP_ID", Blueprint.AuthorId.Value), UrlOpenMode.SteamOrExternalWithConfirm);
            }
        }
        
        void HandleThumbnailPositionChanged(MyGuiControlBase obj)
        {
            // Keeps the update-image button with the thumbnail whenever the layout moves the
            // image, offset into the image's lower part.
            m_updateThumbnailButton.Position = m_thumbnail.Position + new Vector2(0.5f * m_thumbnail.Size.X - 0.01f, m_thumbnail.Size.Y - 0.01f);            
        }
        
        void HandleTakeScreenshot(MyGuiControlImageButton obj)
        {
            // Saves a screenshot into the blueprint's folder; the thumbnail is reloaded only when
            // UpdateScreen runs 75 scheduler units later.
            MyBlueprintManager.TakeScreenshot(Blueprint.Folder);
            MySession.Static.GameUpdateScheduler.AddScheduledCallback(UpdateScreen, 75);
        }
        
        void OnLocalBlueprintsSearchTextUpdated(string newText)
        {
            // The data source filters on every call, so setting the text and refreshing the list
            // is all a search needs.
            m_localBlueprintsDataSource.SearchText = newText;
            m_localBlueprintsList.RefreshList();
        }
        
        void UpdateActiveBlueprint(MyBlueprintDetailController newBlueprint)
        {
            // A confirmed pick overwrites this blueprint's local files with the chosen
            // blueprint's. On failure a warning box is shown and nothing is published. On success
            // it publishes with false and requests a reload, whose update notification reaches
            // OnBlueprintUpdated.
            if (newBlueprint == null)
                return;
            
            if (!Blueprint.OverwriteLocalFiles(newBlueprint))
            {
                MyMessageBox.Show(
                    MyTexts.GetString(MyMedievalTexts.BlueprintDetail_OverwriteLocalFiles_Text),
                    MyTexts.GetString(MyMedievalTexts.BlueprintDetail_OverwriteLocalFiles_Caption),
                    MyMessageBoxButtons.OK,
                    MyMessageBoxIcon.Warning,
                    MyMessageBoxDefaultButton.Button1,
                    null);
                return;
            }

            Blueprint.Publish(false);
            Blueprint.RequestLoad();
        }

        // Utility functions
        
        static MyTooltip CreateItemTooltip(MyVisualDefinitionBase definition, int amount)
        {
            // Recalculation stays off while lines are added and the size is computed once at the
            // end. The title joins the formatted amount and the display name, e.g. 1200 gives
            // "1,200x " before the name.
            MyTooltip tt = new MyTooltip
            {
                RecalculateOnChange = false
            };

            string amountString = amount.ToString("N", ResourceCountNumberFormat);
            tt.AddTitle(amountString + "x " + definition.DisplayNameText);

            // The description line is added only when the definition has non-empty description
            // text.
            if (!string.IsNullOrEmpty(definition.DescriptionText))
                tt.AddLine(definition.DescriptionText);

            MyItemTagDefinition tagDefinition = definition as MyItemTagDefinition;

            // For a tag definition, a blank line and a heading are followed by one line for each
            // equivalent item.
            if (tagDefinition != null)
            {
                tt.AddLine(string.Empty);
                tt.AddLine(MyTexts.GetString(MyMedievalTexts.ItemTagTooltip_Equivalents));
                foreach (var item in tagDefinition.Items)
                {
                    tt.AddLine($"- {item.DisplayNameText}");
                }
            }
            
            MyTooltipHelper.AddDebugTooltipLines(tt, definition.Id);

            // Definitions from a package that is not the main one get a small yellow line naming
            // that package.
            if (definition.Package != null && !definition.Package.IsMain)
            {
                tt.AddLine(String.Format(MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_ModName), definition.Package.Name), 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            }

            tt.RecalculateOnChange = true;
            tt.RecalculateSize();

            return tt;
        }

        /// <summary>
        /// Shows all requirements as a single list row holding one grid, so the scrolling list
        /// wraps a single grid control.
        /// </summary>
        private class RequirementsListDatasource : IListDatasource
        {
            private MyBlueprintDetailController m_blueprint;

            public RequirementsListDatasource(MyBlueprintDetailController blueprint)
            {
                m_blueprint = blueprint;
            }

            /// <summary>
            /// One row while a controller is set, none otherwise.
            /// </summary>
            public int NumberOfItems => m_blueprint != null ? 1 : 0;

            public MyGuiControlBase GetControlForIndex(MyList list, int index)
            {
                // The grid is a list!
                var size = list.Size;

                int num_ingredients = m_blueprint?.RequiredResources != null ? m_blueprint.RequiredResources.Count : 0;

                // The grid uses the item renderer mapping named "Requirements" and takes the
                // list's full size before SizeToFit.
                var id = new MyDefinitionId(typeof(MyObjectBuilder_ItemRendererMappingDefinition), MyStringHash.GetOrCompute("Requirements"));
                var grid = new MyAdvancedGrid(null, null, id);
                grid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
                grid.ApplyStyle(MyStringId.GetOrCompute("CraftingScreen_RequirementsGrid"));
                grid.Size = size;
                grid.ColumnsCount = 4;
                // Rows round up: 9 resources in 4 columns give (9 + 3) / 4 = 3 rows.
                grid.RowsCount = (num_ingredients + (grid.ColumnsCount - 1)) / grid.ColumnsCount;
                grid.SizeToFit();
                grid.SelectionEnabled = false;

                if (m_blueprint.RequiredResources == null)
                    return grid;

                foreach (var resource in m_blueprint.RequiredResources)
                {
                    // Each id is resolved as an item or an item tag, and ids matching neither are
                    // skipped. Item definitions become plain grid items, and tag definitions
                    // become tag items carrying their icon set.
                    var def = MyInventoryItemDefinition.GetItemOrTagDefinition(resource.Id);

                    if (def == null)
                        continue;

                    var tooltip = CreateItemTooltip(def, resource.Amount);
                    var testAmount = true;
                    
                    var resourceDefinition = MyDefinitionManager.Get<MyInventoryItemDefinition>(resource.Id);

                    if (resourceDefinition != null)
                    {
                        var item = new MyGrid.Item
                        {
                            Text = GetAmountText(resource.Amount),
                            Icons = resourceDefinition.Icons,
                            Tooltip = tooltip,
                            UserData = resourceDefinition,
                            Color = (testAmount) ? Color.White : Color.Red,
                        };

                        grid.Add(item, 0);
                    }
                    else
                    {
                        var itemTag = MyDefinitionManager.Get<MyItemTagDefinition>(resource.Id);
                        
                        if (itemTag != null)
                        {
                            var item = new Medieval.GUI.ItemRenderers.MyTagItemRenderer.MyTagItem
                            {
                                Text = GetAmountText(resource.Amount),
                                Icons = itemTag.Icons,
                                IconSet = itemTag.GetIconSet(),
                                Tooltip = tooltip,
                                UserData = itemTag,
                                Color = (testAmount) ? Color.White : Color.Red,
                            };

                            grid.Add(item, 0);
                        }
                    }
                }

                return grid;
            }

            string GetAmountText(int amount)
            {
                // Amounts from 10,000 to 999,999 are shown in thousands and amounts of 1,000,000
                // or more in millions, both cut down by integer division: 25,400 becomes 25 and
                // 1,999,999 becomes 1. Below 10,000 the number is printed whole with group
                // separators, so 9,999 stays "9,999".
                if (amount >= 10000 && amount < 1000000)
                {
                    // display the amount as Ks instead
                    amount /= 1000;
                    return String.Format(MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Number_Thousands), amount);
                }
                else if (amount >= 1000000)
                {
                    // display the amount as Ms instead
                    amount /= 1000000;
                    return String.Format(MyTexts.GetString(MyMedievalTexts.BlueprintDetail_Number_Millions), amount);
                }
                else
                {
                    return amount.ToString("N", ResourceCountNumberFormat);
                }
            }
        }

        /// <summary>
        /// Lists the manager's local blueprints filtered by title, one button per blueprint; a
        /// confirmed click raises OnBlueprintUpdateRequested.
        /// </summary>
        private class LocalBlueprintsListDataSource : IListDatasource
        {
            public delegate void UpdateBlueprintDelegate(MyBlueprintDetailController newBlueprint);
            public event UpdateBlueprintDelegate OnBlueprintUpdateRequested;

            /// <summary>
            /// Counts the local blueprints whose title contains SearchText, ignoring case. An empty
            /// SearchText matches every title because IndexOf of an empty string returns 0. With no
            /// manager or list the count is 0.
            /// </summary>
            public int NumberOfItems => MyBlueprintManager.Static?.LocalBlueprints?.Count(x => x.Title.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0) ?? 0;
            
            public string SearchText { get; set; } = string.Empty;
            
            public MyGuiControlBase GetControlForIndex(MyList list, int index)
            {
                var blueprints = MyBlueprintManager.Static?.LocalBlueprints;

                // The index points into the filtered sequence, which is recomputed on every call,
                // so rows line up with NumberOfItems only while the list and SearchText stay the
                // same between calls.
                var blueprint = blueprints?.Where(x => x.Title.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ElementAt(index);

                if (blueprint == null)
                    return null;
                
                var button = new MyGuiControlImageButton();
                
                // The button fills the list width minus its padding and keeps its styled height.
                button.Size = new Vector2(list.Size.X - list.Padding, button.Size.Y);
                button.ApplyStyle("DecoratedPanel_Button");
                button.Text = blueprint.Title;
                button.UserData = blueprint;
                button.ButtonClicked += HandleItemClicked;

                return button;
            }
            
            void HandleItemClicked(MyGuiControlImageButton itemButton)
            {
                // After a Yes in the confirmation naming the chosen title, the chosen controller
                // goes out through OnBlueprintUpdateRequested, which the screen handles in
                // UpdateActiveBlueprint.
                var blueprint = itemButton.UserData as MyBlueprintDetailController;

                if (blueprint == null)
                    return;

                MyMessageBox.Show(
                         string.Format(MyTexts.GetString(MyMedievalTexts.BlueprintDetail_SureToUpdate), blueprint.Title),
                         MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                         MyMessageBoxButtons.YesNo,
                         MyMessageBoxIcon.Question,
                         MyMessageBoxDefaultButton.Button1,
                         delegate (MyDialogResult result)
                         {
                             if (result == MyDialogResult.Yes)
                             {
                                 OnBlueprintUpdateRequested?.Invoke(blueprint);
                             }
                         });
            }
        }
    }
}
