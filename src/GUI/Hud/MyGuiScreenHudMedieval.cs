/*
 * Builds and runs the in-game HUD screen for the medieval mode: RecreateControls creates the
 * toolbar, chat, stats, quest, area, compass and paste-progress controls, and each Draw pass then
 * sets their visibility and placement from the minimal-HUD flag and screen focus before the base
 * class draws them. Update tracks the planet closest to the local character and keeps that
 * planet's area, waypoint, ownership and upkeep components in static properties that other code
 * reads through this class. Handlers subscribed in the constructor are removed in OnClosed, and
 * those subscribed in LoadContent are removed in UnloadContent. Those handlers turn session events
 * into sounds, notifications and message boxes, and SetupInput maps input actions to screens and
 * chat shortcuts.
 */
using Medieval.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage.Audio;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Input;
using VRage.Game.ModAPI;
using VRageMath;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.SessionComponents;
using Sandbox.Gui.Skins;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Game.GUI.HudViewers;
using VRage;
using VRage.Components;
using VRage.Game.Components;
using VRage.Components.Block;
using VRage.Game.Definitions;
using VRage.Session;
using Sandbox.Game.Entities.Entity.Stats;
using Medieval.GUI.Ingame.Blueprints;
using Medieval.GUI.Ingame.Other;
using Medieval.GUI.Ingame.Crafting;
using Medieval.GUI;
using Medieval.GUI.Screens;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Game.AI;
using Sandbox.Game.Components;
using Medieval.GameSystems;
using Medieval.GameSystems.Building;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Planet;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Components.Crafting;
using Medieval.GUI.ContextMenu;
using Medieval.GameSystems.Combat;
using Medieval.GameSystems.Research;
using Sandbox.Game.GameSystems.Chat;
using Medieval.GUI.Hud.BlockInfo;
using Medieval.GUI.Hud;
using VRage.Utils;
using VRage.Game.Entity;
using Medieval.Definitions.GUI.Hud;
using Medieval.Definitions.Tools;
using Sandbox.Engine.Physics;
using Medieval.Definitions.GameSystems.Factions;
using VRage.Components.Entity.Camera;
using VRage.Components.Session;
using static Medieval.GameSystems.Factions.MyDiplomacyManager;
using static Medieval.GameSystems.Factions.MyFaction;

namespace Medieval.GUI.Hud
{
    /// <summary>
    /// The planet and its component caches are static, so they are shared by every instance and
    /// outlive a single screen until UnloadContent clears them.
    /// </summary>
    public class MyGuiScreenHudMedieval : MyGuiScreenHudBase
    {
        /// <summary>
        /// Raised from Update with the previous planet first and the new one second, before Planet
        /// is reassigned, so handlers that read Planet still see the old value.
        /// </summary>
        public event Action<MyPlanet, MyPlanet> OnPlanetChange;

        /// <summary>
        /// The getter casts the instance held by the base class, so it is only usable while the
        /// active HUD is of this type; a null base instance reads as null.
        /// </summary>
        public static MyGuiScreenHudMedieval Static
        {
            get { return (MyGuiScreenHudMedieval)MyGuiScreenHudBase.Static; }
            private set { MyGuiScreenHudBase.Static = null; }
        }

        /// <summary>
        /// Backing field for Planet; written only through the Planet setter, so the component
        /// caches below stay in step with it.
        /// </summary>
        private static MyPlanet m_planet;

        /// <summary>
        /// Gets the planet the local location is on
        /// </summary>
        public static MyPlanet Planet
        {
            get { return m_planet; }
            // Each assignment refreshes all four component caches from the new planet; any
            // component the planet lacks reads back as null from Get, so callers must null-check
            // each cache on its own.
            internal set
            {
                m_planet = value;

                // A null planet clears every cache, so no property keeps pointing at a component
                // of the planet that was left.
                if (m_planet == null)
                {
                    Areas = null;
                    Waypoints = null;
                    Ownership = null;
                    Upkeep = null;
                    return;
                }

                Areas = m_planet.Components.Get<MyPlanetAreasComponent>();
                Waypoints = m_planet.Components.Get<MyPlanetaryWaypointComponent>();
                Ownership = m_planet.Components.Get<MyPlanetAreaOwnershipComponent>();
                Upkeep = m_planet.Components.Get<MyPlanetAreaUpkeepComponent>();
            }
        }

        /// <summary>
        /// Gets the areas component of the current planet
        /// </summary>
        public static MyPlanetAreasComponent Areas { get; private set; }

        /// <summary>
        /// Gets the ownership component of the current planet
        /// </summary>
        public static MyPlanetAreaOwnershipComponent Ownership { get; private set; }

        /// <summary>
        /// Gets the waypoint component of the current planet
        /// </summary>
        public static MyPlanetaryWaypointComponent Waypoints { get; private set; }

        /// <summary>
        /// Gets the upkeep component of the current planet
        /// </summary>
        public static MyPlanetAreaUpkeepComponent Upkeep { get; private set; }

        /// <summary>
        /// Atlas texture name and coordinates are filled by LoadTextureAtlas in LoadContent and
        /// cleared in UnloadContent; Draw reads the first coordinate for object highlights, so it
        /// depends on LoadContent having run first.
        /// </summary>
        private string m_atlas;
        private MyAtlasTextureCoordinate[] m_atlasCoords;

        /// <summary>
        /// Stays null until a current toolbar exists; it is built by
        /// ToolbarComponent_CurrentToolbarChanged, which is why Draw, OnShow and RecreateControls
        /// check it.
        /// </summary>
        private MyGuiControlToolbar m_toolbarControl;
        private MyGuiControlMultilineText m_cameraInfoMultilineControl;
        private MyHudControlBlockInfo m_blockInfo;
        private MyGuiControlRotatingWheel m_rotatingWheelControl;
        private MyGuiControlLabel m_buildModeLabel;
        /// <summary>
        /// Area info, compass, area highlight and notification controls are created only when the
        /// session has an area ownership system, and the compass also needs its definition, so
        /// these fields can be null and are checked before use.
        /// </summary>
        private MyGuiControlAreaInfo m_areaInfo;
        private MyHudControlStats m_hudStats;
        private MyHudAreaHighlightControl m_areaHighlight;
        private MyHudQuestTrackerControl m_questTracker;
        private MyHudQuestCompletionControl m_questCompletion;
        private MyStructuralIntegrityView m_siView;
        private MyGuiControlCompass m_compass;
        private MyHudChangedInventoryItems m_changedItemsIndicator;
        private MyChatControl m_chatPanel;
        /// <summary>
        /// Created in RecreateControls but never added to Controls; Draw and Update call it
        /// directly instead of leaving it to the base screen.
        /// </summary>
        private MyHudMarkerRenderBase m_hudMarkerRender;
        private MyGuiControlRotatingWheel m_pastingWheel;
        private MyGuiControlLabel m_pastingLabel;
        private MyHudNotificationControl m_notifications;

