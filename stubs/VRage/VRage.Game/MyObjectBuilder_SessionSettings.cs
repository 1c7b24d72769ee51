// Stand-in for the engine's VRage.Game: the session settings builder and its enums.
using VRage.Library.Utils;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public enum MyOnlineModeEnum
    {
        OFFLINE,
        PUBLIC,
        FRIENDS,
        PRIVATE,
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_SessionSettings : MyObjectBuilder_Base
    {
        public MyGameModeEnum GameMode = MyGameModeEnum.Creative;
        public MyOnlineModeEnum OnlineMode = MyOnlineModeEnum.OFFLINE;
        public short MaxPlayers = 4;
        public bool EnableSpectator;
        public bool EnableCopyPaste = true;
        public bool Enable3rdPersonView = true;
        public bool DestructibleBlocks = true;
        public bool EnableStructuralSimulation;
        public bool EnableSunRotation = true;
        public float SunRotationIntervalMinutes = 120f;
        public uint AutoSaveInMinutes = 5;
        public short MaxBackupSaves = 5;
        public short MaxFloatingObjects = 56;
        public int MaxActiveFracturePieces = 50;
        public float InventorySizeMultiplier = 1f;
        public bool EnableHostileAI = true;
        public int MaximumBots = 32;
        public bool LockStats;
        public bool PlayersNeedResearch = true;
        public string MessageOfTheDay = string.Empty;
    }
}
