/*
 * Runs a full-screen editor for the local player's personal banner and, when the player belongs to
 * a faction, the faction banner. LoadData reads layout, textures and sizes from the "Main" banner
 * editor definition, then builds the banner selector buttons, three preview banners and a stack of
 * layer buttons, each paired with a hidden context menu in m_bannerLayers. Clicking a selector
 * sets m_currentBannerId, points the previews at that banner and rebuilds the layers; clicking a
 * layer button shows only its menu. Draw tints each layer button with the current banner's colors.
 * OnClosed synchronizes the edited banners, and closing the interacted entity closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.GUI.ContextMenu;
using Medieval.GUI.Controls;
using ObjectBuilders.Definitions.GUI.Banner;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using Sandbox.Game.World;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Banner
{
    public class MyBannerEditorScreen : MyGuiScreenBase
    {
        private static readonly MyStringId LayerButtonStyleId = MyStringId.GetOrCompute("BannerEditorLayerButton");
        private static readonly MyStringId ErrorLabelStyleId = MyStringId.GetOrCompute("BannerEditorLabelError");
        private static readonly MyStringId PlayerBannerButtonStyleId = MyStringId.GetOrCompute("PlayerBannerButton");
        private static readonly MyStringId FactionBannerButtonStyleId = MyStringId.GetOrCompute("FactionBannerButton");
        /// <summary>
        /// These three subtypes name context menu definitions: one for layer 0, one shared by
        /// layers 1 to LAYER_NUMBER, and one for layer LAYER_NUMBER + 1.
        /// </summary>
        private static readonly MyStringId BackgroundLayerSubtypeId = MyStringId.GetOrCompute("BannerEditorBackground");
        private static readonly MyStringId LayerSubtypeId = MyStringId.GetOrCompute("BannerEditorLayer");
        private static readonly MyStringId BonusLayerSubtypeId = MyStringId.GetOrCompute("BannerEditorBonusLayer");
        /// <summary>
        /// Supplies every position, size and texture used below; if it cannot be found, LoadData
        /// stops before any control is created.
        /// </summary>
        private static readonly MyDefinitionId BannerEditorDefinitionId = new MyDefinitionId(typeof(MyObjectBuilder_BannerEditorDefinition), "Main");

        /// <summary>
        /// Vertical gap in normalized GUI units, added after each layer button's height when
        /// stacking the next one.
        /// </summary>
        private const float LAYER_BUTTON_OFFSET = 0.01f;
        private const float Y_POS_START_LAYER_BUTTONS = 0.35f;

        /// <summary>
        /// Draw takes each button's layer index from its position in this map's enumeration, so
        /// RecreateLayers adds entries in layer order, starting from an empty map.
        /// </summary>
        private readonly Dictionary<MyGuiControlImageButton, MyContextMenu> m_bannerLayers = new Dictionary<MyGuiControlImageButton, MyContextMenu>();
        /// <summary>
        /// Read once when the screen is constructed and used by the layer tooltips and by Draw;
        /// OnClosed fetches the component again instead.
        /// </summary>
        private readonly MyBannerComponent m_bannerComponent = MySession.Static.Components.Get<MyBannerComponent>();

        /// <summary>
        /// The one menu that is visible; it is hidden again before another layer's menu is shown.
        /// </summary>
        private MyContextMenu m_currentContextMenu;
        private MyEntity m_interactedEntity;
        /// <summary>
        /// The banner being edited: the local identity id for the personal banner, or the faction
        /// id for the faction banner.
        /// </summary>
        private long m_currentBannerId;
        private MyGuiControlImageButton.StyleDefinition m_layerButtonStyle;
        private MyGuiControlLabel.StyleDefinition m_errorLabelStyle;
        private MyBannerEditorDefinition m_bannerEditorDefinition;
        private MyGuiControlLabel m_errorLabel;
        
        private MyGuiControlBanner m_playerButtonBanner;
        private MyGuiControlBanner m_factionButtonBanner;

        private MyGuiControlBanner m_largeBannerPrev;
        private MyGuiControlBanner m_mediumBannerPrev;
        private MyGuiControlBanner m_smallBannerPrev;

        private Vector2 m_buttonStartPosition;
        private Vector2 m_buttonSize;

        /// <summary>
        /// The handler closes this screen when the entity closes, so the entity must not be null.
        /// </summary>
        public MyBannerEditorScreen(MyEntity entity) : base()
        {
            m_interactedEntity = entity;
            m_interactedEntity.OnClosing += InteractedEntityOnClosing;
            BackgroundColor = new Vector4(1f, 1f, 1f, 1f);
            Size = new Vector2(1f, 1f);
        }

        public override string GetFriendlyName()
        {
            return "Banner Editor";
        }

        /// <summary>
        /// If a context menu screen last had focus, this only clears that focus record and returns
        /// without opening the editor.
        /// </summary>
        public static void Show(MyEntity entity)
        {
            if (MyScreenManager.LastScreenWithFocus is MyContextMenuScreen)
            {
                MyScreenManager.ClearLastScreenWithFocus();
                return;
            }
            MyGuiSandbox.AddScreen(new MyBannerEditorScreen(entity));
        }

        public override void LoadData()
        {
            base.LoadData();

            m_bannerEditorDefinition = MyDefinitionManager.Get<MyBannerEditorDefinition>(BannerEditorDefinitionId);
            if (m_bannerEditorDefinition == null)
                return;

            m_backgroundTexture = new MyGuiCompositeTexture(m_bannerEditorDefinition.BackgroundTexture.String);
            // Definition values are in reference pixels; dividing by GUI_OPTIMAL_SIZE normalizes
            // them, so a value of half GUI_OPTIMAL_SIZE becomes 0.5.
            m_buttonStartPosition = ((Vector2)m_bannerEditorDefinition.LayersStartPosition) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_buttonSize = ((Vector2)m_bannerEditorDefinition.LayersButtonSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            // If layers already exist, LoadData has run before; the definition values above are
            // refreshed, but no controls are created a second time.
            if (m_bannerLayers.Count > 0)
                return;

            var guiSkin = MyGuiSkinManager.Skin;
            // If a style id is missing from the skin, TryGetValue leaves the style at its default.
            guiSkin.ButtonStyles.TryGetValue(LayerButtonStyleId, out m_layerButtonStyle);
            guiSkin.LabelStyles.TryGetValue(ErrorLabelStyleId, out m_errorLabelStyle);

            // The faction selector exists only for faction members, and the player selector is
            // enabled only then, since with no faction there is no other banner to switch from.
            MyFaction faction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            if (faction != null)
            {
                CreateFactionBannerButton(guiSkin, faction.FactionId);
            }

            CreatePlayerBannerButton(guiSkin, faction != null);

            CreatePreviewBannerControls();

            var safeRect = MyGuiManager.GetSafeGuiRectangle();
            var foregroundImage = new MyGuiControlImage(position: Vector2.Zero, size: Vector2.One, backgroundColor: null,
                backgroundTexture: null, textures: new[] { m_bannerEditorDefinition.ForegroundTexture.String }, toolTip: null, originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            Controls.Add(foregroundImage);

            // Editing starts on the personal banner; First() selects the background layer, which
            // needs at least one layer to have been created or it throws.
            m_currentBannerId = MySession.Static.LocalIdentityId;
            RecreateLayers();
            OnLayerButtonClicked(m_bannerLayers.Keys.First());

            // Created hidden; the faction selector shows it when the player has no faction or
            // lacks banner edit permission.
            m_errorLabel = new MyGuiControlLabel(new Vector2(0f, 0.37f), text: MyTexts.GetString(MyMedievalTexts.BannerEditor_NotInFaction),
                originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
            m_errorLabel.ApplyStyle(m_errorLabelStyle);
            m_errorLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
            m_errorLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center;
            Controls.Add(m_errorLabel);
            m_errorLabel.Visible = false;
        }

        /// <summary>
        /// Commits edits on close by calling SynchronizeIfChanged on the faction banner (only if
        /// the player still has a faction) and on the personal banner; a banner that is not found
        /// is skipped.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            MyBannerComponent component = MySession.Static.Components.Get<MyBannerComponent>();
            if (component == null)
                return;

            MyFaction faction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            if (faction != null)
            {
                MyBannerComponent.Banner factionBanner = component.TryGetBanner(faction.FactionId);
                factionBanner?.SynchronizeIfChanged();
            }

            MyBannerComponent.Banner playerBanner = component.TryGetBanner(MySession.Static.LocalIdentityId);
            playerBanner?.SynchronizeIfChanged();
        }

        private void InteractedEntityOnClosing(MyEntity myEntity)
        {
            CloseScreen();
        }

        /// <summary>
        /// Subtracting 0.5 moves the origin from the top-left corner to the screen centre, so a
        /// definition position of half GUI_OPTIMAL_SIZE lands at 0. All previews start on the
        /// personal banner.
        /// </summary>
        private void CreatePreviewBannerControls()
        {
            Vector2 largeTargetSize = ((Vector2) m_bannerEditorDefinition.LargeBannerPreviewSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Vector2 mediumTargetSize = ((Vector2)m_bannerEditorDefinition.MediumBannerPreviewSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Vector2 smallTargetSize = ((Vector2)m_bannerEditorDefinition.SmallBannerPreviewSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            Vector2 largeTargetPos = ((Vector2)m_bannerEditorDefinition.LargeBannerPosition) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Vector2 mediumTargetPos = ((Vector2)m_bannerEditorDefinition.MediumBannerPosition) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            Vector2 smallTargetPos = ((Vector2)m_bannerEditorDefinition.SmallBannerPosition) / MyGuiConstants.GUI_OPTIMAL_SIZE;


            m_largeBannerPrev = new MyGuiControlBanner(largeTargetPos - 0.5f, largeTargetSize, MySession.Static.LocalIdentityId, 1f);
            m_largeBannerPrev.OriginAlign = m_bannerEditorDefinition.LargeBannerOriginAlign;
            m_mediumBannerPrev = new MyGuiControlBanner(mediumTargetPos - 0.5f, mediumTargetSize, MySession.Static.LocalIdentityId, 1f);
            m_mediumBannerPrev.OriginAlign = m_bannerEditorDefinition.MediumBannerOriginAlign;
            m_smallBannerPrev = new MyGuiControlBanner(smallTargetPos - 0.5f, smallTargetSize, MySession.Static.LocalIdentityId, 1f);
            m_smallBannerPrev.OriginAlign = m_bannerEditorDefinition.SmallBannerOriginAlign;

            Controls.Add(m_largeBannerPrev);
            Controls.Add(m_mediumBannerPrev);
            Controls.Add(m_smallBannerPrev);
        }

        /// <summary>
        /// The banner control is added before the transparent-styled image button that shares its
        /// position and size: the banner shows the picture and the button takes the clicks.
        /// </summary>
        private void CreatePlayerBannerButton(MyGuiSkinDefinition skin, bool interactable = true)
        {
            MyGuiControlImageButton.StyleDefinition buttonStyle;
            skin.ButtonStyles.TryGetValue(PlayerBannerButtonStyleId, out buttonStyle);

            MyGuiControlImageButton buttonControl = new MyGuiControlImageButton();
            Vector2 targetPosition = ((Vector2)m_bannerEditorDefinition.PlayerBannerButtonPos) / MyGuiConstants.GUI_OPTIMAL_SIZE - 0.5f;
            Vector2 targetSize = ((Vector2)m_bannerEditorDefinition.PlayerBannerButtonSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            buttonControl.Position = targetPosition;
            buttonControl.ApplyStyle(buttonStyle);
            buttonControl.Size = targetSize;
            buttonControl.Enabled = interactable;
            buttonControl.ButtonClicked += OnPlayerBannerButtonClicked;
            buttonControl.OriginAlign = m_bannerEditorDefinition.PlayerBannerButtonOriginAlign;
            buttonControl.SetToolTip(MyTexts.GetString(MyMedievalTexts.BannerEditor_EditBanner_PersonalToolTip));

            m_playerButtonBanner = new MyGuiControlBanner(targetPosition, targetSize, MySession.Static.LocalIdentityId);
            m_playerButtonBanner.OriginAlign = m_bannerEditorDefinition.PlayerBannerButtonOriginAlign;
            Controls.Add(m_playerButtonBanner);
            Controls.Add(buttonControl);
        }

        /// <summary>
        /// Switches back to the personal banner: hides the error, repoints the three previews,
        /// rebuilds the layer menus for that id and selects the background layer.
        /// </summary>
        private void OnPlayerBannerButtonClicked(MyGuiControlImageButton obj)
        {
            m_currentBannerId = MySession.Static.LocalIdentityId;
            m_errorLabel.Visible = false;
            m_largeBannerPrev.SetBanner(m_currentBannerId);
            m_mediumBannerPrev.SetBanner(m_currentBannerId);
            m_smallBannerPrev.SetBanner(m_currentBannerId);

            RecreateLayers();
            OnLayerButtonClicked(m_bannerLayers.Keys.First());
        }

        /// <summary>
        /// bannerId is the faction id passed from LoadData. The banner control copies the button's
        /// Enabled value, which this method never changes.
        /// </summary>
        private void CreateFactionBannerButton(MyGuiSkinDefinition skin, long bannerId = 0)
        {
            MyGuiControlImageButton.StyleDefinition buttonStyle;
            skin.ButtonStyles.TryGetValue(FactionBannerButtonStyleId, out buttonStyle);

            MyGuiControlImageButton buttonControl = new MyGuiControlImageButton();
            Vector2 targetPosition = ((Vector2)m_bannerEditorDefinition.FactionBannerButtonPos) / MyGuiConstants.GUI_OPTIMAL_SIZE - 0.5f;
            Vector2 targetSize = ((Vector2)m_bannerEditorDefinition.FactionBannerButtonSize) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            buttonControl.Position = targetPosition;
            buttonControl.ApplyStyle(buttonStyle);
            buttonControl.Size = targetSize;
            buttonControl.ButtonClicked += OnFactionBannerButtonClicked;
            buttonControl.OriginAlign = m_bannerEditorDefinition.FactionBannerButtonOriginAlign;
            buttonControl.SetToolTip(MyTexts.GetString(MyMedievalTexts.BannerEditor_EditBanner_FactionToolTip));

            m_factionButtonBanner = new MyGuiControlBanner(targetPosition, targetSize, bannerId);
            m_factionButtonBanner.Enabled = buttonControl.Enabled;
            m_factionButtonBanner.OriginAlign = m_bannerEditorDefinition.FactionBannerButtonOriginAlign;
            Controls.Add(m_factionButtonBanner);
            Controls.Add(buttonControl);
        }

        /// <summary>
        /// Faction membership is looked up again at click time rather than taken from LoadData.
        /// </summary>
        private void OnFactionBannerButtonClicked(MyGuiControlImageButton obj)
        {
            var faction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            if (faction == null)
            {
                m_errorLabel.Visible = true;
                return;
            }

            // The previews switch to the faction banner even without edit permission, so the
            // player can still view it.
            m_currentBannerId = faction.FactionId;
            m_largeBannerPrev.SetBanner(m_currentBannerId);
            m_mediumBannerPrev.SetBanner(m_currentBannerId);
            m_smallBannerPrev.SetBanner(m_currentBannerId);

            // Without the faction rank's EditFactionBanner permission, the layer menus are removed
            // and the error label is shown instead.
            if (faction.GetMemberRank(MySession.Static.LocalIdentityId).HasPermission(FactionPermission.EditFactionBanner))
            {
                m_errorLabel.Visible = false;
                RecreateLayers();
                OnLayerButtonClicked(m_bannerLayers.Keys.First());
            }
            else
            {
                m_errorLabel.Visible = true;
                ClearLayers();
            }
        }

        /// <summary>
        /// Removes both the button and its menu from Controls before the map is emptied, so no
        /// orphaned controls remain on screen.
        /// </summary>
        private void ClearLayers()
        {
            foreach (var pair in m_bannerLayers)
            {
                Controls.Remove(pair.Key);
                Controls.Remove(pair.Value);
            }
            m_bannerLayers.Clear();
        }

        /// <summary>
        /// Index layout: 0 is the background, 1 to LAYER_NUMBER are regular layers, and
        /// LAYER_NUMBER + 1 is the bonus layer. If LAYER_NUMBER were 3, five buttons would be
        /// created with indices 0 to 4. buttonYPosition is passed by ref so each button stacks
        /// below the previous one.
        /// </summary>
        private void RecreateLayers()
        {
            float buttonYPosition = m_buttonStartPosition.Y;

            ClearLayers();

            CreateLayer(BackgroundLayerSubtypeId, m_currentBannerId, 0, m_layerButtonStyle, ref buttonYPosition);

            for (int i = 1; i <= MyBannerComponent.LAYER_NUMBER; i++)
            {
                CreateLayer(LayerSubtypeId, m_currentBannerId, i, m_layerButtonStyle, ref buttonYPosition);
            }

            CreateLayer(BonusLayerSubtypeId, m_currentBannerId, MyBannerComponent.LAYER_NUMBER + 1, m_layerButtonStyle, ref buttonYPosition);
        }

        /// <summary>
        /// The banner id and layer index are passed as context parameters to the menu's context. If
        /// no menu can be created, nothing is added and yPos does not advance, so the next button
        /// moves up and leaves no gap.
        /// </summary>
        private void CreateLayer(MyStringId layerSubtypeId, long bannerIdentityId, int layerIdx,
            MyGuiControlImageButton.StyleDefinition layerButtonStyle, ref float yPos)
        {
            MyContextMenu contextMenu =
                MyContextMenuFactory.CreateContextMenu(m_interactedEntity, layerSubtypeId.ToString(), bannerIdentityId, layerIdx);

            if (contextMenu == null)
                return;

            // Each menu starts hidden; OnLayerButtonClicked shows the one for the selected button.
            contextMenu.Visible = false;

            // X comes from the definition start position and Y from the running yPos; both are
            // shifted by -0.5 to the centred origin used for the previews.
            MyGuiControlImageButton buttonControl = new MyGuiControlImageButton("Button", new Vector2(m_buttonStartPosition.X, yPos) - 0.5f,
                    m_buttonSize, originAlign: m_bannerEditorDefinition.LayersStartOriginAlign,
                    onButtonClick: OnLayerButtonClicked);
            buttonControl.SetToolTip(MyTexts.GetString(m_bannerComponent.GetLayerTooltip(layerIdx)));
            buttonControl.ApplyStyle(layerButtonStyle);

            m_bannerLayers.Add(buttonControl, contextMenu);
            Controls.Add(contextMenu);
            Controls.Add(buttonControl);

            // For example, a start Y of 0.2 and a button height of 0.05 give the next button a Y
            // of 0.26.
            yPos += buttonControl.Size.Y + LAYER_BUTTON_OFFSET;
        }

        /// <summary>
        /// Unchecks every layer button, checks the pressed one and swaps which menu is visible; the
        /// button must be a key in m_bannerLayers or the lookup throws.
        /// </summary>
        private void OnLayerButtonClicked(MyGuiControlImageButton pressedLayerButton)
        {
            foreach (var button in m_bannerLayers.Keys)
            {
                button.Checked = false;
            }

            pressedLayerButton.Checked = true;
            if (m_currentContextMenu != null)
            {
                m_currentContextMenu.Visible = false;
            }
            m_currentContextMenu = m_bannerLayers[pressedLayerButton];
            m_currentContextMenu.Visible = true;
        }

        public override bool Draw()
        {
            var fullscreenRectangle = MyGuiManager.GetFullscreenRectangle();
            // The dim overlay's alpha follows m_transitionAlpha, so it fades in and out with the
            // screen transition; it is drawn before base.Draw so it sits under the controls.
            MyGuiManager.DrawSprite(@"Textures\FAKE.dds", fullscreenRectangle, new Color(Color.Black, 0.96f * m_transitionAlpha));

            var result = base.Draw();

            // layerIdx counts enumeration position, mirroring RecreateLayers: 0 takes the
            // background color, LAYER_NUMBER + 1 the bonus color, and any other index that layer's
            // color.
            int layerIdx = 0;
            foreach (var button in m_bannerLayers.Keys)
            {
                var banner = m_bannerComponent.TryGetBanner(m_currentBannerId);
                if (banner != null)
                {
                    if (layerIdx == 0)
                        button.ColorMask = banner.BackgroundColor;
                    else if (layerIdx == MyBannerComponent.LAYER_NUMBER + 1)
                        button.ColorMask = banner.BonusColor;
                    else
                        button.ColorMask = banner.GetLayer(layerIdx).Color;
                }
                else
                {
                    // With no banner for the current id, such as an unset faction banner, the
                    // buttons are left untinted.
                    button.ColorMask = Color.White;
                }
                layerIdx++;
            }
            
            return result;
        }
    }
}