        /// <summary>
        /// Filled from the GUI skin; it stays null when there is no skin or the style key is
        /// missing, and RecreateControls then falls back to the default font and white text.
        /// </summary>
        private MyGuiControlLabel.StyleDefinition m_labelStyle;

        /// <summary>
        /// Gets the hud marker renderer.
        /// </summary>
        public MyHudMarkerRenderMedieval HudMarkerRenderer
        {
            // The as-cast yields null for any other renderer type; RecreateControls always assigns
            // the medieval renderer, so the value is non-null once the screen is built.
            get
            {
                return m_hudMarkerRender as MyHudMarkerRenderMedieval;
            }
        }

        /// <summary>
        /// Reports the visibility that Draw assigns to the block info control on each frame.
        /// </summary>
        public bool IsBlockInfoDisplayed { get { return m_blockInfo.Visible; }
            set { 
                ; } }

        /// <summary>
        /// Can return null while no current toolbar exists.
        /// </summary>
        internal MyGuiControlToolbar Toolbar
        {
            get { return m_toolbarControl; }
        }

        /// <summary>
        /// Gets the stats control player stats.
        /// </summary>
        /// <value>
        /// The stats control.
        /// </value>
        public MyHudControlStats StatsControl
        {
            get { return m_hudStats; }
        }

        /// <summary>
        /// RecreateControls runs before the input context is pushed, so every control exists before
        /// any input action can reach a handler.
        /// </summary>
        public MyGuiScreenHudMedieval()
            : base()
        {
            CanBeHidden = true;
            CanHideOthers = false;
            CanHaveFocus = false;

            // Drawing without focus and ignoring Esc keep the HUD visible and open while other
            // screens sit on top of it.
            m_drawEvenWithoutFocus = true;
            m_closeOnEsc = false;
            RecreateControls(constructor: true);

            m_inputContext.Push();
            // The HUD context does not swallow input, so other input consumers still receive the
            // keys it does not handle.
            m_inputContext.ConsumesAllInput = false;


            // These subscriptions are paired with the removals in OnClosed.
            MySessionComponentSpectator.OnTargetTrackingChanged += HandleSpectatorTrackingChanged;
            MyLocalToolbar.CurrentToolbarChanged += ToolbarComponent_CurrentToolbarChanged;

            MyBindableRespawnComponent.OnRespawnBound += HandleRespawnBound;
            MyBindableRespawnComponent.OnRespawnLost += HandleRespawnLost;

            MyPlanetAreaOwnershipComponent.OnAreaStateChanged += HandleAreaStateChanged;
        }

        /// <summary>
        /// One static notification shared by all HUD instances; HandleRespawnLost rewrites its
        /// format arguments before each add, so the last call decides the text shown.
        /// </summary>
        static readonly MyHudNotification UnboundNotification = new MyHudNotification(MyMedievalTexts.NotificationBoundRespawnDestroyed, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
        
        /// <summary>
        /// Holds one stats panel per entity the spectator tracks; while it holds any entry, the
        /// player's own stats panel and the quest tracker are hidden, because all these panels use
        /// the top-left column.
        /// </summary>
        private Dictionary<MyEntity, MyHudControlStats> m_trackedEntityStats = new Dictionary<MyEntity, MyHudControlStats>();

        private StringBuilder m_stringBuilder = new StringBuilder();

        /// <summary>
        /// Adds or removes the stats panel for a tracked target, then restacks every remaining
        /// panel from the top-left corner downward.
        /// </summary>
        private void HandleSpectatorTrackingChanged(MyEntity target, bool tracked)
        {
            float controlSize = 0.05f;
            Vector2 position = new Vector2(0.016f, 0.05f);
            if (tracked)
            {
                // The new panel is keyed by its target so a later untrack event can find the same
                // control and remove it from Controls.
                MyHudControlStats stats = m_trackedEntityStats[target] = new MyHudControlStats();
                stats.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                stats.Position = ConvertHudToNormalizedGuiPosition(ref position);
                stats.AllowOtherTargets = true;
                // The panel shows the target's stat component rather than the local player's;
                // AllowOtherTargets lets it accept a non-local entity.
                stats.TrackedStatComponent = target.Get<MyEntityStatComponent>();
                Controls.Add(stats);
            }
            else
            {
                // An untrack event for a target that was never tracked here is ignored.
                MyHudControlStats stats;
                if (m_trackedEntityStats.TryGetValue(target, out stats))
                {
                    m_trackedEntityStats.Remove(target);
                    Controls.Remove(stats);
                }
            }

            //unless the screen is top, it'll be hidden again with the screenop event
            if (MyScreenManager.IsScreenOnTop(this))
                m_hudStats.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats && m_trackedEntityStats.Count == 0;

            // Panels are laid out top to bottom starting at 0.05, each next panel 0.05 below the
            // bottom of the previous one; for two panels 0.1 tall, the first sits at 0.05 and the
            // second at 0.05 + 0.1 + 0.05 = 0.2, both before conversion to GUI coordinates.
            foreach (var value in m_trackedEntityStats.Values)
            {
                value.Position = ConvertHudToNormalizedGuiPosition(ref position);
                position.Y += value.Size.Y + controlSize;
            }
        }
        
        /// <summary>
        /// Removes only the constructor's subscriptions; the ones added in LoadContent are removed
        /// in UnloadContent. Static events keep references to this screen, so without these
        /// removals a closed screen would go on receiving callbacks.
        /// </summary>
        protected override void OnClosed()
        {
            MySessionComponentSpectator.OnTargetTrackingChanged -= HandleSpectatorTrackingChanged;
            MyLocalToolbar.CurrentToolbarChanged -= ToolbarComponent_CurrentToolbarChanged;

            MyBindableRespawnComponent.OnRespawnBound -= HandleRespawnBound;
            MyBindableRespawnComponent.OnRespawnLost -= HandleRespawnLost;

            MyPlanetAreaOwnershipComponent.OnAreaStateChanged -= HandleAreaStateChanged;

            base.OnClosed();
        }

        /// <summary>
        /// Anchored bottom-centre at (0.5, 0.99) with bottom alignment, so the toolbar's lower edge
        /// sits just above the bottom of the screen.
        /// </summary>
        private void CreateToolbarControl()
        {
            m_toolbarControl = new MyGuiControlToolbar()
            {
                Position = new Vector2(0.50f, 0.99f),
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
                IsActiveControl = false,
            };
            Controls.Add(m_toolbarControl);
            m_toolbarControl.ShowToolbar(MyLocalToolbar.Current);
        }

        /// <summary>
        /// The old control is dropped entirely rather than retargeted, and a new one is built only
        /// when there is a current toolbar; a null current toolbar leaves the field null.
        /// </summary>
        private void ToolbarComponent_CurrentToolbarChanged(MyToolbar last, MyToolbar current)
        {
            if (m_toolbarControl != null)
            {
                Controls.Remove(m_toolbarControl);
                m_toolbarControl = null;
            }

            if (current != null) CreateToolbarControl();
        }
        
        /// <summary>
        /// Builds every control of the screen. An existing toolbar control is not rebuilt here; it
        /// is added again at the end and refreshed against the current toolbar.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            var borderTexture = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
            if (MyGuiSkinManager.Skin != null)
            {
                // TryGetValue sets the out value to its default on a miss, so a missing style
                // leaves m_labelStyle null and triggers the fallbacks below.
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(MyStringId.GetOrCompute("MainMenuLabel"), out m_labelStyle);
                MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("MetalRim"), out borderTexture);
            }

