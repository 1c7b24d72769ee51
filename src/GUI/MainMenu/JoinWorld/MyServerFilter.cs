/*
 * Holds one set of server-browser criteria and tests a MyServerItem against them, rejecting the
 * item at the first criterion it fails. Game mode and host type are flag enums in which None or
 * Any means "don't filter". The four booleans turn on extra checks for version, data hash, server
 * group and mods.
 */
#region Using

using System;
using VRage.GameServices;
using VRage;
using Sandbox.Game;
using Medieval.GUI.MainMenu.JoinWorld;
using Sandbox.Engine.Utils;
using VRage.Utils;

#endregion

namespace Medieval.GUI.MainMenu.JoinWorld
{
    class MyServerFilter
    {
        [Flags]
        public enum GameMode
        {
            None                = 0,
            Survival            = 1,
            Creative            = 2,
            Any                 = Survival | Creative
        }

        [Flags]
        public enum ServerType
        {
            None                = 0,
            DedicatedServer     = 1,
            ClientHosted        = 2,
            Favourite           = 4,
            History             = 8,
            Friends             = 16,
            LAN                 = 32,
            /// <summary>
            /// Remote is every host type except LAN, and Any includes LAN as well.
            /// </summary>
            Remote              = DedicatedServer | ClientHosted | Favourite | History | Friends,
            Any                 = DedicatedServer | ClientHosted | Favourite | History | Friends | LAN,
        }

        public bool VersionMatches;
        public bool GameDataMatches;
        public bool IsInServerGroup;
        public bool VanillaServer;

        public string FilterName { get; private set; }
        public string FilterTooltip { get; private set; }

        public GameMode ServerGameMode = GameMode.Any;
        public ServerType ServerHostType = ServerType.Any;

        /// <summary>
        /// A single shared instance named "Empty" with default settings; its ToString gives "Empty
        /// [Any, Any]".
        /// </summary>
        public static MyServerFilter EmptyFilter = new MyServerFilter("Empty", string.Empty);

        public MyServerFilter(string filterName, string filterTooltip)
        {
            FilterName = filterName;
            FilterTooltip = filterTooltip;
        }

        /// <summary>
        /// Copies only the six criteria; FilterName and FilterTooltip keep their own values.
        /// </summary>
        public void CopyFilterSettings(MyServerFilter copyFilter)
        {
            ServerGameMode = copyFilter.ServerGameMode;
            ServerHostType = copyFilter.ServerHostType;
            VersionMatches = copyFilter.VersionMatches;
            GameDataMatches = copyFilter.GameDataMatches;
            IsInServerGroup = copyFilter.IsInServerGroup;
            VanillaServer = copyFilter.VanillaServer;
        }

        public bool MatchesGameMyServerItem(MyServerItem item)
        {
            // Entries reporting zero max players are always rejected, whatever the other settings
            // are.
            if (item.MaxPlayers == 0)
            {
                return false;
            }

            // Game mode must match exactly; for example, a Survival filter rejects an item whose
            // mode is Any.
            if (ServerGameMode != GameMode.None && ServerGameMode != GameMode.Any && ServerGameMode != item.GameMode)
            {
                return false;
            }

            // HasFlag needs every bit of the filter to be present in the item. Favourite (4)
            // accepts an item of type 5, while a multi-bit value such as Remote needs all five of
            // its bits set.
            if (ServerHostType != ServerType.None && ServerHostType != ServerType.Any && !item.ServerType.HasFlag(ServerHostType))
            {
                return false;
            }

            //Version  
            if (VersionMatches)
            {
                string gameVersion = item.GameVersion?.ToString();

                if (MyPerGameSettings.BasicGameInfo.GameVersion != item.GameVersion)
                {
                    return false;
                }
            }

            //Mods
            if (GameDataMatches)
            {
                string gameDataHash = item.DataHash;
                string localDataHash = "";

                // The data-hash comparison only runs while MyFakes.ENABLE_MP_DATA_HASHES is set.
                if(MyFakes.ENABLE_MP_DATA_HASHES && gameDataHash != localDataHash)
                {
                    return false;
                }
            }

            //Server Group
            if (item.Server != null && IsInServerGroup)
            {
                // Reads the group id from the server's "groupId" tag; items with a null Server
                // skip this check.
                ulong userGroup = item.Server.GetGameTagByPrefixUlong("groupId");

                if (!MyGameService.IsUserInGroup(userGroup))
                {
                    return false;
                }
            }

            //Vanilla
            if (VanillaServer && item.ModCount > 0)
            {
                // Any installed mod disqualifies the item when VanillaServer is set.
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            string text = FilterName + " [" + ServerGameMode + ", " + ServerHostType;
            if (VersionMatches) text += ", VersionMatch";
            if (GameDataMatches) text += ", GameDataMatches";
            if (IsInServerGroup) text += ", IsInServerGroup";
            if (VanillaServer) text += ", VanillaServer";
            return text + "]";
        }
    }
}
