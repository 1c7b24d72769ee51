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
        public uint AutoSaveInMinutes = 5;
        public bool LockStats;
        public bool PlayersNeedResearch = true;
        public string MessageOfTheDay = string.Empty;
    }
}