            // The chat panel is fed from the chat system's received messages, or null when the
            // chat system does not exist yet.
            m_chatPanel = new MyChatControl(MyChatSystem.Static?.ReceivedMessages);
            m_chatPanel.Size = MySandboxGame.Config.UIChatSize;
            m_chatPanel.Position = MySandboxGame.Config.UIChatPosition;
            m_chatPanel.MinSize = new Vector2(0.2f, 0.1f);
            m_chatPanel.MaxSize = new Vector2(1f, 1f);
            m_chatPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            // Every move or resize of the chat panel is written to the config and saved at once,
            // so the layout survives a restart.
            m_chatPanel.PositionChanged += (x) =>
            {
                MySandboxGame.Config.UIChatPosition = x.Position;
                MySandboxGame.Config.Save();
            };
            m_chatPanel.SizeChanged += (resizedControl, newSize) =>
            {
                MySandboxGame.Config.UIChatSize = newSize;
                MySandboxGame.Config.Save();
            };
            Controls.Add(m_chatPanel);

            // Font and colour fall back to the GUI default font and opaque white when no label
            // style was found.
            var font = m_labelStyle != null ? m_labelStyle.Font : MyGuiConstants.DEFAULT_FONT;
            var textColor = m_labelStyle != null ? (Vector4)m_labelStyle.TextColor : Vector4.One;

            MyGuiControlBlockInfo.MyControlBlockInfoStyle style = new MyGuiControlBlockInfo.MyControlBlockInfoStyle();
            style.BlockNameLabelFont = font;
            style.ComponentsLabelText = MyMedievalTexts.HudBlockInfo_Components;
            style.ComponentsLabelFont = font;
            style.InstalledRequiredLabelText = MyMedievalTexts.HudBlockInfo_InstalledRequired;
            style.InstalledRequiredLabelFont = font;
            style.RequiredAvailableLabelText = MyMedievalTexts.HudBlockInfo_RequiredAvailable;
            style.RequiredLabelText = MyCommonTexts.HudBlockInfo_Required;
            style.IntegrityLabelFont = font;
            // Multiplying the colour vector by 0.8 scales all four channels, alpha included, so
            // the normal integrity bars come out darker and 0.8 opaque, while the over-critical
            // foreground keeps the full colour.
            style.IntegrityBackgroundColor = (Vector4)new Color(0.6f, 0.49019608f, 0.30588236f, 1f) * 0.8f;
            style.IntegrityForegroundColor = (Vector4)new Color(0.3647059f, 0.29411766f, 0.14509805f, 1f) * 0.8f;
            style.IntegrityForegroundColorOverCritical = (Vector4)new Color(0.3647059f, 0.29411766f, 0.14509805f, 1f);
            style.ComponentLineMissingFont = font;
            style.ComponentLineMissingColor = MyGuiConstants.NOTIFICATION_COLOR_ERROR;
            style.ComponentLineAllMountedFont = font;
            style.ComponentLineAllMountedColor = textColor;
            style.ComponentLineAllInstalledFont = font;
            style.ComponentLineAllInstalledColor = textColor;
            style.ComponentLineDefaultFont = font;
            style.ComponentLineDefaultColor = textColor;
            style.EnableBlockTypeLabel = false;
            style.ShowAvailableComponents = true;
            style.EnableBlockTypePanel = false;
            m_blockInfo = new MyHudControlBlockInfo();
            m_blockInfo.IsActiveControl = false;
            Controls.Add(m_blockInfo);

            m_hudStats = new MyHudControlStats();
            m_hudStats.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            Controls.Add(m_hudStats);

            m_hudMarkerRender = new MyHudMarkerRenderMedieval(this);

            // Added to Elements rather than Controls; its position and scale are set again on each
            // frame in Draw.
            m_cameraInfoMultilineControl = new MyGuiControlMultilineText(new Vector2(0, 0), new Vector2(0.4f, 0.25f), null, null, null, 0.7f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, null, false, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM);
            m_cameraInfoMultilineControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
            Elements.Add(m_cameraInfoMultilineControl);

            m_rotatingWheelControl = new MyGuiControlRotatingWheel(new Vector2(0.5f, 0.85f), null, 0.36f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, "Textures\\GUI\\screens\\screen_loading_wheel.dds", true, MyPerGameSettings.GUI.MultipleSpinningWheels, null, 0.75f * 2f);
            Elements.Add(m_rotatingWheelControl);

            // For example, a language text scale of 1.25 gives a HUD text scale of 0.8 × 1.25 =
            // 1.0.
            m_textScale = 0.8f * MyGuiManager.LanguageTextScale;

