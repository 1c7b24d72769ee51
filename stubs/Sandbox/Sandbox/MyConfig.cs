// Stand-in for the engine's Sandbox: MyConfig, the player's settings, saved to and loaded from an XML file in the user data folder (a saved config is no first run's and carries the game's version); the input takes its controls' settings.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Game.GUI;
using VRage;
using VRage.FileSystem;
using VRageMath;

namespace Sandbox
{
    public class MyConfig
    {
        public enum LowMemSwitch
        {
            AskSwitch,
            AlreadySwitched,
            DoNotSwitch,
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MyConfig));

        private string m_fileName = "config.xml";

        public MyConfig() { }

        public MyConfig(string fileName) { m_fileName = fileName; }

        [XmlIgnore]
        public string FilePath => Path.Combine(MyFileSystem.UserDataPath ?? "", m_fileName);

        [XmlIgnore]
        public int SaveCount { get; private set; }

        public bool FirstTimeRun = true;
        public string GameVersion;
        [XmlIgnore]
        public System.Version LastCheckedVersion;
        public string LastChecked
        {
            get => LastCheckedVersion?.ToString();
            set => LastCheckedVersion = value == null ? null : new System.Version(value);
        }
        public MyLanguagesEnum Language;
        public int WorkerThreads = 1;
        public bool CompressSaveGames = true;
        public bool ShowCrosshair = true;
        public CrosshairVisibilityFlags CrosshairVisibility = CrosshairVisibilityFlags.IconsAndText;
        public TutorialSetting Tutorial = TutorialSetting.Once;
        public bool ShowPlayerNamesOnHud = true;
        public bool ReleasingAltResetsCamera = true;
        public bool RotationHints = true;
        public bool? GDPRConsent;
        public bool GDPRConsentSent;
        public bool EnableDiscord = true;
        public LowMemSwitch LowMemSwitchToLow;
        public bool CaptureMouse = true;
        public float GameVolume = 1f;
        public float MusicVolume = 1f;
        public float VoiceChatVolume = 1f;
        public bool EnableVoiceChat = true;
        public bool EnableAdvancedAudio;
        public bool EnableMuteWhenNotInFocus;
        public float ControlsMouseSensitivity = 1f;
        public bool ControlsMouseInvertX;
        public bool ControlsMouseInvertY;
        public string ControlsJoystickName;
        public float ControlsJoystickSensitivity = 1f;
        public float ControlsJoystickExponent = 1f;
        public float ControlsJoystickDeadzone;
        public float UIOpacity = 1f;
        public float UIBkOpacity = 1f;
        public Vector2 UIChatSize;
        public Vector2 UIChatPosition;
        public HashSet<ulong> MutedPlayers = new HashSet<ulong>();
        public bool LowQuality;
        public MyGraphicsSettings? GraphicsSettings;
        public MyRenderDeviceSettings? DeviceSettings;

        public void SetToLowQuality() => LowQuality = true;

        // The input takes the controls' settings from the config: at the game's start and whenever they are saved.
        internal void SetInputControls()
        {
            var input = VRage.Input.MyInput.Static;
            input.MouseSensitivity = ControlsMouseSensitivity;
            input.MouseXInversion = ControlsMouseInvertX;
            input.MouseYInversion = ControlsMouseInvertY;
            input.JoystickInstanceName = ControlsJoystickName;
            input.JoystickSensitivity = ControlsJoystickSensitivity;
            input.JoystickExponent = ControlsJoystickExponent;
            input.JoystickDeadzone = ControlsJoystickDeadzone;
        }

        // A saved config is past the first run and was saved by this version of the game.
        public void Save()
        {
            FirstTimeRun = false;
            GameVersion = VRage.Game.MyFinalBuildConstants.GAME_VERSION.ToString();
            var path = FilePath;
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, this);
            SaveCount++;
            SetInputControls();
        }

        public bool Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return false;
            MyConfig loaded;
            using (var stream = File.OpenRead(path))
                loaded = (MyConfig)Serializer.Deserialize(stream);
            foreach (var field in typeof(MyConfig).GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(this, field.GetValue(loaded));
            return true;
        }
    }
}
