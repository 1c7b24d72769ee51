/*
 * Builds and runs the main menu in two forms: a front menu when no session is loaded (continue,
 * new, load, join, options, credits, exit) and an in-game pause menu when a session exists (save,
 * save as, load, options, help, exit to menu). The constructor picks skin styles, then
 * RecreateControls builds the panel, logos and news control and sets one-shot flags. Update acts
 * on those flags on the next frame (music, low-memory prompt, consent prompt), fills in the
 * continue button once the save scan finishes, and fades a full-screen save thumbnail in and out
 * while the pointer is over that button. Save and exit actions share m_isSaving, so a new save or
 * exit request is refused while an asynchronous save is running. The consent answer is stored in
 * config and posted to a web endpoint, and the response handler records whether the server
 * acknowledged it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Medieval.GUI.MainMenu.Options;
using Medieval.GUI.MainMenu.ScenarioPresets;
using Medieval.Utils;
using Sandbox;
using Sandbox.Engine.Analytics;
using Sandbox.Engine.Networking;
using Sandbox.Engine.Utils;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Screens;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Audio;
using VRage.Definitions.Render;
using VRage.FileSystem;
using VRage.GameServices;
using VRage.Game;
using VRage.Input.Devices.Keyboard;
using VRage.Logging;
using VRage.Library.Image;
using VRage.ParallelWorkers;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;


namespace Medieval.GUI.MainMenu
{
    /// <summary>
    /// Full-screen menu screen used both before a session is loaded and as the in-game menu. Which
    /// button set it builds depends on whether MySession.Static is null when RecreateControls runs.
    /// </summary>
    public class MyMainMenuScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Text for the label that RecreateControls and Update show whenever the game service is
        /// offline or inactive.
        /// </summary>
        protected static readonly StringBuilder STEAM_INACTIVE = new StringBuilder("STEAM NOT AVAILABLE");
        protected static StringBuilder BranchName = new StringBuilder(50);

        /// <summary>
        /// Styles copied from the current skin in the constructor. They keep their default values
        /// when no skin is loaded.
        /// </summary>
        private MyGuiControlImageButton.StyleDefinition m_buttonStyle;
        /// <summary>
        /// Style looked up under "UrlButton". It falls back to the default button style when the
        /// skin lacks that entry.
        /// </summary>
        private MyGuiControlImageButton.StyleDefinition m_urlStyle;
        private MyGuiControlImage.StyleDefinition m_imageStyle;

        /// <summary>
        /// Image of the latest save's thumbnail. It is not drawn in place; Update uses its texture
        /// for a full-screen backdrop while the continue button is hovered.
        /// </summary>
        private MyGuiControlImage m_continueGameThumbnail;
        private MyGuiControlImageButton m_continueGame;
        /// <summary>
        /// Directory path (Item1) and world info (Item2) of the first entry in the save list. It
        /// stays null when no save was found, and the continue button is enabled only when it is
        /// set.
        /// </summary>
        private Tuple<string, MyWorldInfo> m_firstSave;
        /// <summary>
        /// Pending result of the save-list scan, polled in Update. It is set to null once handled,
        /// so the continue button is set up only once per RecreateControls.
        /// </summary>
        private MyLoadWorldInfoListResult m_loadWorldInfo;
        private MyFadingHelper m_fader = new MyFadingHelper();
        /// <summary>
        /// Hover state from the previous frame. A fade starts only when the new state differs from
        /// this one.
        /// </summary>
        private bool m_showThumbnail;

        /// <summary>
        /// One-shot flags set in RecreateControls and cleared by the next Update. This means the
        /// memory prompt and consent prompt are opened from the update loop rather than while
        /// controls are being built.
        /// </summary>
        private bool m_performMemoryCheck;
        private bool m_performGDPRCheck;

        private MyDecoratedPanel m_mainPanel;
        private MyNewsControl m_newsControl;
        private MyGuiControlLabel m_steamUnavailableLabel;
        private MyGuiControlLabel m_versionLabel;

        private MyStringHash m_fontId;

        /// <summary>
        /// True only when a gameplay screen existed and the caller asked for a pause. CloseScreen
        /// then toggles the pause back.
        /// </summary>
        private bool m_pauseGame;
        /// <summary>
        /// Makes sure the menu track is started only once per showing. CloseScreen resets it so the
        /// track can start again on the next showing.
        /// </summary>
        private bool m_musicPlayed;
        /// <summary>
        /// Set before each MyAsyncSaving.Start and cleared only in OnSaveFinished. Save, Save As
        /// and exit all check it to refuse overlapping saves.
        /// </summary>
        private bool m_isSaving;

        public override string GetFriendlyName()
        {
            return "Main Menu";
        }

        /// <summary>
        /// pauseGame only takes effect when a gameplay screen exists; on the front menu it is
        /// ignored.
        /// </summary>
        public MyMainMenuScreen(bool pauseGame)
            : base(Vector2.Zero)
        {
            if (MyFontDefinition.DefaultDefinition != null)
            {
                m_fontId = MyFontDefinition.DefaultDefinition.Id.SubtypeId;
            }

            // With no gameplay screen there is nothing to return to, so Escape does not close the
            // front menu.
            if (MyGuiScreenGamePlay.Static == null)
            {
                m_closeOnEsc = false;
            }
            else
            {
                m_pauseGame = pauseGame;
                // Pauses only when the game is not already paused. In that case it also darkens
                // the background with alpha 100 of 255.
                if (m_pauseGame && !MySandboxGame.IsPaused)
                {
                    MySandboxGame.UserPauseToggle();
                    BackgroundColor = new Color(0, 0, 0, 100).ToVector4();
                }

            }
            m_drawEvenWithoutFocus = false;

            // When no game is running, null is stored as the last session info.
            if (MyGuiScreenGamePlay.Static == null)
            {
                MyLocalCache.SaveLastSessionInfo(null);
            }

            m_isTopScreen = true;

            if (MyGuiSkinManager.Skin != null)
            {
                m_buttonStyle = MyGuiSkinManager.Skin.DefaultButton;
                if (!(MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(MyStringId.GetOrCompute("UrlButton"),
                    out this.m_urlStyle)))
                {
                    m_urlStyle = m_buttonStyle;
                }
                m_imageStyle = MyGuiSkinManager.Skin.DefaultImage;
            }

            // The continue button is created disabled in RecreateControls. Focus is therefore
            // normally moved to it later, by Update, once a save has been found.
            RecreateControls(true);

            if(m_continueGame != null && m_continueGame.Enabled)
                FocusedControl = m_continueGame;
        }

        /// <summary>
        /// Rebuilds every control of the screen. Each call also sets the memory check again, and
        /// either sets the consent prompt or resends an unacknowledged consent, depending on
        /// config.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Panel height in GUI pixels: 650 on the front menu, 580 in game. It is turned into
            // normalized units when the panel size is set.
            float height = MySession.Static == null ? 650 : 580;

            m_versionLabel = new MyGuiControlLabel();
            m_versionLabel.ApplyStyle("MainMenu_VersionLabel");
            m_versionLabel.Position = MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, 54, 54);
            m_versionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;

            string versionText = MyFinalBuildConstants.GAME_VERSION_STRINGBUILDER.ToString();

            // A named branch other than "default" is shown after the version. For example, version
            // "X" on branch "b" gives the label "X (b)".
            if (MyGameService.BranchName != null && MyGameService.BranchName != "default")
                versionText = string.Format("{0} ({1})", versionText, MyGameService.BranchName);

            m_versionLabel.Text = versionText;
            Controls.Add(m_versionLabel);

            m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Default);
            m_mainPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
            // Pixel size divided by the optimal GUI size gives normalized units. For example, 400
            // by 650 pixels becomes 400/GUI_OPTIMAL_SIZE.X by 650/GUI_OPTIMAL_SIZE.Y.
            m_mainPanel.Size = new Vector2(400, height) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_mainPanel.Position = MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, 54, 54);
            Controls.Add(m_mainPanel);

            m_steamUnavailableLabel = new MyGuiControlLabel();
            m_steamUnavailableLabel.ApplyStyle("MainMenu_SteamUnavailableLabel");
            m_steamUnavailableLabel.Text = STEAM_INACTIVE.ToString();
            m_steamUnavailableLabel.LayoutStyle = MyGuiControlLayoutStyle.Dynamic;
            m_steamUnavailableLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            // Position is relative to the panel centre. Y = -0.5 × panel height puts the label on
            // the panel's top edge, and +0.015 moves it slightly inside.
            m_steamUnavailableLabel.Position = new Vector2(0f, -0.5f * m_mainPanel.Size.Y + 0.015f);
            m_steamUnavailableLabel.Visible = !MyGameService.IsOnline || !MyGameService.IsActive;
            m_mainPanel.Controls.Add(m_steamUnavailableLabel);

            // Front-menu button set: no session is loaded.
            if (MySession.Static == null)
            {
                EnabledBackgroundFade = false;

                // Result object that Update polls through IsCompleted and AvailableSaves. Until it
                // completes, the continue button stays disabled.
                m_loadWorldInfo = new MyLoadWorldInfoListResult();

                m_continueGame = MakeButtonMedieval(Vector2.Zero, MyMedievalTexts.MainMenu_Continue, OnContinueClicked, MyMedievalTexts.MainMenu_Continue_Tooltip);
                m_continueGame.Enabled = false;
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, m_continueGame);

                // Starts as a square as wide as the button, bottom-aligned one button height above
                // the button's position. Update later changes its height to match the save image's
                // aspect ratio.
                m_continueGameThumbnail = new MyGuiControlImage(m_continueGame.Position - new Vector2(0, m_continueGame.Size.Y), new Vector2(m_continueGame.Size.X, m_continueGame.Size.X), null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
                m_continueGameThumbnail.ApplyStyle(m_imageStyle);
                m_continueGameThumbnail.CanHaveFocus = false;
                m_continueGameThumbnail.Visible = false;
                Elements.Add(m_continueGameThumbnail);

                // Empty parent controls with the Pane layout style sit between the button groups
                // in the panel's vertical layout.
                MyGuiControlParent panelNewWorld = new MyGuiControlParent();
                panelNewWorld.LayoutStyle = MyGuiControlLayoutStyle.Pane;
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, panelNewWorld);
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonNewWorld, OnNewWorldClicked, MyMedievalTexts.ScreenMenuButtonNewWorld_Tooltip));
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonLoadWorld, OnClickLoad, MyMedievalTexts.ScreenMenuButtonLoadWorld_Tooltip));

                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonJoinWorld, OnJoinWorldClicked, MyMedievalTexts.ScreenMenuButtonJoinWorld_Tooltip));

                MyGuiControlParent panelSettings = new MyGuiControlParent();
                panelSettings.LayoutStyle = MyGuiControlLayoutStyle.Pane;
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, panelSettings);
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonOptions, OnOptionsButtonClicked));
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonCredits, OnClickCredits));

                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonExitToWindows, OnClickExitToWindows));
            }
            else
            {
                // In-game button set: a session is loaded.
                EnabledBackgroundFade = true;

                MyGuiControlImageButton buttonSave = MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonSave, OnClickSaveWorld);
                MyGuiControlImageButton buttonSaveAs = MakeButtonMedieval(Vector2.Zero, MyCommonTexts.LoadScreenButtonSaveAs, OnClickSaveAs);

                // Clients cannot save. Both save buttons are disabled, but they still show a
                // tooltip explaining why.
                if (!Sync.IsServer)
                {
                    buttonSave.Enabled = false;
                    buttonSave.ShowTooltipWhenDisabled = true;
                    buttonSave.SetToolTip(MyCommonTexts.NotificationClientCannotSave);

                    buttonSaveAs.Enabled = false;
                    buttonSaveAs.ShowTooltipWhenDisabled = true;
                    buttonSaveAs.SetToolTip(MyCommonTexts.NotificationClientCannotSave);
                }

                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, buttonSave);
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, buttonSaveAs);

                MyGuiControlParent panelLoad = new MyGuiControlParent();
                panelLoad.LayoutStyle = MyGuiControlLayoutStyle.Pane;
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, panelLoad);
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.LoadScreenButtonLoad, OnClickLoad));

                MyGuiControlParent panelSettings = new MyGuiControlParent();
                panelSettings.LayoutStyle = MyGuiControlLayoutStyle.Pane;
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, panelSettings);
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonOptions, OnOptionsButtonClicked));
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonHelp, OnHelpButtonClicked));

                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, MakeButtonMedieval(Vector2.Zero, MyCommonTexts.ScreenMenuButtonExitToMainMenu, OnExitToMainMenuClick));
            }

            // The vertical layout centres the buttons, with a 50-pixel inner margin and 10 pixels
            // between controls, both converted to normalized units.
            m_mainPanel.Layout = new MyVerticalLayoutBehavior(
                MyHorizontalAlignment.Center,
                innerMargin: new MyGuiBorderThickness(50f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y),
                spacingVertical: 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y
                );

            // The studio logo is 285 by 126 GUI pixels, placed below the version label: 84 pixels
            // from the top-right corner instead of 54.
            Vector2 imageSizeGui = new Vector2(285, 126) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            var logo = new MyGuiControlImage(MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, 54, 84), imageSizeGui, null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
            logo.SetTexture(@"Textures\Gui\KeenLogo.png");
            Controls.Add(logo);

            var gameLogo = new MyGuiControlImage(MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, 54, 54), new Vector2(660, 256) / MyGuiConstants.GUI_OPTIMAL_SIZE, null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            gameLogo.SetTexture(@"Textures\GUI\GameLogoLarge.png");
            Controls.Add(gameLogo);

            // The news box takes its X from the top-right inset and its Y from the panel position.
            // Its bottom therefore lines up with the bottom of the main panel.
            Vector2 newsControlPosition = MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, 54, 54);
            m_newsControl = new MyNewsControl()
            {
                Size = new Vector2(0.44f, 0.32f),
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM
            };
            m_newsControl.Position = new Vector2(newsControlPosition.X, m_mainPanel.Position.Y);
            Controls.Add(m_newsControl);

            m_performMemoryCheck = true;

            // A null consent means the user was never asked, so the next Update opens the dialog.
            // An answer that was given but not yet acknowledged (sent flag null or false) is sent
            // again right away.
            if (MySandboxGame.Config.GDPRConsent == null)
            {
                m_performGDPRCheck = true;
            }
            else if (MySandboxGame.Config.GDPRConsentSent == null || MySandboxGame.Config.GDPRConsentSent == false)
            {
                TrySendConsent();
            }
        }

        /// <summary>
        /// Checks for a newer version each time the screen is shown, and subscribes to news updates
        /// so the check runs again when news arrives. OnClosed removes the same handler.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            CheckVersion();

            Sandbox.Game.Screens.Helpers.MyNewsManager.Static.OnNewsUpdated += HandleNewsUpdated;
        }

        /// <summary>
        /// When this screen paused the game, closing it toggles the pause again. Resetting
        /// m_musicPlayed lets the menu track start again the next time the menu is shown.
        /// </summary>
        public override bool CloseScreen()
        {
            if (m_pauseGame)
            {
                MySandboxGame.UserPauseToggle();
            }
            bool closeScreen = base.CloseScreen();
            m_musicPlayed = false;
            return closeScreen;
        }

        /// <summary>
        /// Unsubscribes the handler added in OnShow, so closed screens receive no news events.
        /// </summary>
        protected override void OnClosed()
        {
            Sandbox.Game.Screens.Helpers.MyNewsManager.Static.OnNewsUpdated -= HandleNewsUpdated;

            base.OnClosed();
        }

        /// <summary>
        /// Runs every frame. It refreshes the offline label, starts music once, runs the one-shot
        /// prompts, applies the finished save scan, and draws the thumbnail backdrop with its fade
        /// before the base update.
        /// </summary>
        public override bool Update(bool hasFocus)
        {
            m_steamUnavailableLabel.Visible = !MyGameService.IsOnline || !MyGameService.IsActive;

            if(!m_musicPlayed)
            {
                // The menu music plays only on the front menu. The flag is set either way, so this
                // check runs once per showing.
                if (MyGuiScreenGamePlay.Static == null)
                {
                    MyAudio.Static.PlayMusic(MyPerGameSettings.MainMenuTrack);
                }
                m_musicPlayed = true;
            }

            if(m_performMemoryCheck)
            {
                m_performMemoryCheck = false;
                CheckLowMemSwitchToLow();
            }

            // Asks the user for consent with Yes and No buttons; HandleGDPRCallback receives the
            // answer.
            if (m_performGDPRCheck)
            {
                m_performGDPRCheck = false;
                MyMessageBox.Show(MyTexts.GetString(MyCommonTexts.GDPR_Message, "http://mirror.melnozo.com/policy/MINOTEC_Privacy_Policy.pdf"),
                    MyTexts.GetString(MyCommonTexts.GDPR_Title),
                    MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Warning, MyMessageBoxDefaultButton.Button1, HandleGDPRCallback);
            }

            // Runs once the scan is done and the front-menu controls exist. Setting
            // m_loadWorldInfo to null at the end keeps it from running again.
            if (m_loadWorldInfo != null && m_loadWorldInfo.IsCompleted && m_continueGameThumbnail != null && m_continueGame != null)
            {
                if (m_loadWorldInfo.AvailableSaves.Count > 0)
                {
                    // The first entry in the scan result is used as the save to continue.
                    m_firstSave = m_loadWorldInfo.AvailableSaves[0];

                    // Thumbnail path is the save directory, a backslash, then thumb.jpg.
                    string thumbPath = string.Format("{0}\\{1}", m_firstSave.Item1, "thumb.jpg");

                    try
                    {
                        if (MyFileSystem.FileExists(thumbPath))
                        {
                            using (Stream sr = MyFileSystem.OpenRead(thumbPath))
                            {
                                var dimensions = ImageUtils.GetDimensions(new BinaryReader(sr));
                                // Height over width, scaled by 4/3. A 1024×768 image gives 0.75 ×
                                // 4/3 = 1.0, so the thumbnail stays square. A 1920×1080 image
                                // gives 0.5625 × 4/3 = 0.75.
                                var ratio = (float)dimensions.Height / dimensions.Width * (4f / 3f);

                                m_continueGameThumbnail.Size = new Vector2(m_continueGameThumbnail.Size.X, m_continueGameThumbnail.Size.X * ratio);

                                m_continueGameThumbnail.SetTexture(thumbPath);
                            }
                        }
                    }
                    catch { }
                }

                // Enabled exactly when a save was found. This is also what keeps OnContinueClicked
                // from running with a null m_firstSave.
                m_continueGame.Enabled = m_firstSave != null;

                if (m_continueGame.Enabled)
                {
                    FocusedControl = m_continueGame;

                    MyTooltip tooltip = new MyTooltip(MyTexts.GetString(MyMedievalTexts.MainMenu_Continue_Tooltip), null);

                    MyFontStyle fontStyle = null;
                    // Uses the skin's bold tooltip font when it exists, otherwise the default font
                    // style.
                    if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("TooltipBodyBold"), out fontStyle))
                        fontStyle = MyGuiSkinManager.Skin.DefaultFontStyle;

                    // Adds a second tooltip line with the session name of the save that Continue
                    // will load.
                    tooltip.AddLine(m_firstSave.Item2.SessionName, fontStyle.Size, fontStyle.Font, fontStyle.Color);
                    m_continueGame.SetToolTip(tooltip);
                }

                m_loadWorldInfo = null;
            }

            // The backdrop is wanted only while the enabled continue button is hovered and a
            // thumbnail texture has been loaded.
            bool showThumbnail = m_continueGame != null && m_continueGame.Enabled && m_continueGame.IsMouseOver && m_continueGameThumbnail != null && !m_continueGameThumbnail.Textures.IsNullOrEmpty();

            if (showThumbnail != m_showThumbnail)
            {
                m_showThumbnail = showThumbnail;

                // Fades take 0.25 s and start only when the hover state changes, not every frame.
                if (m_showThumbnail) m_fader.StartFadeIn(0.25f);
                else m_fader.StartFadeOut(0.25f);
            }

            m_fader.Update(MySandboxGame.SecondsSinceLastFrame);

            // Drawing depends on the fader's alpha, not on hover. This lets the image keep drawing
            // until a fade-out reaches zero.
            if (m_continueGameThumbnail != null && !m_continueGameThumbnail.Textures.IsNullOrEmpty() && m_fader.CurrentAlpha > 0)
            {
                Rectangle res;
                // Gets a full-screen rectangle that fits the loading-background size within the
                // safe screen height.
                MyGuiManager.GetSafeHeightFullScreenPictureSize(MyGuiConstants.LOADING_BACKGROUND_TEXTURE_REAL_SIZE, out res);
                // The final opacity is the screen's transition alpha times the fade alpha, so the
                // image also fades with the screen.
                var color = new Color(new Vector4(1, 1, 1, m_transitionAlpha * m_fader.CurrentAlpha));
                MyGuiManager.DrawSpriteBatch(m_continueGameThumbnail.Textures[0], res, color, true);

                // A half-opacity black layer of the default background is drawn over the thumbnail
                // with the same fade.
                color = new Color(0f, 0f, 0f, 0.5f * m_transitionAlpha * m_fader.CurrentAlpha);
                MyGuiManager.DrawSpriteBatch(@"Textures\Gui\DefaultBackground.png", res, color, true);
            }

            return base.Update(hasFocus);
        }

        /// <summary>
        /// Shows the new-version notice when the news feed reports a different latest version and
        /// this running version has not shown the notice before. Storing GAME_VERSION in config
        /// limits the notice to once per running version.
        /// </summary>
        private void CheckVersion()
        {
            if(Sandbox.Game.Screens.Helpers.MyNewsManager.Static.LatestVersion != MyFinalBuildConstants.GAME_VERSION &&
                MySandboxGame.Config.LastCheckedVersion != MyFinalBuildConstants.GAME_VERSION)
            {
                MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.NewVersionAvailable), 
                    MyTexts.GetString(MyCommonTexts.MessageBoxCaptionInfo),
                    MyMessageBoxButtons.OK, MyMessageBoxIcon.Information, MyMessageBoxDefaultButton.Button1, null);
                MySandboxGame.Config.LastCheckedVersion = MyFinalBuildConstants.GAME_VERSION;
                MySandboxGame.Config.Save();
            }
        }

        /// <summary>
        /// Asks only when config is set to AskSwitch. Yes saves low-quality settings and quits the
        /// application; No stores DoNotSwitch, so the question is not asked again.
        /// </summary>
        protected void CheckLowMemSwitchToLow()
        {
            if (MySandboxGame.Config.LowMemSwitchToLow == MyConfig.LowMemSwitch.AskSwitch)
            {
                MyMessageBox.Show(MyCommonTexts.LowMemSwitchToLowQuestion, MyCommonTexts.MessageBoxCaptionPleaseConfirm,
                    MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Warning, callback: delegate(MyDialogResult result)
                    {
                        if (result == MyDialogResult.Yes)
                        {
                            MySandboxGame.Config.LowMemSwitchToLow = MyConfig.LowMemSwitch.AlreadySwitched;
                            MySandboxGame.Config.SetToLowQuality();
                            MySandboxGame.Config.Save();
                            MyAnalyticsHelper.Instance.ReportGameQuit("Switching to low");
                            // All screens are closed first, then the application is asked to exit.
                            MyScreenManager.CloseAllScreensNowExcept(null);
                            MySandboxGame.ExitThreadSafe();
                        }
                        else
                        {
                            MySandboxGame.Config.LowMemSwitchToLow = MyConfig.LowMemSwitch.DoNotSwitch;
                            MySandboxGame.Config.Save();
                        }
                    });
            }
        }

        /// <summary>
        /// Looks up the localized text for the id, then builds the button with the overload below.
        /// </summary>
        protected MyGuiControlImageButton MakeButtonMedieval(Vector2 position, MyStringId text, Action<MyGuiControlImageButton> onClick, MyStringId? tooltip = null)
        {
            return MakeButtonMedieval(position, MyTexts.Get(text), onClick, tooltip);
        }
        protected MyGuiControlImageButton MakeButtonMedieval(Vector2 position, StringBuilder text, Action<MyGuiControlImageButton> onClick, MyStringId? tooltip = null)
        {
            // Every menu button is bottom-centre aligned, has centred text at scale 1.08 and plays
            // the click sound. The panel's layout places it afterwards, so the position passed in
            // is Vector2.Zero in every call shown here.
            MyGuiControlImageButton result = new MyGuiControlImageButton("Button", position, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM, null, text, 1.08f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER, onClick, GuiSounds.MouseClick, null,  false, null, null, false);
            // A tooltip is added only when a tooltip id is given.
            if (tooltip != null)
                result.SetToolTip(MyTexts.GetString((MyStringId)tooltip));

            result.ApplyStyle("DecoratedPanel_Button");
            result.LayoutStyle = MyGuiControlLayoutStyle.Fill;
            result.AllowBoundKey = true;
            result.BoundKey = MyKeys.Enter;
            return result;
        }

        /// <summary>
        /// Posts the stored consent choice with the user id as an ASCII form body. The body is
        /// written synchronously, and the response is handled asynchronously by
        /// HandleConsentResponse. Errors before the response are only logged; the sent flag is not
        /// changed, so RecreateControls tries again later. Both callers run it only after
        /// GDPRConsent has a value.
        /// </summary>
        internal static void TrySendConsent()
        {
            try
            {
                // The OR adds TLS 1.1 and 1.2 and keeps the protocols already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create("https://gdpr.melnozo.com/consent.php");
                ((HttpWebRequest)request).UserAgent = "Medieval Engineers Client";

                // Form fields: a fixed game field, the user id, and an agree or disagree value
                // taken from the stored consent.
                string postData = "lcvbex=me";
                postData += "&qudfgh=" + MyGameService.UserId;
                if (MySandboxGame.Config.GDPRConsent.Value)
                {
                    postData += "&praqnf=agree";
                }
                else
                {
                    postData += "&praqnf=disagree";
                }
                byte[] byteArray = Encoding.ASCII.GetBytes(postData);

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The content length must equal the number of bytes written to the request stream
                // below.
                request.ContentLength = byteArray.Length;
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                // The request travels as AsyncState so the callback can call EndGetResponse on the
                // same request object.
                request.BeginGetResponse(HandleConsentResponse, request);
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine("Cannot confirm GDPR consent: " + ex);
            }
        }

        /// <summary>
        /// Marks the consent as sent only when the response body is exactly "OK" after line breaks
        /// are removed. Any other body leaves the flag unchanged. Any exception stores false, so
        /// the next RecreateControls sends the consent again.
        /// </summary>
        private static void HandleConsentResponse(IAsyncResult asynchronousResult)
        {
            try
            {
                WebRequest request = (WebRequest)asynchronousResult.AsyncState;
                WebResponse response = request.EndGetResponse(asynchronousResult);

                string result = string.Empty;
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                }
                // For example, a body of "OK\r\n" becomes "OK" and counts as acknowledged.
                result = result.Replace("\r", "");
                result = result.Replace("\n", "");
                if (result == "OK")
                {
                    MySandboxGame.Config.GDPRConsentSent = true;
                    MySandboxGame.Config.Save();
                }
            }
            catch
            {
                MySandboxGame.Config.GDPRConsentSent = false;
                MySandboxGame.Config.Save();
            }
        }

        /// <summary>
        /// Both answers are saved to config and sent. Only Yes also starts analytics, and only
        /// after the consent has been sent.
        /// </summary>
        private void HandleGDPRCallback(MyDialogResult result)
        {
            if (result != MyDialogResult.Yes)
            {
                MySandboxGame.Config.GDPRConsent = false;
                MySandboxGame.Config.Save();
                TrySendConsent();
                return;
            }

            MySandboxGame.Config.GDPRConsent = true;
            MySandboxGame.Config.Save();
            TrySendConsent();

            MyAnalyticsHelper.Instance.InitializeAfterGDPRConsent();
        }

        /// <summary>
        /// Clients leave at once without saving. On the server, exit is refused while a save is
        /// running; otherwise the user is asked whether to save first. CanBeHidden stays false
        /// until the dialog is cancelled.
        /// </summary>
        protected void OnExitToMainMenuClick(MyGuiControlBase sender)
        {
            if (!Sync.IsServer)
            {
                MySessionLoadingHelper.UnloadAndExitToMenu();
            }
            else if (m_isSaving)
            {
                MyMessageBox.Show(MyCommonTexts.MessageBoxTextSavingInProgress, MyCommonTexts.MessageBoxCaptionError);
            }
            else
            {
                CanBeHidden = false;
                MyMessageBox.Show(MyCommonTexts.MessageBoxTextSaveChangesBeforeExit, MyCommonTexts.MessageBoxCaptionExit,
                    MyMessageBoxButtons.YesNoCancel, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1,
                    OnExitToMainMenuMessageBoxCallback);
            }
        }

        private void OnExitToMainMenuMessageBoxCallback(MyDialogResult callbackReturn)
        {
            switch (callbackReturn)
            {
                case MyDialogResult.Yes:
                    // Mute audio so none can accidentally leak into the next world.
                    // It could happen if pressing exit while pointing at a music trigger.
                    MyAudio.Static.Mute = true;
                    // The music stops as well as being muted before the save starts.
                    MyAudio.Static.StopMusic();
                    // Set before starting the save so exit and save requests are refused while it
                    // runs.
                    m_isSaving = true;
                    // The callback clears m_isSaving first. It unloads to the menu only when the
                    // save succeeded.
                    MyAsyncSaving.Start(delegate(bool succeeded)
                    {
                        OnSaveFinished(succeeded);
                        if (succeeded)
                        {
                            MySessionLoadingHelper.UnloadAndExitToMenu();
                        }
                    });
                    break;
                // No: exit without saving, muting audio the same way as Yes.
                case MyDialogResult.No:
                    MyAudio.Static.Mute = true;
                    MyAudio.Static.StopMusic();
                    MySessionLoadingHelper.UnloadAndExitToMenu();
                    break;
                case MyDialogResult.Cancel:
                    // Cancel: the user stays in game, and the menu may be hidden again.
                    CanBeHidden = true;
                    break;
            }
        }

        /// <summary>
        /// Removes itself from the screenshot event before unloading, so it runs once per
        /// subscription.
        /// </summary>
        private void UnloadAndExitAfterScreeshotWasTaken(object sender, EventArgs e)
        {
            MySandboxGame.Static.OnScreenshotTaken -= UnloadAndExitAfterScreeshotWasTaken;
            MySessionLoadingHelper.UnloadAndExitToMenu();
        }

        protected void OnClickCredits(MyGuiControlBase sender)
        {
            MyGuiSandbox.AddScreen(new MyGuiScreenGameCredits());
        }

        /// <summary>
        /// The default button is Button2, which is No, so the exit prompt defaults to not exiting.
        /// </summary>
        protected void OnClickExitToWindows(MyGuiControlBase sender)
        {
            MyMessageBox.Show(MyCommonTexts.MessageBoxTextAreYouSureYouWantToExit,
                MyCommonTexts.MessageBoxCaptionExit, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.Button2, OnExitToWindowsMessageBoxCallback);
        }

        private void OnExitToWindowsMessageBoxCallback(MyDialogResult callbackReturn)
        {
            if (callbackReturn == MyDialogResult.Yes)
            {
                OnLogoutProgressClosed();
            }
        }

        /// <summary>
        /// Logs the exit, reports it to analytics, closes every screen and then asks the game to
        /// exit.
        /// </summary>
        private void OnLogoutProgressClosed()
        {
            MySandboxGame.Log.WriteLine("Application closed by user (Main Menu Exit Button)");
            MyAnalyticsHelper.Instance.ReportGameQuit("Exit to Windows");
            MyScreenManager.CloseAllScreensNowExcept(null);
            MySandboxGame.ExitThreadSafe();
        }

        /// <summary>
        /// CanBeHidden is set back to true only when the user declines the save prompt.
        /// </summary>
        protected void OnClickSaveWorld(MyGuiControlBase sender)
        {
            CanBeHidden = false;
            if (m_isSaving)
            {
                MyMessageBox.Show(MyCommonTexts.MessageBoxTextSavingInProgress, MyCommonTexts.MessageBoxCaptionError);
            }
            else
            {
                MyMessageBox.Show(MyCommonTexts.MessageBoxTextDoYouWantToSaveYourProgress, MyCommonTexts.MessageBoxCaptionPleaseConfirm, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, OnSaveWorldMessageBoxCallback);
            }
        }

        private void OnSaveWorldMessageBoxCallback(MyDialogResult callbackReturn)
        {
            if (callbackReturn == MyDialogResult.Yes)
            {
                // The flag is set before the save starts. OnSaveFinished clears it when the save
                // completes.
                m_isSaving = true;
                MyAsyncSaving.Start(OnSaveFinished);
            }
            else
            {
                CanBeHidden = true;
            }
        }

        /// <summary>
        /// The only place m_isSaving is cleared. The success value is not used here.
        /// </summary>
        private void OnSaveFinished(bool succeeded)
        {
            m_isSaving = false;
        }

        /// <summary>
        /// Copies an existing session directory into a new save directory on a worker thread, then
        /// renames the copy's session and clears its workshop id. IsCompleted polls the work
        /// handle, and Cancel does nothing.
        /// </summary>
        private class SaveResult : IMyAsyncResult
        {
            public WorkHandle Task { get; private set; }

            public bool IsCompleted { get { return Task.IsComplete; } }

            public SaveResult(string saveDir, string sessionPath, MyWorldInfo copyFrom)
            {
                Task = Workers.Do(() => { SaveAsync(saveDir, sessionPath, copyFrom); });
            }

            private void SaveAsync(string newSaveName, string sessionPath, MyWorldInfo copyFrom)
            {
                string newSessionPath = MyLocalCache.GetSessionSavesPath(newSaveName, false, false);
                // Appends random digits until the directory name is free. For example, if "World"
                // is taken and 12345 is drawn, it tries "World12345"; the "#" format drops leading
                // zeros.
                while (Directory.Exists(newSessionPath))
                {
                    newSessionPath = MyLocalCache.GetSessionSavesPath(newSaveName + MyUtils.GetRandomInt(int.MaxValue).ToString("########"), false, false);
                }
                Directory.CreateDirectory(newSessionPath);

                // The copy runs before the checkpoint is loaded so that the checkpoint can be read
                // from the new directory.
                MyUtils.CopyDirectory(sessionPath, newSessionPath);

                ulong sizeInBytes;
                // The copied checkpoint gets the session name of copyFrom and a null workshop id.
                // It is then saved back, and its last-loaded time is set to now.
                var checkpoint = MyLocalCache.LoadCheckpoint(newSessionPath, out sizeInBytes);
                checkpoint.SessionName = copyFrom.SessionName;
                checkpoint.WorkshopId = null;
                MyLocalCache.SaveCheckpoint(checkpoint, newSessionPath);
                MyLocalCache.SaveLastLoadedTime(newSessionPath, DateTime.Now);
            }

            public void Cancel() { }
        }

        /// <summary>
        /// Opens a name dialog prefilled with the current session name and limited to 64
        /// characters. HandleSaveAs receives the result.
        /// </summary>
        protected void OnClickSaveAs(MyGuiControlBase sender)
        {
            if (m_isSaving)
            {
                MyMessageBox.Show(MyCommonTexts.MessageBoxTextSavingInProgress, MyCommonTexts.MessageBoxCaptionError);
            }
            else
            {
                var caption = MyCommonTexts.ScreenCaptionSaveAs;
                var dialog = new MyTextInputDialog(caption.String, MySession.Static.Name, 64);
                dialog.SetMessage(MyTexts.GetString(MyMedievalTexts.Dialog_SaveAs_Message), MyInputDialog<string>.MessageStyle);
                dialog.ResultCallback += HandleSaveAs;
                MyScreenManager.AddScreen(dialog);
            }
        }

        /// <summary>
        /// Empty or whitespace names are ignored, and the current session name triggers a normal
        /// save. Other names are trimmed, checked for a length of 5 to 128 characters, and stripped
        /// of invalid characters before an asynchronous save under the new name.
        /// </summary>
        private void HandleSaveAs(string desiredName)
        {
            if (string.IsNullOrWhiteSpace(desiredName))
                return;

            if (MySession.Static.Name == desiredName)
            {
                m_isSaving = true;
                MyAsyncSaving.Start(OnSaveFinished);
                return;
            }

            desiredName = desiredName.Trim();
            // Checks if length of strings are valid (empty strings, too short or too long)
            MyStringId? nameCheckResult = null;
            // For example, "Keep" has 4 characters and is rejected as too short. A rejected name
            // shows an error and nothing is saved.
            if (desiredName.Length < 5)
            {
                nameCheckResult = MyCommonTexts.ErrorNameTooShort;
            }
            if (desiredName.Length > 128)
            {
                nameCheckResult = MyCommonTexts.ErrorNameTooLong;
            }
            //if length isn't valid -> notify
            if (nameCheckResult.HasValue)
            {
                MyMessageBox.Show(nameCheckResult.Value, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
                return;
            }

            var newSaveName = MyUtils.StripInvalidChars(desiredName);

            // When stripping leaves nothing usable, the name becomes the saves path that
            // GetSessionSavesPath returns for a random number.
            if (string.IsNullOrWhiteSpace(newSaveName))
            {
                newSaveName = MyLocalCache.GetSessionSavesPath(newSaveName + MyUtils.GetRandomInt(int.MaxValue).ToString("########"), false, false);
            }

            m_isSaving = true;
            // Same save as a normal save, but under the new name passed to MyAsyncSaving.
            MyAsyncSaving.Start(OnSaveFinished, newSaveName);
        }

        /// <summary>
        /// Joining needs the online game service. When it is offline, an error asks the user to
        /// restart.
        /// </summary>
        protected void OnJoinWorldClicked(MyGuiControlBase sender)
        {
            if (MyGameService.IsOnline)
                MyGuiSandbox.AddScreen(new Medieval.GUI.MainMenu.JoinWorld.MyJoinWorldScreen());
            else
                MyMessageBox.Show(MyCommonTexts.SteamIsOfflinePleaseRestart, MyCommonTexts.MessageBoxCaptionError);
        }

        protected void OnOptionsButtonClicked(MyGuiControlBase sender)
        {
            MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyOptionsScreen>());
        }

        protected void OnHelpButtonClicked(MyGuiControlImageButton sender)
        {
            MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<Medieval.GUI.Screens.MyHelpScreen>());
        }

        protected void OnPlayersButtonClicked(MyGuiControlBase obj)
        {
            MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<Medieval.GUI.Ingame.Other.MyPlayerListScreen>());
        }

        /// <summary>
        /// Loads the directory of the save found by the scan. The button is enabled only when that
        /// save is set.
        /// </summary>
        protected void OnContinueClicked(MyGuiControlBase sender)
        {
            MySessionLoadingHelper.LoadSingleplayerSession(m_firstSave.Item1);
        }

        /// <summary>
        /// Loads the user's scenario presets, then opens the new-game screen.
        /// </summary>
        protected void OnNewWorldClicked(MyGuiControlBase sender)
        {
            MyScenarioPresetManager.Static.LoadUserPresets();
            MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyNewGameScreen>());
        }

        /// <summary>
        /// The same load screen is opened from both the front menu and the in-game menu.
        /// </summary>
        protected void OnClickLoad(MyGuiControlBase sender)
        {
            MyGuiSandbox.AddScreen(new MyLoadWorldScreen());
        }

        /// <summary>
        /// A news update can change LatestVersion, so the version check runs again.
        /// </summary>
        private void HandleNewsUpdated(bool isAvailable)
        {
            CheckVersion();
        }
    }
}