            // The HUD-space point (0.02, 0.02) is converted to normalized GUI coordinates before
            // the label is placed at the top-left.
            Vector2 position = new Vector2(0.02f, 0.02f);
            position = ConvertHudToNormalizedGuiPosition(ref position);
            m_buildModeLabel = new MyGuiControlLabel(position, null, MyTexts.GetString(MyCommonTexts.Hud_BuildMode), null, 1f, MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            Controls.Add(m_buildModeLabel);

            // Area-related controls exist only in sessions that have the area ownership system.
            if (MySession.Static.Components.Get<MyAreaOwnershipSystem>() != null)
            {
                m_areaInfo = new MyGuiControlAreaInfo();
                Controls.Add(m_areaInfo);

                var compassDef = MyDefinitionManager.Get<MyCompassDefinition>("Compass", false);

                if (compassDef != null)
                {
                    m_compass = new MyGuiControlCompass(compassDef);
                    Controls.Add(m_compass);
                }

                m_areaHighlight = new MyHudAreaHighlightControl();
                Controls.Add(m_areaHighlight);

                m_notifications = new MyHudNotificationControl();
                Controls.Add(m_notifications);
            }

            m_questTracker = new MyHudQuestTrackerControl();
            // The quest tracker sits 0.025 below the bottom of the stats panel; with stats at Y
            // 0.02 and 0.1 tall it lands at 0.145. OnStatControlSizeChanged and Draw repeat this
            // calculation to keep it attached.
            m_questTracker.Position = new Vector2(m_hudStats.Position.X, m_hudStats.Position.Y + m_hudStats.Size.Y + 0.025f);
            Controls.Add(m_questTracker);

            //Quest complete mini screen

            m_questCompletion = new MyHudQuestCompletionControl();
            Controls.Add(m_questCompletion);

            //SI 
            m_hudStats.SizeChanged += OnStatControlSizeChanged;

            m_siView = new MyStructuralIntegrityView();
            Controls.Add(m_siView);

            // World-interaction control, drawn on the standard screen background texture.
            var wi = new MyGuiWorldInteraction();
            wi.BackgroundTexture = new MyGuiCompositeTexture(MyGuiConstants.TEXTURE_SCREEN_BACKGROUND.Texture);
            Controls.Add(wi);

            m_changedItemsIndicator = new MyHudChangedInventoryItems();
            Controls.Add(m_changedItemsIndicator);

            // The paste wheel and its label start hidden and are shown only between OnPasteStarted
            // and OnPasteFinished.
            m_pastingWheel = new MyGuiControlRotatingWheel(new Vector2(0.5f, 0.5f), MyGuiConstants.ROTATING_WHEEL_COLOR, 0.28f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, "Textures\\GUI\\screens\\screen_loading_wheel.dds", true, MyPerGameSettings.GUI.MultipleSpinningWheels, null, 0.75f * 2f);
            m_pastingWheel.Visible = false;
            Controls.Add(m_pastingWheel);

            m_pastingLabel = new MyGuiControlLabel();
            m_pastingLabel.ApplyStyle(MyStringId.GetOrCompute("ToolbarTitle"));
            m_pastingLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            // The label is placed 0.03 below the wheel's centre and top-aligned so it hangs under
            // the spinner.
            m_pastingLabel.Position = m_pastingWheel.Position + new Vector2(0f, 0.03f);
            m_pastingLabel.Text = MyTexts.GetString(MyMedievalTexts.HUD_Message_CreatingCopy);
            m_pastingLabel.Visible = false;
            Controls.Add(m_pastingLabel);

            // Only an existing toolbar control is re-added; when there is none, the next toolbar
            // change creates it.
            if (m_toolbarControl != null)
            {
                Controls.Add(m_toolbarControl);
                m_toolbarControl.RecreateControls(false);
                m_toolbarControl.ShowToolbar(MyLocalToolbar.Current);
            }

            // Refreshes the HUD's texts after all controls are in place.
            MyHud.ReloadTexts();
        }


        /// <summary>
        /// Keeps the quest tracker 0.025 below the stats panel whenever the panel's size changes
        /// between frames.
        /// </summary>
        private void OnStatControlSizeChanged(IMyGuiControlsOwner resizedControl, Vector2 newSize)
        {
            m_questTracker.Position = new Vector2(m_hudStats.Position.X, m_hudStats.Position.Y + m_hudStats.Size.Y + 0.025f);
        }

        /// <summary>
        /// We load the atlast and continue to load our contet
        /// </summary>
        public override void LoadContent()
        {
            // The atlas is loaded before base.LoadContent, so m_atlasCoords is ready before the
            // first Draw uses it.
            LoadTextureAtlas(out m_atlas, out m_atlasCoords);

            base.LoadContent();

            // Blueprint, paste, faction and diplomacy subscriptions are paired with the removals
            // in UnloadContent.
            MyBlueprintManager.OnBlueprintCreated += MyBlueprintManager_OnBlueprintCreated;
            MyGridPlacer.OnPastingStarted += OnPasteStarted;
            MyGridPlacer.OnPastingEnded += OnPasteFinished;

            MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
            MyFaction.OnAppliedToFaction += MyFaction_OnAppliedToFaction;
            MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
            MyFaction.OnKickMember += MyFaction_OnKickMember;

            MyDiplomacyManager.OnDiplomaticStatusChanged += MyDiplomacyManager_OnDiplomaticStatusChanged;
        }

        /// <summary>
        /// The null checks allow a paste event to arrive before RecreateControls has created the
        /// paste controls.
        /// </summary>
        private void OnPasteStarted()
        {
            if (m_pastingWheel != null)
                m_pastingWheel.Visible = true;

            if (m_pastingLabel != null)
                m_pastingLabel.Visible = true;
        }

