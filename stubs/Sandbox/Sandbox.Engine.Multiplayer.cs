// Stand-in for the engine's Sandbox.Engine.Multiplayer: network clients (only the local one), the multiplayer client session type, client state and message ids, and the lobby data a lobby carries (read from its keys), plain.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.GameServices;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;

namespace Sandbox.Engine.Multiplayer
{
    public enum MyP2PMessageEnum
    {
        Unreliable,
        UnreliableNoDelay,
        Reliable,
        ReliableWithBuffering,
    }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class MessageIdAttribute : Attribute
    {
        public readonly ushort MessageId;
        public readonly MyP2PMessageEnum SendType;

        public MessageIdAttribute(ushort messageId, MyP2PMessageEnum sendType) { MessageId = messageId; SendType = sendType; }
    }

    public class MyNetworkClient
    {
        public ulong SteamUserId { get; }
        public string DisplayName { get; }
        public EndpointId Endpoint => new EndpointId(SteamUserId);

        public MyNetworkClient(ulong steamId, string displayName)
        {
            SteamUserId = steamId;
            DisplayName = displayName;
        }

        public MyPlayer GetPlayer() => MyPlayers.Static?.GetPlayer(new MyPlayer.PlayerId(SteamUserId));
    }

    public class MyClientCollection
    {
        private MyNetworkClient m_local;

        /// <summary>
        /// This stub never raises either event, whereas the engine's collection raises them as
        /// clients join and leave.
        /// </summary>
        public event Action<ulong> ClientAdded;
        public event Action<ulong> ClientRemoved;

        public MyNetworkClient LocalClient
        {
            get
            {
                if (m_local == null || m_local.SteamUserId != Sync.MyId)
                    m_local = new MyNetworkClient(Sync.MyId, VRage.GameServices.MyGameService.UserName);
                return m_local;
            }
        }

        /// <summary>
        /// Always 1, because only the local client is known here, whereas the engine's collection
        /// counts every connected client.
        /// </summary>
        public int Count => 1;

        /// <summary>
        /// True only for the local user's id, so any other id finds no client in this stub.
        /// </summary>
        public bool HasClient(ulong steamId) => steamId == Sync.MyId;

        public bool TryGetClient(ulong steamId, out MyNetworkClient client)
        {
            client = HasClient(steamId) ? LocalClient : null;
            return client != null;
        }

        public bool TryGetClient(MyPlayer player, out MyNetworkClient client)
        {
            client = null;
            return player != null && TryGetClient(player.Id.SteamId, out client);
        }
    }

    public enum MyContextKind
    {
        None = 0,
        Inventory = 1,
        UseContainer = 2,
        Production = 3,
        Building = 4,
    }

    public abstract class MyClientState
    {
        public MyContextKind Context { get; protected set; }
        public MyEntity ContextEntity { get; protected set; }

        protected abstract void WriteInternal(BitStream stream, MyEntity controlledEntity);

        protected abstract void ReadInternal(BitStream stream, MyNetworkClient sender, MyEntity controlledEntity);
    }

    /// <summary>
    /// An empty subclass in this stub, with none of the engine's server-side multiplayer logic.
    /// </summary>
    public class MyMultiplayerServerBase : MyMultiplayerBase
    {
    }

    public interface IMyMultiplayerLobby
    {
        event MyLobbyDataUpdated OnLobbyDataUpdated;
    }

    // What a lobby tells about its game, kept as lobby data under these keys.
    public static class MyMultiplayerLobby
    {
        public const string HostNameTag = "host";
        public const string WorldNameTag = "world";
        public const string GameModeTag = "gameMode";
        public const string AppVersionTag = "appVersion";
        public const string DataHashTag = "dataHash";
        public const string ModCountTag = "mods";
        public const string ModItemTag = "mod";

        public static string GetLobbyHostName(IMyLobby lobby) => lobby.GetData(HostNameTag) ?? string.Empty;

        public static string GetLobbyWorldName(IMyLobby lobby) => lobby.GetData(WorldNameTag) ?? string.Empty;

        public static string GetDataHash(IMyLobby lobby) => lobby.GetData(DataHashTag) ?? string.Empty;

        public static MyGameModeEnum GetLobbyGameMode(IMyLobby lobby)
            => Enum.TryParse(lobby.GetData(GameModeTag), out MyGameModeEnum mode) ? mode : MyGameModeEnum.Creative;

        public static Version GetLobbyAppVersion(IMyLobby lobby) => Version.TryParse(lobby.GetData(AppVersionTag), out var version) ? version : null;

        public static int GetLobbyModCount(IMyLobby lobby) => int.TryParse(lobby.GetData(ModCountTag), out var count) ? count : 0;

        // Each mod as "id_name" under "mod0".."modN-1".
        public static List<SerializableModReference> GetLobbyMods(IMyLobby lobby)
        {
            var mods = new List<SerializableModReference>();
            for (int i = 0; i < GetLobbyModCount(lobby); i++)
            {
                var value = lobby.GetData(ModItemTag + i);
                if (string.IsNullOrEmpty(value))
                    continue;
                var separator = value.IndexOf('_');
                ulong.TryParse(separator < 0 ? value : value.Substring(0, separator), out var id);
                mods.Add(new SerializableModReference(separator < 0 ? string.Empty : value.Substring(separator + 1), id));
            }
            return mods;
        }
    }

    /// <summary>
    /// An empty subclass in this stub, with none of the engine's client-side multiplayer logic.
    /// </summary>
    public class MyMultiplayerClient : MyMultiplayerBase
    {
    }
}
