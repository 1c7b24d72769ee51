/*
 * Configures the game on top of the shared sandbox engine by writing global per-game settings,
 * feature switches, physics constants, GUI theme textures and Steam constants, and by overriding
 * base startup hooks. SetupBasicGameInfo and SetupPerGameSettings are static and only write shared
 * global state; InitInput, InitSteamWorkshop, LoadGui and Initialize override base-class methods
 * and call into the base at fixed points. Initialize registers this instance as the message box
 * implementation, so the message shown by CheckResetSettings and any other MyMessageBox.Show call
 * is built by Show at the end of the class. The static ownership checks answer true on a dedicated
 * server and false when the game service is inactive or offline.
 */
namespace Medieval
{
    using Havok;
    using Medieval.AI;
    using Medieval.GUI;
    using Medieval.GUI.DebugScreens;
    using Medieval.GUI.Hud;
    using Medieval.GUI.Ingame.Inventory;
    using Medieval.GUI.MainMenu;
    using Medieval.Multiplayer;
    using Medieval.ObjectBuilders;
    using Medieval.ObjectBuilders.SessionComponents;
    using Medieval.Utils;
    using Medieval.VoiceChat;
    using Medieval.World;
    using MedievalEngineers.Game.Utils;
    using Sandbox;
    using Sandbox.Definitions;
    using Sandbox.Engine.Analytics;
    using Sandbox.Engine.Networking;
    using Sandbox.Engine.Platform;
    using Sandbox.Engine.Utils;
    using Sandbox.Game;
    using Sandbox.Game.GUI;
    using Sandbox.Game.Gui;
    using Sandbox.Game.World;
    using Sandbox.Graphics.GUI;
    using System;
    using System.IO;
    using System.Text;
    using VRage;
    using VRage.Audio;
    using VRage.Components.Physics;
    using VRage.Engine;
    using VRage.Game;
    using VRage.Game.Components;
    using VRage.Game.ObjectBuilders;
    using VRage.GameServices;
    using VRage.Input;
    using VRage.Library.Collections;
    using VRage.Library.Utils;
    using VRage.ObjectBuilders;
    using VRage.Physics;
    using VRage.Utils;
    using VRage.Voxels;
    using VRageMath;
    using VRageRender;

    /// <summary>
    /// The main class for Medieval Game.
    /// </summary>
    [SystemAttribute("Medieval Game")]
    public class MyMedievalGame : MySandboxGame, IMyMessageBoxImplementation
    {
        /// <summary>
        /// Current version of the game.
        /// </summary>
        public static System.Version ME_VERSION = new System.Version(0, 7, 2, 9224146);

        /// <summary>
        /// Medieval Engineers game AppId
        /// </summary>
        public static uint AppId = 0u;

        /// <summary>
        /// Gets full version string, contains codename and revision.
        /// </summary>
        public static string VersionString
        {
            // The format depends on whether the revision part is set, so builds with a revision
            // and builds without one produce visibly different strings.
            get
            {
                // A nonzero revision is printed in hexadecimal with an uppercase X format; for
                // example Major 0, Minor 7, Build 2, Revision 255 gives "0.7.2.FF".
                if (ME_VERSION.Revision != 0)
                {
                    return string.Format("{0}.{1}.{2}.{3:X}", ME_VERSION.Major, ME_VERSION.Minor, ME_VERSION.Build, ME_VERSION.Revision);
                }
                // ToString(3) keeps only Major.Minor.Build, so a version 0.7.2 with revision 0
                // yields "0.7.2.git".
                return $"{ME_VERSION.ToString(3)}.git";
            }
        }

