// Stand-in for the engine's Sandbox.Game: the per-game settings the game sets at start, and the credits it fills.
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Audio;
using VRage.Components.Physics;
using VRageMath;

namespace Sandbox.Game
{
    public class MyBasicGameInfo
    {
        public Version GameVersion;
        public string GameName;
        public string GameNameSafe;
        public string ApplicationName;
        public string GameAcronym;
        public string MinimumRequirementsWeb;
        public string SplashScreenImage;
        public Type GameType;
    }

    public class MyGuiSettings
    {
        public Type HUDScreen;
        public Type InventoryScreen;
        public bool MultipleSpinningWheels = true;
        public Vector2I LoadingScreenIndexRange = new Vector2I(1, 1);
        public string[] MainMenuBackgroundVideos = Array.Empty<string>();
    }

    public class MyCreditsPerson
    {
        public readonly string Name;

        public MyCreditsPerson(string name) { Name = name; }
    }

    public class MyCreditsSubDepartment
    {
        public readonly string Header;
        public List<MyCreditsPerson> Persons = new List<MyCreditsPerson>();

        public MyCreditsSubDepartment(string header) { Header = header; }
    }

    public class MyCreditsDepartment
    {
        public readonly string Header;
        public readonly List<MyCreditsSubDepartment> SubDepartments;

        public MyCreditsDepartment(string header) : this(header, new List<MyCreditsSubDepartment>()) { }

        public MyCreditsDepartment(string header, List<MyCreditsSubDepartment> subDepartments)
        {
            Header = header;
            SubDepartments = subDepartments;
        }
    }

    public class MyCreditsNotice
    {
        public string LogoTexture;
        public float LogoScale = 1f;
        public readonly List<StringBuilder> CreditNoticeLines = new List<StringBuilder>();
    }

    public class MyCredits
    {
        public readonly List<MyCreditsDepartment> Departments = new List<MyCreditsDepartment>();
        public readonly List<MyCreditsNotice> CreditNotices = new List<MyCreditsNotice>();
    }

    public static class MyPerGameSettings
    {
        public static MyBasicGameInfo BasicGameInfo = new MyBasicGameInfo();
        public static MyGuiSettings GUI = new MyGuiSettings();
        public static MyCredits Credits = new MyCredits();

        public static string GameIcon;
        public static string GameWebUrl;
        public static string LocalizationWebUrl;
        public static string ChangeLogUrl;
        public static string BugReportUrl;
        public static string GameModAssembly;
        public static string GameModObjBuildersAssembly;
        public static int LoadingScreenQuoteCount;
        public static string DefaultGraphicsRenderer;
        public static string SteamGameServerGameDir;
        public static string SteamGameServerProductName;
        public static string SteamGameServerDescription;
        public static MyMusicTrack? MainMenuTrack;

        public static bool EnableAi;
        public static bool EnablePathfinding;
        public static Type BotFactoryType;
        public static Type CompatHelperType = typeof(Sandbox.Game.World.MySessionCompatHelper);
        public static Type ClientStateType;
        public static Type VoiceChatLogic;
        public static bool VoiceChatEnabled;
        public static bool EnableMutePlayer;
        public static bool DisableAnimationsOnDS;
        public static bool InventoryMass;
        public static bool Destruction;
        public static bool EnableCollisionSparksEffect;
        public static bool PhysicsNoCollisionLayerWithDefault;
        public static float DefaultLinearDamping;
        public static float DefaultAngularDamping;
        public static float CharacterGravityMultiplier = 1f;
        public static RigidBodyFlag LargeGridRBFlag;
        public static RigidBodyFlag NetworkCharacterType;
        public static int NetworkCharacterCollisionLayer;
    }
}