        /// <summary>
        /// Both controls are hidden for every outcome, but only the too-big reason shows a message
        /// box; any other reason ends the paste silently.
        /// </summary>
        private void OnPasteFinished(MyGridPlacer.ServerResponseReason reason)
        {
            if (m_pastingWheel != null)
                m_pastingWheel.Visible = false;

            if (m_pastingLabel != null)
                m_pastingLabel.Visible = false;

            if (reason == MyGridPlacer.ServerResponseReason.PastingFailedTooBig)
                MyMessageBox.Show(MyMedievalTexts.BlueprintError_GridTooBig, MyMedievalTexts.BlueprintError_Caption, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
        }

        /// <summary>
        /// Unloads the content
        /// </summary>
        public override void UnloadContent()
        {
            // Handlers are removed first so no event can reach controls or fields that are cleared
            // below.
            MyBlueprintManager.OnBlueprintCreated -= MyBlueprintManager_OnBlueprintCreated;
            MyGridPlacer.OnPastingStarted -= OnPasteStarted;
            MyGridPlacer.OnPastingEnded -= OnPasteFinished;
            MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
            MyFaction.OnAppliedToFaction -= MyFaction_OnAppliedToFaction;
            MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
            MyFaction.OnKickMember -= MyFaction_OnKickMember;
            MyDiplomacyManager.OnDiplomaticStatusChanged -= MyDiplomacyManager_OnDiplomaticStatusChanged;

            m_atlas = null;
            m_atlasCoords = null;
            // Setting Planet to null also clears the static area, waypoint, ownership and upkeep
            // caches.
            Planet = null;
            // Quest controls release their own registrations before the screen is unloaded.
            m_questTracker.Unregister();
            m_questCompletion.Unregister();
            Static = null;
            base.UnloadContent();
        }

        /// <summary>
        /// Draws the screen
        /// </summary>
        /// <returns></returns>
        public override bool Draw()
        {
            // Nothing is drawn until the screen has fully transitioned in; returning false tells
            // the caller the frame was not drawn.
            if (m_transitionAlpha < 1f)
            {
                return false;
            }

			// These controls are hidden in minimal-HUD mode and shown again on the next frame once
			// it is turned off.
			if (m_toolbarControl != null)
            {            
                m_toolbarControl.Visible = !MyHud.MinimalHud;
            }

            if (m_compass != null)
            {
                m_compass.Visible = !MyHud.MinimalHud;
            } 

            m_changedItemsIndicator.Visible = !MyHud.MinimalHud;

            if (!MyHud.MinimalHud)
            {
                m_hudMarkerRender.Draw();
            }

            // Block info is anchored bottom-right at the HUD point (0.99, 0.8); in a triple-head
            // video mode the converted X is shifted right by one normalized unit.
            Vector2 normalizedCoord = new Vector2(0.9900f, 0.8f);
            normalizedCoord = ConvertHudToNormalizedGuiPosition(ref normalizedCoord);
            if (MyVideoSettingsManager.IsTripleHead())
            {
                normalizedCoord.X += 1.0f;
            }

            // Visibility needs both the block-info request and a full HUD, but DisplayBlock runs
            // whenever a block is requested, so the content stays current while the HUD is
            // minimal.
            m_blockInfo.Visible = MyHud.BlockInfo.Visible && !MyHud.MinimalHud;
            m_blockInfo.Position = normalizedCoord;
            m_blockInfo.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
            if (MyHud.BlockInfo.Visible)
                m_blockInfo.DisplayBlock(MyHud.BlockInfo.TargetGrid, MyHud.BlockInfo.TargetBlock);

            //Set the visibility of the HUD
            if (MyScreenManager.IsScreenOnTop(this))
            {
                // Same rule as in HandleSpectatorTrackingChanged: own stats show only with a full
                // HUD, unlocked stats and no tracked entities.
                m_hudStats.Visible = !MyHud.MinimalHud && !MySession.Static.Settings.LockStats && m_trackedEntityStats.Count == 0;

                foreach (var statsPair in m_trackedEntityStats)
                    statsPair.Value.Visible = true;
            }
            else
            {
                foreach (var statsPair in m_trackedEntityStats)
                    statsPair.Value.Visible = false;
            }

            // The quest tracker is hidden while spectator panels exist, since they share the
            // top-left column with it.
            m_questTracker.Visible = !MyHud.MinimalHud && m_trackedEntityStats.Count == 0;
            m_questCompletion.Visible = !MyHud.MinimalHud;

            // The stats panel is repositioned on each frame to the HUD point (0.016, 0.016), and
            // the quest tracker is then moved to follow it.
            Vector2 hudStatsPosition = new Vector2(0.016f, 0.016f);
            m_hudStats.Position = ConvertHudToNormalizedGuiPosition(ref hudStatsPosition);

            m_questTracker.Position = new Vector2(m_hudStats.Position.X, m_hudStats.Position.Y + m_hudStats.Size.Y + 0.025f);

            if (m_areaInfo != null)
            {
                // Area info stays visible in minimal-HUD mode while a context menu is open.
                m_areaInfo.Visible = !MyHud.MinimalHud || MyContextMenuScreen.IsContextMenuOpen;
            }

            if (m_notifications != null)
            {
                m_notifications.Visible = !MyHud.MinimalHud;
            }

            m_rotatingWheelControl.Visible = MyHud.RotatingWheelVisible && !MyHud.MinimalHud;

            // This is main workhorse method in hud screen. It calls all the controls in screen
            if (!base.Draw())
                return false;

            // The camera info text is placed at the HUD point (0.03, 0.1); the 0.9 scale replaces
            // the 0.7 given in its constructor.
            Vector2 normCoords = new Vector2(0.03f, 0.1f);
            normCoords = ConvertHudToNormalizedGuiPosition(ref normCoords);

            m_cameraInfoMultilineControl.Position = normCoords;
            m_cameraInfoMultilineControl.TextScale = 0.9f;

            // Draw Debug Bots
            if (MyDebugDrawSettings.DEBUG_DRAW_BOTS)
            {
                DrawBots();
            }

            // HUD notifications are drawn after the base controls.
            MyHud.Notifications.Draw();

            m_chatPanel.Visible = !MyHud.MinimalHud;

            // Highlight
            if (MyFakes.ENABLE_USE_OBJECT_HIGHLIGHT)
            {
                // The highlight style always takes the first atlas coordinate, so this branch
                // needs LoadContent to have filled m_atlasCoords.
                MyHudObjectHighlightStyleData highlightStyleData = new MyHudObjectHighlightStyleData();
                highlightStyleData.AtlasTexture = m_atlas;
                highlightStyleData.TextureCoord = m_atlasCoords[0];

                HandleSelectedObjectHighlight(MyHud.SelectedObjectHighlight, highlightStyleData);
            }


            // Location markers are drawn only when they are enabled and the HUD is not minimal.
            if (MyHud.LocationMarkers.Visible && !MyHud.MinimalHud)
                m_hudMarkerRender.DrawLocationMarkers(MyHud.LocationMarkers);

            m_buildModeLabel.Visible = !MyHud.MinimalHud && MyHud.IsBuildMode;

            if (MyHud.VoiceChat.Visible && !MyHud.MinimalHud)
                DrawVoiceChat();

            return true;
        }

        /// <summary>
        /// The marker renderer is updated on each frame, even when no local character exists.
        /// </summary>
        public override bool Update(bool hasFocus)
        {
            m_hudMarkerRender.Update();

            var local = MySession.Static.LocalCharacter;

            if (local != null)
            {
                // The current planet is the one closest to the local character's position; with no
                // local character the previous planet is kept.
                MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(local.PositionComp.GetPosition());

                // The event fires only on a real change, for example from planet A to planet B it
                // raises (A, B), then Planet = B refreshes the component caches.
                if (planet != Planet)
                {

                    if (OnPlanetChange != null)
                        OnPlanetChange(Planet, planet);
                    Planet = planet;
                }

            }

            return base.Update(hasFocus);
        }

        private void DrawBots()
        {
            MyAIComponent.Static.DebugDrawBots();
        }

        /// <summary>
        /// Draws the voice-chat icon at the HUD point (0.9, 0.1), anchored by its bottom-left
        /// corner.
        /// </summary>
        private void DrawVoiceChat()
        {
            var drawAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
            var texture = MyGuiConstants.TEXTURE_VOICE_CHAT;

            Vector2 normalizedCoord = new Vector2(0.9f, 0.1f);
            normalizedCoord = ConvertHudToNormalizedGuiPosition(ref normalizedCoord);
            MyGuiManager.DrawSpriteBatch(texture.Texture, normalizedCoord, texture.SizeGui, Color.White, drawAlign, false, true);
        }

        #region Input

        /// <summary>
        /// The input context takes the screen's friendly name and the HUD layer; each action is
        /// bound by name hash or by a shared constant to one handler below.
        /// </summary>
        protected override void SetupInput()
        {
            m_inputContext.Name = GetFriendlyName();
            m_inputContext.Layer = MyInputContextLayer.LayerHud;

            // Register input actions enabled under this context.
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("MainMenu"), MainMenuScreen);
            m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, HelpScreen);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Blueprints"), ShowBlueprintsScreen);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("AdminMenu"), ShowAdminMenu);
            m_inputContext.RegisterAction(MyInputActionConstants.SpawnItemScreen, ShowSpawnItemMenu);
            m_inputContext.RegisterAction(MyInputActionConstants.PlayersScreen, ShowPlayersScreen);
            m_inputContext.RegisterAction(MyInputActionConstants.FactionsScreen, ShowFactionMenu);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ChatScreen"), ChatScreen);
            m_inputContext.RegisterAction(MyInputActionConstants.MapScreen, ShowMapScreen);
            m_inputContext.RegisterAction(MyInputActionConstants.QuestLogScreen, ShowQuestLog);
            m_inputContext.RegisterAction(MyInputActionConstants.SearchScreen, ShowSearchScreen);
            m_inputContext.RegisterAction(MyInputActionConstants.ResearchScreen, ShowResearchScreen);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("TakeScreenshot"), TakeScreenshot);