        /// <summary>
        /// Gets interface settings of the application.
        /// </summary>
        public static MyInterfaceSettings InterfaceSettings { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyMedievalGame"/> class.
        /// </summary>
        public MyMedievalGame()
        {
        }

        /// <summary>
        /// Initializes input and creates the game's key bindings.
        /// </summary>
        protected override void InitInput()
        {
            // The base input setup runs first and the game's key bindings are created only
            // afterwards, on top of whatever the base has set up.
            base.InitInput();
            // Bindings are created once per call; this override is the only place in the class
            // that creates them.
            MyMedievalBindingCreator.CreateBinding();
        }

        /// <summary>
        /// Initializes Steam workshop and the game's category inside it.
        /// </summary>
        protected override void InitSteamWorkshop()
        {
            // The base workshop setup runs before the game-specific categories are registered.
            base.InitSteamWorkshop();

            // Four category arrays are passed by position: the first holds the tags offered for
            // uploaded content, the second and fourth are empty, and the third holds blueprint
            // tags with images. The "blueprint", "0.6" and "0.7" tags are both hidden and not
            // user-selectable; "vanilla" and "modded" are not user-selectable but stay visible;
            // the remaining blueprint tags can be chosen freely.
            MyWorkshop.Init(new MyWorkshop.Category[]
            {
                new MyWorkshop.Category { Id = "block", LocalizableName = MyCommonTexts.WorkshopTag_Block},
                new MyWorkshop.Category { Id = "banner", LocalizableName = MyMedievalTexts.WorkshopTag_Banner},
                new MyWorkshop.Category { Id = "planet", LocalizableName = MyMedievalTexts.WorkshopTag_Planet },
                new MyWorkshop.Category { Id = "skybox", LocalizableName = MyCommonTexts.WorkshopTag_Skybox},
                new MyWorkshop.Category { Id = "character", LocalizableName = MyCommonTexts.WorkshopTag_Character},
                new MyWorkshop.Category { Id = "animation", LocalizableName = MyCommonTexts.WorkshopTag_Animation},
                new MyWorkshop.Category { Id = "script", LocalizableName = MyCommonTexts.WorkshopTag_Script},
                new MyWorkshop.Category { Id = "modpack", LocalizableName = MyCommonTexts.WorkshopTag_ModPack},
                new MyWorkshop.Category { Id = "other", LocalizableName = MyCommonTexts.WorkshopTag_Other},
            }, Array.Empty<MyWorkshop.Category>(), new[]
            {
                new MyWorkshop.Category { Id = "blueprint", LocalizableName = MyMedievalTexts.BlueprintTags_Version, Image = @"Textures/GUI/Blueprint/Tags/Mechanical.png", NotUserSelectable = true, Hidden = true },
                new MyWorkshop.Category { Id = "0.6", LocalizableName = MyMedievalTexts.BlueprintTags_Version, Image = @"Textures/GUI/Blueprint/Tags/Mechanical.png", NotUserSelectable = true, Hidden = true },
                new MyWorkshop.Category { Id = "0.7", LocalizableName = MyMedievalTexts.BlueprintTags_Version, Image = @"Textures/GUI/Blueprint/Tags/Mechanical.png", NotUserSelectable = true, Hidden = true },
                new MyWorkshop.Category { Id = "farming", LocalizableName = MyMedievalTexts.BlueprintTags_Farming, Image = @"Textures/GUI/Blueprint/Tags/Farming.png" },
                new MyWorkshop.Category { Id = "building", LocalizableName = MyMedievalTexts.BlueprintTags_Building, Image = @"Textures/GUI/Blueprint/Tags/Building.png" },
                new MyWorkshop.Category { Id = "sieging", LocalizableName = MyMedievalTexts.BlueprintTags_Sieging, Image = @"Textures/GUI/Blueprint/Tags/Sieging.png" },
                new MyWorkshop.Category { Id = "mechanical", LocalizableName = MyMedievalTexts.BlueprintTags_Mechanical, Image = @"Textures/GUI/Blueprint/Tags/Mechanical.png" },
                new MyWorkshop.Category { Id = "transport", LocalizableName = MyMedievalTexts.BlueprintTags_Transport, Image = @"Textures/GUI/Blueprint/Tags/Transport.png" },
                new MyWorkshop.Category { Id = "replica", LocalizableName = MyMedievalTexts.BlueprintTags_Replica, Image = @"Textures/GUI/Blueprint/Tags/Replica.png" },
                new MyWorkshop.Category { Id = "vanilla", LocalizableName = MyMedievalTexts.BlueprintTags_Vanilla, Image = @"Textures/GUI/Blueprint/Tags/Vanilla.png", NotUserSelectable = true },
                new MyWorkshop.Category { Id = "modded", LocalizableName = MyMedievalTexts.BlueprintTags_Modded, Image = @"Textures/GUI/Blueprint/Tags/Modded.png", NotUserSelectable = true },
            }, Array.Empty<MyWorkshop.Category>());
        }

        /// <summary>
        /// Loads game specific GUI content.
        /// </summary>
        protected override void LoadGui()
        {
            // Sandbox GUI content is loaded before the credits are filled, and the credit headers
            // are localized strings looked up at that moment.
            MyGuiSandbox.LoadContent();
            // FillCredits appends to the global credit lists instead of replacing them, so each
            // call of LoadGui adds another full set of departments and notices.
            FillCredits();
        }

        /// <summary>
        /// Sets the basic info about the game.
        /// </summary>
        public static void SetupBasicGameInfo()
        {
            // These values are written into the shared BasicGameInfo object that the engine reads
            // for window titles, folders and identification; nothing here checks whether they were
            // already set.
            MyPerGameSettings.BasicGameInfo.GameVersion = ME_VERSION;
            MyPerGameSettings.BasicGameInfo.GameName = "Medieval Engineers";
            // GameNameSafe and ApplicationName hold a form of the name without spaces, for uses
            // where spaces are unwanted, while GameName keeps the display form.
            MyPerGameSettings.BasicGameInfo.GameNameSafe = "MedievalEngineers";
            MyPerGameSettings.BasicGameInfo.ApplicationName = "MedievalEngineers";
            MyPerGameSettings.BasicGameInfo.GameAcronym = "ME";
            MyPerGameSettings.BasicGameInfo.MinimumRequirementsWeb = @"http://www.castle-builder.example/system-requirements.html";
            // GameType records this class as the concrete game type, so the engine can work with
            // it through BasicGameInfo.
            MyPerGameSettings.BasicGameInfo.GameType = typeof(MyMedievalGame);
            // This path is the fallback splash image, used whenever listing the splash directory
            // fails or finds no PNG files.
            string splashScreenPath = @"..\Content\Textures\Splashscreens\splashscreen_01.png";
            try
            {
                // The directory path is relative, so it is resolved against the process's current
                // working directory, not the executable's location.
                string[] files = Directory.GetFiles(@"..\Content\Textures\Splashscreens", "*.png");
                // Directory.GetFiles returns an empty array when nothing matches, so the length
                // check is what keeps the default path in that case.
                if (files != null && files.Length != 0)
                {
                    // MyRandom.Next(n) yields an index from 0 to n - 1; with three PNG files the
                    // index is 0, 1 or 2, each picking one full path.
                    splashScreenPath = files[MyRandom.Instance.Next(files.Length)];
                }
            }
            catch
            {
            }
            // Whatever path was chosen, default or random, is stored here; any exception from the
            // listing, such as a missing directory, is swallowed by the empty catch and leaves the
            // default in place.
            MyPerGameSettings.BasicGameInfo.SplashScreenImage = splashScreenPath;
        }

        /// <summary>
        /// Sets custom per-game settings.
        /// </summary>
        public static void SetupPerGameSettings()
        {
            // The development preset only changes these two switches; everything below is applied
            // in every build.
            if (MyFakes.DEVELOPMENT_PRESET)
            {
                MyFakes.LAZY_LOAD_DESTRUCTION = true;
                MyFakes.TEST_MODELS = false;
            }
            // Icon and web addresses for the game, localization, change log and bug reports are
            // plain strings stored in global settings for other parts of the engine to read.
            MyPerGameSettings.GameIcon = @"MedievalEngineers.ico";
            MyPerGameSettings.GameWebUrl = "www.castle-builder.example";
            MyPerGameSettings.LocalizationWebUrl = @"www.castle-builder.example/localization";
            MyPerGameSettings.ChangeLogUrl = @"http://mirror.melnozo.com/MedievalEngineersChangelog.xml";
            MyPerGameSettings.BugReportUrl = @"https://support.melnozo.com/medievalengineers";
            // Mod and object builder assemblies are named by file name only; they are loaded
            // elsewhere by these names.
            MyPerGameSettings.GameModAssembly = @"MedievalEngineers.Game.dll";
            MyPerGameSettings.GameModObjBuildersAssembly = @"MedievalEngineers.ObjectBuilders.dll";
            // The loading screen picks quotes from a pool of 64 entries.
            MyPerGameSettings.LoadingScreenQuoteCount = 64;
            // The debug audio statistics screen type is stored as a Type, to be created by the GUI
            // layer when needed.
            MyDX9Gui.AudioStatistics = typeof(MyGuiScreenDebugAudioStatistics);
            // Havok contact sounds are capped globally at 5 through a static field shared by all
            // entities.
            HkEntity.GlobalContactSoundLimit = 5;
            // The MyFakes switches below are global static toggles shared with the base engine, so
            // setting them here affects every system that reads them after this call.
            MyFakes.ENABLE_EDGES = false;
            MyFakes.ENABLE_LARGE_OFFSET = false;
            MyFakes.ENABLE_COMPOUND_BLOCKS = true;
            MyFakes.ENABLE_STATIC_SMALL_GRID_ON_LARGE = true;
            MyFakes.ENABLE_BLOCK_PLACING_IN_OCCUPIED_AREA = true;
            MyFakes.ENABLE_ASTEROID_FIELDS = false;
            MyFakes.ENABLE_DYNAMIC_SMALL_GRID_MERGING = true;
            MyFakes.ENABLE_BLOCK_PLACING_ON_INTERSECTED_POSITION = true;
            MyFakes.ENABLE_BLOCK_STAGES = true;
            MyFakes.ENABLE_PHYSICS_HIGH_FRICTION = true;
            // A friction of 0.8 is set together with the switch above that turns high friction on.
            MyFakes.PHYSICS_HIGH_FRICTION = 0.8f;
            MyFakes.ENABLE_BLOCK_PLACEMENT_ON_VOXEL = true;
            MyFakes.ENABLE_MULTIBLOCKS = true;
            MyFakes.ENABLE_GENERATED_BLOCKS = true;
            MyFakes.SHOW_FORBIDDEN_ENITIES_VOXEL_HAND = false;
            MyFakes.ENABLE_ROTATION_HINTS = false;
            MyFakes.ENABLE_NOTIFICATION_BLOCK_NOT_AVAILABLE = false;
            MyFakes.ENABLE_LARGE_STATIC_GROUP_COPY_FIRST = true;
            MyFakes.ENABLE_TEST_BLOCK_CONNECTIVITY_CHECK = true;
            MyFakes.SHOW_CURRENT_VOXEL_MAP_AABB_IN_VOXEL_HAND = false;
            MyFakes.ENABLE_VOXEL_MAP_AABB_CORNER_TEST = true;
            MyFakes.ENABLE_ADMIN_SPECTATOR_BUILDING = true;
            MyFakes.ENABLE_TRASH_REMOVAL = false;
            MyFakes.ENABLE_FRACTURE_COMPONENT = true;
            MyFakes.ENABLE_MULTIBLOCK_PART_IDS = true;
            MyFakes.ENABLE_SMALL_GRIDS_IN_SURVIVAL_TOOLBAR_CONFIG = false;
            MyFakes.ENABLE_SMALL_GRID_BLOCK_INFO = true;
            MyFakes.ENABLE_SMALL_GRID_BLOCK_COMPONENT_INFO = false;
            MyFakes.MANUAL_CULL_OBJECTS = true;
            MyFakes.SUGGEST_MERGE_INSTANCING = true;
            MyFakes.ENABLE_RAGDOLL_DEFAULT_PROPERTIES = true;
            // The value of LOG_RENDER_LOADED_FILES is copied as a bool at this moment, so changing
            // that flag later does not change performance-counter logging.
            MyPerformanceCounter.LogFiles = MyFakes.LOG_RENDER_LOADED_FILES;
            // AI and pathfinding are enabled, and the bot factory and session compatibility helper
            // are supplied as types for the engine to instantiate.
            MyPerGameSettings.EnableAi = true;
            MyPerGameSettings.EnablePathfinding = true;
            MyPerGameSettings.BotFactoryType = typeof(MyMedievalBotFactory);
            MyPerGameSettings.CompatHelperType = typeof(MyMedievalSessionCompatHelper);
            // Physics defaults: a 0.01 convex radius and 0.01 linear and 0.3 angular damping apply
            // to bodies that do not set their own values.
            MyPhysics.PhysicsConvexRadius = 0.01f;
            MyPerGameSettings.DefaultLinearDamping = 0.01f;
            MyPerGameSettings.DefaultAngularDamping = 0.3f;
            MyPerGameSettings.PhysicsNoCollisionLayerWithDefault = false;
            MyPerGameSettings.EnableCollisionSparksEffect = true;
            // DirectX 11 is chosen as the default renderer through the key constant defined by the
            // base game class.
            MyPerGameSettings.DefaultGraphicsRenderer = MySandboxGame.DirectX11RendererKey;
            // HUD and inventory screens are given as types, so the GUI layer builds the game's own
            // screens instead of the defaults.
            MyPerGameSettings.GUI.HUDScreen = typeof(MyGuiScreenHudMedieval);
            MyPerGameSettings.GUI.MultipleSpinningWheels = false;
            // The loading screen index range is set to 1 through 4.
            MyPerGameSettings.GUI.LoadingScreenIndexRange = new Vector2I(1, 4);
            MyPerGameSettings.GUI.InventoryScreen = typeof(MyInventoryScreen);
            // Five background video paths are supplied for the main menu, all relative to the
            // content folder.
            MyPerGameSettings.GUI.MainMenuBackgroundVideos = new string[5]
            {
                @"Videos\Background01_720p.wmv",
                @"Videos\Background02_720p.wmv",
                @"Videos\Background03_720p.wmv",
                @"Videos\Background04_720p.wmv",
                @"Videos\Background05_720p.wmv"
            };
            MyPerGameSettings.Destruction = true;
            MyPerGameSettings.ClientStateType = typeof(MyMedievalClientState);
            // The Steam constants hold community and store links; the workshop browse links filter
            // by the mod, world and blueprint tags.
            MySteamConstants.URL_GUIDE_DEFAULT = "http://steamcommunity.com/sharedfiles/filedetails/?id=394764730#ig_bottom";
            MySteamConstants.URL_BROWSE_WORKSHOP_MODS = "http://steamcommunity.com/workshop/browse/?appid=YOUR_APP_ID&requiredtags%5B%5D=mod";
            MySteamConstants.URL_BROWSE_WORKSHOP_WORLDS = "http://steamcommunity.com/workshop/browse/?appid=YOUR_APP_ID&requiredtags%5B%5D=world";
            MySteamConstants.URL_BROWSE_WORKSHOP_BLUEPRINTS = "http://steamcommunity.com/workshop/browse/?appid=YOUR_APP_ID&requiredtags%5B%5D=blueprint";
            MySteamConstants.URL_RECOMMEND_GAME = "http://store.steampowered.com/recommended/recommendgame/YOUR_APP_ID";
            // The client directory name is assigned first and then replaced below on a dedicated
            // server, so a dedicated server always ends with the dedicated name.
            MyPerGameSettings.SteamGameServerGameDir = @"Medieval Engineers";
            if (Game.IsDedicated)
            {
                MyPerGameSettings.SteamGameServerGameDir = @"Medieval Engineers Dedicated Server";
            }
            MyPerGameSettings.SteamGameServerProductName = @"Medieval Engineers";
            MyPerGameSettings.SteamGameServerDescription = @"Medieval Engineers";
            // The main menu track uses the "NoRandom" transition category and the "MusicMenu"
            // music category, resolved to string ids here.
            MyPerGameSettings.MainMenuTrack = new MyMusicTrack?(new MyMusicTrack
            {
                TransitionCategory = MyStringId.GetOrCompute("NoRandom"),
                MusicCategory = MyStringId.GetOrCompute("MusicMenu")
            });
            // Large grids and network characters use the default rigid body flag, and network
            // characters are put on collision layer 15.
            MyPerGameSettings.LargeGridRBFlag = RigidBodyFlag.RBF_DEFAULT;
            MyPerGameSettings.NetworkCharacterType = RigidBodyFlag.RBF_DEFAULT;
            MyPerGameSettings.NetworkCharacterCollisionLayer = 15;
            // Themed GUI colors are RGBA with alpha 232; the disabled mask scales every channel,
            // alpha included, by 0.7.
            MyGuiConstants.THEMED_GUI_LINE_COLOR = new Color(23, 10, 3, 232);
            MyGuiConstants.THEMED_GUI_BACKGROUND_COLOR = new Color(193, 132, 54, 232);
            MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER = new Vector4(0.7f, 0.7f, 0.7f, 0.7f);
            // Each checkbox state gets a single LeftTop piece of 57 by 54 pixels; normal and
            // highlight, checked and unchecked, each have their own texture file.
            MyGuiConstants.TEXTURE_CHECKBOX_DEFAULT_NORMAL_CHECKED.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(57f, 54f),
                Texture = @"Textures\GUI\Controls\checkbox_checked.dds"
            };
            MyGuiConstants.TEXTURE_CHECKBOX_DEFAULT_NORMAL_UNCHECKED.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(57f, 54f),
                Texture = @"Textures\GUI\Controls\checkbox_unchecked.dds"
            };
            MyGuiConstants.TEXTURE_CHECKBOX_DEFAULT_HIGHLIGHT_CHECKED.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(57f, 54f),
                Texture = @"Textures\GUI\Controls\checkbox_checked_highlight.dds"
            };
            MyGuiConstants.TEXTURE_CHECKBOX_DEFAULT_HIGHLIGHT_UNCHECKED.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(57f, 54f),
                Texture = @"Textures\GUI\Controls\checkbox_unchecked_highlight.dds"
            };
            // Combobox textures are built from three pieces, left 20, center 4 and right 51 pixels
            // wide, all 48 pixels tall, with a separate set for the highlighted state.
            MyGuiConstants.TEXTURE_COMBOBOX_NORMAL.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(20f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_left.dds"
            };
            MyGuiConstants.TEXTURE_COMBOBOX_NORMAL.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_center.dds"
            };
            MyGuiConstants.TEXTURE_COMBOBOX_NORMAL.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(51f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_right.dds"
            };
            MyGuiConstants.TEXTURE_COMBOBOX_HIGHLIGHT.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(20f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_highlight_left.dds"
            };
            MyGuiConstants.TEXTURE_COMBOBOX_HIGHLIGHT.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_highlight_center.dds"
            };
            MyGuiConstants.TEXTURE_COMBOBOX_HIGHLIGHT.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(51f, 48f),
                Texture = @"Textures\GUI\Controls\combobox_default_highlight_right.dds"
            };
            // The vertical scrollbar thumb is built from top, center and bottom pieces that are 48
            // pixels wide.
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB.CenterTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 25f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_top.png"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_center.png"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB.CenterBottom = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 25f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_bottom.png"
            };
            // RefreshSizeLimits is called only after all three thumb pieces are replaced, so the
            // limits it computes come from the new piece sizes.
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB.RefreshSizeLimits();
            // The highlighted thumb reuses the same three texture files and sizes as the normal
            // thumb.
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT.CenterTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 25f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_top.png"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_center.png"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT.CenterBottom = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 25f),
                Texture = @"Textures\GUI\Controls\scrollbar_v_bottom.png"
            };
            // The highlighted thumb's limits are refreshed separately, because it is its own
            // texture object.
            MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT.RefreshSizeLimits();
            // The vertical scrollbar background is a single 48 by 402 pixel center piece.
            MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(48f, 402f),
                Texture = @"Textures\GUI\Controls\scrollbar_background.dds"
            };
            // The horizontal thumb is built from left, center and right pieces of 39, 4 and 26
            // pixels, all 46 pixels tall, with a matching highlighted set below.
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(39f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_left.dds"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB.CenterTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_center.dds"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB.RightTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(26f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_right.dds"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB_HIGHLIGHT.LeftTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(39f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_left_highlight.dds"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB_HIGHLIGHT.CenterTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_center_highlight.dds"
            };
            MyGuiConstants.TEXTURE_SCROLLBAR_H_THUMB_HIGHLIGHT.RightTop = new MyGuiSizedTexture
            {
                SizePx = new Vector2(26f, 46f),
                Texture = @"Textures\GUI\Controls\scrollbar_h_thumb_right_highlight.dds"
            };
            // Slider thumbs are replaced as whole MyGuiHighlightTexture values holding normal and
            // highlight files and a 32 by 32 size, unlike the rails, whose pieces are set one at a
            // time.
            MyGuiConstants.TEXTURE_SLIDER_THUMB_DEFAULT = new MyGuiHighlightTexture
            {
                Normal = @"Textures\GUI\Controls\slider_thumb.dds",
                Highlight = @"Textures\GUI\Controls\slider_thumb_highlight.dds",
                SizePx = new Vector2(32f, 32f)
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_THUMB_DEFAULT = new MyGuiHighlightTexture
            {
                Normal = @"Textures\GUI\Controls\hue_slider_thumb.dds",
                Highlight = @"Textures\GUI\Controls\hue_slider_thumb_highlight.dds",
                SizePx = new Vector2(32f, 32f)
            };
            // Slider rails use 23-pixel ends and a 4-pixel center, all 55 pixels tall; the plain
            // and hue rails each have normal and highlight sets with their own files.
            MyGuiConstants.TEXTURE_SLIDER_RAIL.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_left.dds"
            };
            MyGuiConstants.TEXTURE_SLIDER_RAIL.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_center.dds"
            };
            MyGuiConstants.TEXTURE_SLIDER_RAIL.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_right.dds"
            };
            MyGuiConstants.TEXTURE_SLIDER_RAIL_HIGHLIGHT.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_left_highlight.dds"
            };
            MyGuiConstants.TEXTURE_SLIDER_RAIL_HIGHLIGHT.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_center_highlight.dds"
            };
            MyGuiConstants.TEXTURE_SLIDER_RAIL_HIGHLIGHT.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\slider_rail_right_highlight.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_left.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_center.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_right.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL_HIGHLIGHT.LeftCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_left_highlight.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL_HIGHLIGHT.Center = new MyGuiSizedTexture
            {
                SizePx = new Vector2(4f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_center_highlight.dds"
            };
            MyGuiConstants.TEXTURE_HUE_SLIDER_RAIL_HIGHLIGHT.RightCenter = new MyGuiSizedTexture
            {
                SizePx = new Vector2(23f, 55f),
                Texture = @"Textures\GUI\Controls\hue_slider_rail_right_highlight.dds"
            };
            // Inventory mass, voice chat with its logic type and player muting are enabled, and
            // animations stay on for dedicated servers.
            MyPerGameSettings.InventoryMass = true;
            MyPerGameSettings.VoiceChatEnabled = true;
            MyPerGameSettings.VoiceChatLogic = typeof(MyVoiceChatLogic);
            MyPerGameSettings.EnableMutePlayer = true;
            MyPerGameSettings.DisableAnimationsOnDS = false;
            // Characters feel twice the base gravity through this multiplier.
            MyPerGameSettings.CharacterGravityMultiplier = 2f;
            // Interface settings are loaded only on a client; InterfaceSettings has a private
            // setter and this is the only assignment, so on a dedicated server it stays null.
            if (!Game.IsDedicated)
            {
                InterfaceSettings = MyInterfaceSettingsLoader.LoadFromDefaultDirectory();
            }
            // The config may not exist yet when this runs, so the null check guards the write;
            // when present, rotation hints are forced off, matching ENABLE_ROTATION_HINTS above.
            if (MyMedievalGame.Config != null)
            {
                MyMedievalGame.Config.RotationHints = false;
            }
            // The main menu calls back into CreateMainMenu to build its screen and into
            // CheckResetSettings to decide whether stored settings must be reset.
            MyGuiScreenMainMenu.CreateNewMainMenuCallback = new MyGuiScreenMainMenu.CreateNewMainMenu(CreateMainMenu);
            MyGuiScreenMainMenu.CheckResetSettingsCallback = new MyGuiScreenMainMenu.CheckResetSettings(CheckResetSettings);
            // The game's own progress screen is put into use here, after the other GUI settings
            // are in place.
            MyMedievalProgressScreen.Use();
        }

        /// <summary>
        /// Initializes MyMedievalGame.
        /// </summary>
        protected override void Initialize()
        {
            // Registering this instance routes every MyMessageBox.Show call, including the one in
            // CheckResetSettings, to Show below.
            MyMessageBox.MessageBoxImplementation = this;
            // ToString() without a count gives all four parts in decimal, so this string differs
            // from VersionString, which prints the revision in hexadecimal.
            string text = ME_VERSION.ToString();
            // The loading start time is stored before base.Initialize, so the measured loading
            // time includes the base initialization.
            MyMedievalAnalytics.Instance.StoreLoadingStartTime();
            // The game analytics tracker is created and registered only on a client; a dedicated
            // server skips it.
            if (!Game.IsDedicated)
            {
                MyGameAnalytics item = MyGameAnalytics.GetOrCreateInstance(MyMedievalAnalytics.Instance.GetAccessToken("gameanalytics"), text);
                MyAnalyticsManager.Instance.RegisterAnalyticsTracker(item);
            }
            // The user id is added only when GDPRConsent is explicitly true; null or false both
            // leave the string empty.
            string empty = string.Empty;
            if (Config.GDPRConsent ?? false)
            {
                empty = MyGameService.UserId.ToString();
            }
            // This tracker is registered on clients and dedicated servers alike, with the final
            // build version string.
            MyOpickaAnalytics myOpickaAnalytics = new MyOpickaAnalytics(empty, MyFinalBuildConstants.GAME_VERSION_STRINGBUILDER.ToString());
            MyAnalyticsManager.Instance.RegisterAnalyticsTracker(myOpickaAnalytics);
            // Both trackers are registered before the base initialization runs.
            base.Initialize();

            // m_quicklaunch comes from the base class; when it is set, a session starts at once
            // instead of the main menu flow.
            if (m_quicklaunch)
            {
                // The medieval-specific settings type is created through the serializer and then
                // used as the base settings type.
                MyObjectBuilder_SessionSettings sessionSettings = (MyObjectBuilder_SessionSettings)MyObjectBuilderSerializer.CreateNewObject<MyObjectBuilder_MedievalSessionSettings>();
                // Quick launch uses survival mode with spectator enabled and the default scenario.
                sessionSettings.GameMode = MyGameModeEnum.Survival;
                sessionSettings.EnableSpectator = true;
                MyWorldGenerator.Args worldArgs = default(MyWorldGenerator.Args);
                worldArgs.Scenario = MyScenarioDefinition.Default;
                // The session is started under the name "Quick Launch" with empty strings for the
                // two following text arguments and null for the next two.
                MySession.Start("Quick Launch", "", "", sessionSettings, null, null, worldArgs);
                // Quick launch always reports this event, whether or not it is the first run.
                MyAnalyticsHelper.ReportEvent("first_launch_into_game", null);
            }
            else
            {
                // Without quick launch the menu event is reported only on the first run.
                if (Config.FirstTimeRun)
                {
                    MyAnalyticsHelper.ReportEvent("first_launch_into_menu", null);
                }
            }
        }

        /// <summary>
        /// Checks if the settings should be reset, for example on loading of incompatible save.
        /// </summary>
        private static void CheckResetSettings()
        {

            // A reset is never done on the first run; otherwise it happens when no game version is
            // stored or the stored one is older than the MechanicalBlocksAndPlayerSaving version.
            bool resetNeeded = false;
            if (!Config.FirstTimeRun)
            {
                resetNeeded = string.IsNullOrEmpty(Config.GameVersion);
                if (!resetNeeded)
                {
                    // System.Version compares part by part, so a stored "0.6.0" is older than any
                    // threshold of 0.7 or above; a string that does not parse as a version makes
                    // the constructor throw, and nothing here catches it.
                    resetNeeded = new System.Version(Config.GameVersion) < MyMedievalSessionCompatHelper.MechanicalBlocksAndPlayerSaving;
                }
            }
            // With no reset needed the method returns before touching the config, the shortcuts or
            // the message box.
            if (!resetNeeded)
            {
                return;
            }
            // The current mouse and joystick values are read back from the input system and
            // written into the config before it is saved, so they survive the reset.
            Config.ControlsMouseInvertX = MyInput.Static.GetMouseXInversion();
            Config.ControlsMouseInvertY = MyInput.Static.GetMouseYInversion();
            Config.ControlsMouseSensitivity = MyInput.Static.GetMouseSensitivity();
            Config.ControlsJoystickName = MyInput.Static.JoystickInstanceName;
            Config.ControlsJoystickSensitivity = MyInput.Static.GetJoystickSensitivity();
            Config.ControlsJoystickExponent = MyInput.Static.GetJoystickExponent();
            Config.ControlsJoystickDeadzone = MyInput.Static.GetJoystickDeadzone();
            // The config is saved before the shortcuts are reset, so the copied input values are
            // stored even if the shortcut reset fails.
            Config.Save();
            // Key shortcuts are cleared, refilled from the defaults and saved, in this order;
            // saving before loading the defaults would store an empty set.
            MyGameInput.Static.Shortcuts.ClearData();
            MyGameInput.Static.Shortcuts.LoadDefaultControls();
            MyGameInput.Static.Shortcuts.Save();
            // The notice is shown through the implementation registered in Initialize, with only
            // an OK button and no callback.
            MyMessageBox.Show(MyMedievalTexts.StartGame_Notification, MyMedievalTexts.StartGame_NotificationCaption, MyMessageBoxButtons.OK, MyMessageBoxIcon.Information, MyMessageBoxDefaultButton.Button1, null);
        }

        /// <summary>
        /// Creates the main menu screen.
        /// </summary>
        /// <param name="pauseGame">Pauses the game if true.</param>
        /// <returns>Main menu screen</returns>
        private static MyGuiScreenBase CreateMainMenu(bool pauseGame)
        {
            // The main menu is always the game's own screen; pauseGame is passed through
            // unchanged.
            return new MyMainMenuScreen(pauseGame);
        }

        /// <summary>
        /// Adds new simple department to the auto credits.
        /// </summary>
        /// <param name="departmentName">Name of the department.</param>
        /// <param name="persons">Names of the persons in the department.</param>
        /// <returns>The added department</returns>
        private static MyCreditsDepartment AddSimpleDepartment(string departmentName, params string[] persons)
        {
            // The single subdepartment has an empty name, so the persons appear directly under the
            // department header.
            MyCreditsSubDepartment subDepartment = new MyCreditsSubDepartment(string.Empty);
            subDepartment.Persons = new System.Collections.Generic.List<MyCreditsPerson>();
            // Persons are added in argument order; with no names the subdepartment holds an empty
            // list, and duplicate names are kept as given.
            foreach (string name in persons)
            {
                subDepartment.Persons.Add(new MyCreditsPerson(name));
            }
            MyCreditsDepartment creditsDepartment = new MyCreditsDepartment(departmentName);
            creditsDepartment.SubDepartments.Add(subDepartment);
            // As a side effect the department is appended to the global credits, and the same
            // object is returned to the caller.
            MyPerGameSettings.Credits.Departments.Add(creditsDepartment);
            return creditsDepartment;
        }

        /// <summary>
        /// Adds new full department to the auto credits.
        /// </summary>
        /// <param name="departmentName">Name of the department.</param>
        /// <param name="subDepartments">SubDepartments in the department</param>
        /// <returns>The added department</returns>
        private static MyCreditsDepartment AddFullDepartment(string departmentName, params MyCreditsSubDepartment[] subDepartments)
        {
            // The params array is copied into a new list, so the department does not keep a
            // reference to the caller's array.
            System.Collections.Generic.List<MyCreditsSubDepartment> subDepartmentList = new System.Collections.Generic.List<MyCreditsSubDepartment>();
            foreach (MyCreditsSubDepartment subDepartment in subDepartments)
            {
                subDepartmentList.Add(subDepartment);
            }
            // This overload takes the whole subdepartment list, unlike AddSimpleDepartment, which
            // adds its one subdepartment after construction.
            MyCreditsDepartment creditsDepartment = new MyCreditsDepartment(departmentName, subDepartmentList);
            MyPerGameSettings.Credits.Departments.Add(creditsDepartment);
            return creditsDepartment;
        }

        /// <summary>
        /// Creates new SubDepartment and fills it in.
        /// </summary>
        /// <param name="subDepartmentName">Name of the SubDepartment.</param>
        /// <param name="persons">Names of the persons in the SubDepartment.</param>
        /// <returns>The created SubDepartment</returns>
        private static MyCreditsSubDepartment NewSubDepartment(string subDepartmentName = "", params string[] persons)
        {
            // Because the name is an optional parameter placed before params, callers must pass a
            // name by position to supply any persons.
            MyCreditsSubDepartment subDepartment = new MyCreditsSubDepartment(subDepartmentName);
            subDepartment.Persons = new System.Collections.Generic.List<MyCreditsPerson>();
            foreach (string name in persons)
            {
                subDepartment.Persons.Add(new MyCreditsPerson(name));
            }
            // The subdepartment is not registered anywhere; it only reaches the credits when
            // passed to AddFullDepartment.
            return subDepartment;
        }

        /// <summary>
        /// Fills in the credits displayed in the main menu.
        /// </summary>
        private static void FillCredits()
        {
            // Departments are appended to the global credits in call order, and each header is
            // looked up through MyTexts, so headers use the language loaded when this runs.
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_ExecProducer), "PETER HOLM");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Director), "OLIVER \"STORMCREST\" BRANDT");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_AsstProducer), "HENRY CALLOW");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_LeadArt), "RAFAEL OKORO");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Programmers), "ANTON VELEK", "PAVEL DORNIK", "LUIS MARTEN", "VIKTOR SEDLAR", "ROMAN KVAS");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Artists), "OTTO BRESKA", "ANDRÉ VOLAN", "EMIL STRAKA", "IGOR VALDMANIS", "BRUNO KESSLER", "SIMON HARTLEY");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Designers), "RADEK \"QUILL\" MASEK", "ZDENEK \"BRAMBLE\" OSTRY", "ARTEM \"Ironvale\" SOKOLOV", "BORIS \"Hearthmoss\" KLIMA", "HUGO PETRAK");
            // The same person may appear in several departments; nothing removes duplicates.
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_CommunityAndPR), "ZDENEK \"BRAMBLE\" OSTRY", "NATHAN \"GREYWING\" COLE", "RYAN MERCER", "DIMITRI KALOS", "MARGOT LINDQVIST");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_QA), "ALOIS PEKAR", "ZDENEK \"BRAMBLE\" OSTRY", "IVO \"K7741\" SOVA", "BORIS \"Hearthmoss\" KLIMA", "LADISLAV HORAK", "ZUZANA BENESOVA", "OLDRICH KRPAL");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Thanks), "EDUARD SALEK", "RUI FONTES", "JIRI BARTAK", "VIT KOPRIVA", "OSKAR MLYNAR", "BLAHOSLAV RIHA", "KAMIL STRNAD", "PATRIK ZELENY", "VLADIMIR CERNY", "TADEUSZ KOWAL", "ROBERT HAJEK", "BOHUMIL \"DEEPTHOUGHT\" SLAMA", "DOMINIK VRBA", "LEOS FIALA", "SORIN MARCU", "MATYAS PROCHAZKA");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Sound), "JOSEF HRUBY");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Composer), "BEDRICH SMOLIK");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Music), "Vocals, Guitar: Halina \"Lina\" Borowska", "Violin: Lenka Svobodova", "Flute: Ivana Dvorska", "Additional sound engineering: Lucien Marchand");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Orchestra), "Orchestration: Lucien Marchand", "Sound Engineer: Karim Benali", "Musicians hired by the Symphonic Studio company, France");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_Consultants), "HYNEK VOBORIL");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_CommunityManagers), "DEREK \"Nightrook\" HALE", "MARC \"Mk4Fox\" LAVOIE", "SIMON HARTLEY", "GRANT FELLOWES", "Dr Quillon", "ERIK \"Vexlo\" NORDGREN", "SkyRunner", "SAM \"Wyvern\" TURNER", "FELIX WAGNER");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_ThanksAdditional), "BRICK3D_ELDER", "SOLSTICE", "Y_TOWER_ROB", "Piotr", "Rook", "Percival", "TLtheBold");
            // This is the only full department; it holds one named subdepartment per language,
            // here just German.
            AddFullDepartment(MyTexts.GetString(MyMedievalTexts.Credits_CommunityLocalizations), NewSubDepartment(MyTexts.GetString(MyMedievalTexts.Language_German), "MarkoStein", "ValdorKeep", "ashforge", "Tilbo"));
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_ExternalLibraries), "Pathfinding provided by: Recast & Detour", "Direct X Wrapper by: SharpDX");
            AddSimpleDepartment(MyTexts.GetString(MyMedievalTexts.Credits_MoreInformation), "www.castle-builder.example", "Like us on Facebook: www.facebook.com/MedievalEngineers", "Follow us on Twitter: twitter.com/MedievalEng");
            // Each notice pairs a logo texture and its scale with text lines, and is appended to
            // the credit notices after the departments.
            MyCreditsNotice engineNotice = new MyCreditsNotice();
            engineNotice.LogoTexture = "Textures\\Logo\\vrage_logo_2_0_white.dds";
            engineNotice.LogoScale = 0.8f;
            engineNotice.CreditNoticeLines.Add(new StringBuilder("Powered by VRAGE 2"));
            engineNotice.CreditNoticeLines.Add(new StringBuilder("Copyright © 2013-2018 KEEN LORMEZA LTD."));
            engineNotice.CreditNoticeLines.Add(new StringBuilder("Medieval Engineers® and VRAGE™ are trademarks of KEEN LORMEZA LTD."));
            engineNotice.CreditNoticeLines.Add(new StringBuilder("www.melnozo.com"));
            MyPerGameSettings.Credits.CreditNotices.Add(engineNotice);
            // The physics library notice uses a smaller logo scale of 0.65 against 0.8 for the
            // engine notice.
            MyCreditsNotice physicsNotice = new MyCreditsNotice();
            physicsNotice.LogoTexture = "Textures\\Logo\\havok.dds";
            physicsNotice.LogoScale = 0.65f;
            physicsNotice.CreditNoticeLines.Add(new StringBuilder("“Medieval Engineers” uses Havok®."));
            physicsNotice.CreditNoticeLines.Add(new StringBuilder("©Copyright 1999-2008 Havok.com, Inc (and its Licensors). All Rights Reserved."));
            physicsNotice.CreditNoticeLines.Add(new StringBuilder("See www.havok.com for details."));
            MyPerGameSettings.Credits.CreditNotices.Add(physicsNotice);
        }

        /// <summary>
        /// Returns true if the user is an Early Backer (has bought ME before the official release).
        /// </summary>
        /// <param name="steamId">ID of the requested user, for other people than us.</param>
        /// <returns>Whether the user is an Early Backer</returns>
        public static bool IsEarlyBacker(ulong steamId)
        {
            // On a dedicated server every player counts as an early backer without any service
            // lookup.
            if (Game.IsDedicated)
            {
                return true;
            }
            // When the game service is inactive or offline the answer is false, whatever the ID.
            if (!MyGameService.IsActive || !MyGameService.IsOnline)
            {
                return false;
            }
            // For any ID other than the local user the result is true without a lookup; only the
            // local user's earliest purchase time for the service's AppId is checked, and it must
            // be strictly below the threshold, so a time equal to it gives false.
            return MyGameService.UserId != steamId || MyGameService.GetEarliestPurchaseUnixTime(MyGameService.AppId) < 1476835200u;
        }

        /// <summary>
        /// Returns true if the user is pre-beta.
        /// </summary>
        /// <param name="steamId">ID of the checked player</param>
        /// <returns>Whether the user is pre-beta</returns>
        public static bool IsPreBeta(ulong steamId)
        {
            // The checks match IsEarlyBacker: true on a dedicated server, false when the service
            // is inactive or offline.
            if (Game.IsDedicated)
            {
                return true;
            }
            if (!MyGameService.IsActive || !MyGameService.IsOnline)
            {
                return false;
            }
            // Past those checks the result is true for every ID; steamId is not read.
            return true;
        }

        /// <summary>
        /// Returns true if the user owns a downloadable content with a particular App ID.
        /// </summary>
        /// <param name="appId">App id of the DLC being checked.</param>
        /// <returns>Whether the DLC is owned</returns>
        public static bool OwnsAppId(uint appId)
        {
            // A dedicated server is treated as owning every app ID.
            if (Game.IsDedicated)
            {
                return true;
            }
            // When the game service is inactive or offline ownership is reported as false, even
            // for installed content.
            if (!MyGameService.IsActive || !MyGameService.IsOnline)
            {
                return false;
            }
            // Ownership is answered by whether the DLC is installed, according to the game
            // service.
            return MyGameService.IsDlcInstalled(appId);
        }

        /// <summary>
        /// Creates a message box with the specified text, caption, buttons and arguments.
        /// </summary>
        /// <param name="text">String to show within the message box.</param>
        /// <param name="caption">Bar caption of the message box.</param>
        /// <param name="buttons">Buttons to include in the message box.</param>
        /// <param name="icon">Icon to display in the message box.</param>
        /// <param name="defaultButton">The default button for the message box.</param>
        /// <param name="resultCallback">Delegate method to be called when message box is closed.</param>
        /// <returns>Instance of the created message box.</returns>
        public MyMessageBox Show(string text, string caption, MyMessageBoxButtons buttons, MyMessageBoxIcon icon, MyMessageBoxDefaultButton defaultButton, ResultDelegate resultCallback)
        {
            // The message box is built as the game's own screen type, with the caller's buttons,
            // icon, default button and callback.
            MyMedievalMessageBox messageBox = new MyMedievalMessageBox(text, caption, buttons, icon, defaultButton, resultCallback);
            // The screen is added to the GUI stack right away, so it is shown before Show returns.
            MyGuiSandbox.AddScreen(messageBox);
            // The created box is returned so callers can keep a reference to it after it is shown.
            return messageBox;
        }
    }
}
