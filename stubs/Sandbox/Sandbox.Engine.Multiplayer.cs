// Stand-in for the engine's Sandbox.Engine.Multiplayer: network clients (only the local one), client state and message ids, plain.
using System;
using System.Collections.Generic;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Game.Entity;
using VRage.Library.Collections;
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

        public int Count => 1;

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

    public class MyMultiplayerServerBase : MyMultiplayerBase
    {
    }
}