            //structural integrity
            m_inputContext.RegisterAction(MyInputActionConstants.StructuralIntegrity, ToggleStructuralIntegrityView);

            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ChatCommand"), StartChatCommand);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ChatQuickReply"), ChatQuickReply);
        }

        /// <summary>
        /// The main menu is added only when it does not already have focus, so repeated presses do
        /// not stack menus; the argument passes whether the game is currently unpaused.
        /// </summary>
        private void MainMenuScreen(ref MyInputContext.ActionEvent action)
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);

            if (!(MyScreenManager.GetScreenWithFocus() is MyGuiScreenMainMenu))
                MyGuiScreenMainMenu.AddMainMenu(!MySandboxGame.IsPaused);
        }

        /// <summary>
        /// The help screen is also recorded as the active gameplay screen before it is added.
        /// </summary>
        private void HelpScreen(ref MyInputContext.ActionEvent action)
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            var screen = MyGuiSandbox.CreateScreen<MyHelpScreen>();
            MyGuiScreenGamePlay.ActiveGameplayScreen = screen;
            MyGuiSandbox.AddScreen(screen);
        }

        /// <summary>
        /// A newly created blueprint opens the blueprint screen with that blueprint's details
        /// preloaded.
        /// </summary>
        private void MyBlueprintManager_OnBlueprintCreated(MyBlueprintDetailController blueprint)
        {
            MyGuiSandbox.AddScreen(new MyBlueprintScreen(new MyBlueprintScreenController(), blueprint));
        }

        private void ShowBlueprintsScreen(ref MyInputContext.ActionEvent action)
        {
            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            MyGuiSandbox.AddScreen(new MyBlueprintScreen(new MyBlueprintScreenController()));
        }

        /// <summary>
        /// Every guarded handler below does nothing, not even the click sound, when
        /// PreventMultipleHudScreens reports that a HUD screen is already open.
        /// </summary>
        private void ShowSpawnItemMenu(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            // The spawn-item screen requires admin mode for the local user or a creative session;
            // otherwise an unauthorized notification is shown.
            if (MySession.Static.IsAdminModeEnabled(Sync.MyId) || MySession.Static.CreativeMode)
            {
                MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MySpawnItemScreen>());
            }
            else
            {
                MyHud.Notifications.Add(MyNotificationSingletons.Unauthorized);
            }
        }

        private void ShowAdminMenu(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            // Without admin menu rights the press gives only the unauthorized notification.
            if (MySession.Static.IsAdminMenuEnabled)
                MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyMedievalMasterScreen>());
            else
            {
                MyHud.Notifications.Add(MyNotificationSingletons.Unauthorized);
            }
        }

        private void ShowPlayersScreen(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            // The player list is available only in an active multiplayer session; single-player
            // presses show a multiplayer-only notification.
            if (Sync.IsMultiplayerActive)
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
                MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyPlayerListScreen>());
            }
            else
            {
                MyHud.Notifications.Add(MyNotificationSingletons.MultiplayerOnly);
            }
        }

        private void ShowFactionMenu(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);

            // The faction action opens the handbook on its Houses page.
            MyScreenManager.AddScreen(new MyHandbookScreen(MyHandbookScreen.InitialPage.Houses));
        }

        private void ShowMapScreen(ref MyInputContext.ActionEvent action)
        {
            // The session check comes before the HUD-screen guard; the map toggles only when the
            // session has a map component.
            if (MySession.Static == null)
                return;

            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);

            var map = MySession.Static.Components.Get<MyMapSessionComponent>();

            if (map != null) map.ToggleMap();
        }

        private void ShowQuestLog(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            // The quest log, search and research actions each open the handbook on a different
            // initial page.
            MyScreenManager.AddScreenNow(new MyHandbookScreen(MyHandbookScreen.InitialPage.Quests));
        }

        private void ShowSearchScreen(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            MyScreenManager.AddScreenNow(new MyHandbookScreen(MyHandbookScreen.InitialPage.Search));
        }

        private void ShowResearchScreen(ref MyInputContext.ActionEvent action)
        {
            if (MyGuiScreenHudBase.PreventMultipleHudScreens())
                return;

            MyGuiAudio.PlaySound(MyGuiSounds.HudMouseClick);
            MyScreenManager.AddScreenNow(new MyHandbookScreen(MyHandbookScreen.InitialPage.Research));
        }

        //structural integrity

        private void ToggleStructuralIntegrityView(ref MyInputContext.ActionEvent action)
        {
            // A press enables the view only when it is off and the session is not survival; any
            // other press turns it off, so in survival it can only be switched off.
            if (!MyStructuralIntegrityView.Enabled && !MySession.Static.SurvivalMode)
            {
                MyStructuralIntegrityView.Enabled = true;
            }
            else
            {
                MyStructuralIntegrityView.Enabled = false;
            }
        }
    

        /// <summary>
        /// Focuses the chat input with a prefilled private-message command for the named player.
        /// </summary>
        public void StartPrivateMessage(string playerName)
        {
            m_chatPanel.TakeFocus($"/tell {playerName} ");
        }

        private void StartChatCommand(ref MyInputContext.ActionEvent action)
        {
            // Focuses chat with a leading slash so the player can type a command directly.
            m_chatPanel.TakeFocus($"/");
        }

        /// <summary>
        /// Finds the newest private message not sent by the local user, resolves the sender to a
        /// player and prefills a reply command to that player's display name; no messages, no
        /// foreign sender or an unknown player leave chat untouched.
        /// </summary>
        private void ChatQuickReply(ref MyInputContext.ActionEvent action)
        {
            var messages = m_chatPanel.GetMessagesForChannel(MyStringHash.GetOrCompute("Private"));

            if (messages == null || messages.Count == 0)
                return;

            var lastMessage = messages.LastOrDefault(x => x.Sender != Sync.MyId);

            if (lastMessage == null)
                return;

            var player = Sandbox.Game.Players.MyPlayers.Static.GetPlayer(new Sandbox.Game.Players.MyPlayer.PlayerId(lastMessage.Sender));

            if (player == null || player.Identity == null)
                return;

            m_chatPanel.TakeFocus($"/tell {player.Identity.DisplayName} ");
        }

        /// <summary>
        /// Sends a reply without opening chat: for a last foreign sender shown as X and the message
        /// "hi", it sends "/tell X hi".
        /// </summary>
        public void ChatQuickReply(string message)
        {
            var messages = m_chatPanel.GetMessagesForChannel(MyStringHash.GetOrCompute("Private"));

            if (messages == null || messages.Count == 0)
                return;

            ReceivedMessage lastMessage = null;

            // Scans from the newest message backwards and stops at the first one from someone
            // else.
            for (int i = messages.Count - 1; i >= 0; --i)
            {
                if (messages[i].Sender != Sync.MyId)
                {
                    lastMessage = messages[i];
                    break;
                }
            }

            if (lastMessage == null)
                return;

            var player = Sandbox.Game.Players.MyPlayers.Static.GetPlayer(new Sandbox.Game.Players.MyPlayer.PlayerId(lastMessage.Sender));

            if (player == null || player.Identity == null)
                return;

            MyChatSystem.Static.SendMessage($"/tell {player.Identity.DisplayName} {message}");
        }

        private void ChatScreen(ref MyInputContext.ActionEvent action)
        {
            m_chatPanel.TakeFocus();
        }

        /// <summary>
        /// Refreshes the toolbar display from the current local toolbar each time the HUD is shown
        /// again.
        /// </summary>
        protected override void OnShow()
		{
			if (m_toolbarControl != null)
			{
				m_toolbarControl.ShowToolbar(MyLocalToolbar.Current);
			}
		}

        /// <summary>
        /// Hiding the HUD also hides the voice-chat indicator.
        /// </summary>
        protected override void OnHide()
        {
            if (MyHud.VoiceChat.Visible)
                MyHud.VoiceChat.Hide();
        }

        #endregion

        /// <summary>
        /// This name is also given to the input context in SetupInput.
        /// </summary>
        public override string GetFriendlyName()
        {
            return "MyGuiScreenHudMedieval";
        }

        /// <summary>
        /// A null inventory falls back to the local character's first inventory; the screen always
        /// pairs the local character's inventory with the owner entity of the target inventory.
        /// </summary>
        public override void ShowInventory(MyInventory inventory)
        {
            if (inventory == null)
            {
                inventory = MySession.Static.LocalCharacter.GetInventory(0);
                if (inventory == null)
                    return;
            }

            MyGuiSandbox.AddScreen(new Ingame.Inventory.MyInventoryScreen(MySession.Static.LocalCharacter.GetInventory(), inventory.Entity));
        }

        /// <summary>
        /// A null component is resolved from the local character, first as a crafting scheduler,
        /// then as a plain crafting component, and finally falls back to the inventory screen when
        /// neither exists.
        /// </summary>
        public override void ShowCrafting(MyEntityComponent craftingComponent)
        {
            if(craftingComponent == null)
            {
				craftingComponent = MySession.Static.LocalCharacter.Get<MyCraftingScheduler>();

				if (craftingComponent == null)
				{
					craftingComponent = MySession.Static.LocalCharacter.Get<MyCraftingComponentBase>();

					if (craftingComponent == null)
					{

						ShowInventory(null);
						return;
					}
				}
            }

			// A component of any other type creates no controller, so nothing opens.
			MyCraftingController controller = null;
			var ccs = craftingComponent as MyCraftingScheduler;
			if (ccs != null) { controller = new MyCraftingController(ccs); }
			else
			{
				var ccb = craftingComponent as MyCraftingComponentBase;
				if (ccb != null) { controller = new MyCraftingController(ccb); }
			}

			if (controller != null)
			{
				// The crafting screen opens when the controller asks for it or has neither input
				// nor output inventory; otherwise the inventory screen shows the controller's
				// inventories.
				if(controller.OpenCraftingScreen || (controller.InputInventory == null && controller.OutputInventory == null))
				{
					MyGuiSandbox.AddScreen(new MyCraftingScreen(controller));
				}
				else
				{
					MyGuiSandbox.AddScreen(new MyInventoryScreen(controller));
				}
			}
        }

        #region Factions

        /// <summary>
        /// Notifies only players who are still members of the faction, naming the member who left;
        /// an unknown identity shows nothing.
        /// </summary>
        private void MyFaction_OnLeaveFaction(MyFaction faction, LeaveFactionResult result, long memberId)
        {
            if (!faction.IsMember(MySession.Static.LocalIdentityId))
                return;

            var identity = MyIdentities.Static.GetIdentity(memberId);

            if (identity == null)
                return;

            string displayName = identity.DisplayName;
            
            MyHudNotificationDebug notificationDebug = new MyHudNotificationDebug("Player \"" + displayName + "\" has left your faction.", 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.Important);
            MyHud.Notifications.Add(notificationDebug);
        }

        /// <summary>
        /// Tells current members of the faction which player applied to join it.
        /// </summary>
        private void MyFaction_OnAppliedToFaction(MyFaction appliedFaction, ApplyToFactionResult result, long applicantId)
        {
            if (!appliedFaction.IsMember(MySession.Static.LocalIdentityId))
                return;

            var identity = MyIdentities.Static.GetIdentity(applicantId);

            if (identity == null)
                return;

            string displayName = identity.DisplayName;

            MyHudNotificationDebug notificationDebug = new MyHudNotificationDebug("Player \"" + displayName + "\" has applied to join your faction.", 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.Important);
            MyHud.Notifications.Add(notificationDebug);
        }

        /// <summary>
        /// Only the kicked local player is told, and only for a successful kick.
        /// </summary>
        private void MyFaction_OnKickMember(MyFaction faction, KickMemberResult result, long memberId)
        {
            if (MySession.Static.LocalIdentityId == memberId)
            {
                if (result == KickMemberResult.Ok)
                    MyMessageBox.Show(string.Format(MyTexts.GetString(MyMedievalTexts.MessageBoxTextYouHaveBeenKickedFromFaction), faction.FactionName), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionKicked), MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Only accepted applications are reported: the applicant gets a message box, while
        /// existing members get a HUD notification naming the new member.
        /// </summary>
        private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, ProcessApplicationResult result, long applicantId)
        {
            if (result != ProcessApplicationResult.Accepted)
                return;

            if (MySession.Static.LocalIdentityId == applicantId)
            {
                // local identity got accepted
                MyMessageBox.Show(string.Format(MyTexts.GetString(MyMedievalTexts.MessageBoxTextYouHaveBeenAcceptedToFaction), appliedFaction.FactionName), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionInfo), MyMessageBoxButtons.OK, MyMessageBoxIcon.Info);
            }
            else if (appliedFaction.IsMember(MySession.Static.LocalIdentityId))
            {
                var identity = MyIdentities.Static.GetIdentity(applicantId);

                if (identity == null)
                    return;

                string displayName = identity.DisplayName;

                MyHudNotificationDebug notificationDebug = new MyHudNotificationDebug("Player \"" + displayName + "\" has joined your faction.", 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.Important);
                MyHud.Notifications.Add(notificationDebug);
            }
        }
        #endregion

        #region Diplomacy

        /// <summary>
        /// Works out which side of the status change is the local player or the local player's
        /// faction, then names the other side in a message box.
        /// </summary>
        private void MyDiplomacyManager_OnDiplomaticStatusChanged(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash oldStatus, MyStringHash newStatus)
        {
            if (newStatus == oldStatus)
                return;

            // 0 means the local player is not involved, 1 means party1 is the local side and 2
            // means party2 is.
            int playerIdx = 0;

            if(party1.Type == DiplomaticPartyType.Player && party1.Identity == MySession.Static.LocalIdentityId)
            {
                playerIdx = 1;
            }
            else if(party2.Type == DiplomaticPartyType.Player && party2.Identity == MySession.Static.LocalIdentityId)
            {
                playerIdx = 2;
            }

            MyFaction playerFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);

            // A match against the local player's faction is checked last and overrides the player
            // match; for example, if party1 is the local faction and party2 a player, playerIdx
            // becomes 1 and the name comes from party2's identity.
            if (playerFaction != null)
            {
                var partyFaction = new MyDiplomaticParty(playerFaction);

                if (party1 == partyFaction)
                {
                    playerIdx = 1;
                }
                else if(party2 == partyFaction)
                {
                    playerIdx = 2;
                }
            }

            if (playerIdx == 0)
                return;

            var statusDefinition = GetDiplomaticStatusDefinition(newStatus);

            // A status definition with no notification text shows nothing.
            if (statusDefinition.Notification != MyStringId.NullOrEmpty)
            {
                string message = MyTexts.GetString(MyMedievalTexts.HUD_Notification_DiplomaticStatusChange_Message);
                string statusName = MyTexts.GetString(statusDefinition.Notification);
                string partyName = string.Empty;

                // The other party's name is its faction name for a faction party and its
                // identity's display name for a player party.
                if (playerIdx == 1)
                {
                    if (party2.Type == DiplomaticPartyType.Faction)
                    {
                        partyName = party2.Faction.FactionName;
                    }
                    else
                    {
                        partyName = MyIdentities.Static.GetIdentity(party2.Identity).DisplayName;
                    }
                }
                else
                {
                    if (party1.Type == DiplomaticPartyType.Faction)
                    {
                        partyName = party1.Faction.FactionName;
                    }
                    else
                    {
                        partyName = MyIdentities.Static.GetIdentity(party1.Identity).DisplayName;
                    }
                }

                MyMessageBox.Show(string.Format(message, statusName, partyName), MyTexts.GetString(MyMedievalTexts.HUD_Notification_DiplomaticStatusChange_Title), MyMessageBoxButtons.OK, MyMessageBoxIcon.Info);
            }
        }

        #endregion

        /// <summary>
        /// Plays the bed-claimed cue only when the binding belongs to the local identity.
        /// </summary>
        private void HandleRespawnBound(long identityId, MyBindableRespawnComponent bindableComponent)
        {
            if (identityId != MySession.Static.LocalIdentityId)
                return;

            MyGuiAudio.PlaySound(new MyCueId("HudBedClaimed"));
        }

        /// <summary>
        /// For the local identity, the entity name is put into the shared notification in lower
        /// case, taken from the block definition when the entity is a block and from the entity
        /// itself otherwise.
        /// </summary>
        private void HandleRespawnLost(long identityId, MyBindableRespawnComponent bindableComponent)
        {
            if (identityId != MySession.Static.LocalIdentityId)
                return;

            var blockComponent = bindableComponent.Entity.Get<MyBlockComponent>();
            if (blockComponent != null)
                UnboundNotification.SetTextFormatArguments(blockComponent.Block.Definition.DisplayNameText.ToLower());
            else
                UnboundNotification.SetTextFormatArguments(bindableComponent.Entity.DisplayNameText.ToLower());

            MyHud.Notifications.Add(UnboundNotification);

            MyGuiAudio.PlaySound(new MyCueId("HudBedLost"));
        }

        /// <summary>
        /// Only two transitions play a sound: becoming owned by the local identity, and returning
        /// to no state after the local identity owned the area.
        /// </summary>
        private void HandleAreaStateChanged(MyPlanetAreaOwnershipComponent component, long areaId,
            MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState,
            long oldOwner, long currentOwner)
        {
            if (newState == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned && currentOwner == MySession.Static.LocalIdentityId)
            {
                MyGuiAudio.PlaySound(new MyCueId("HudClaimCompleted"));
            }
            else if (newState == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None && oldOwner == MySession.Static.LocalIdentityId)
            {
                MyGuiAudio.PlaySound(new MyCueId("HudClaimExpired"));
            }
        }
    }
}
