// Stand-in for the engine's Sandbox.Game.Multiplayer: Sync (this machine is the server, its player the local client) and the message sync layer, whose messages to this machine are handled in place.
using System;
using System.Collections.Generic;
using Sandbox.Engine.Multiplayer;
using VRage.GameServices;

namespace Sandbox.Game.Multiplayer
{
    public static class Sync
    {
        public static bool IsServer => true;
        public static bool IsMultiplayerActive => false;
        public static ulong MyId => MyGameService.UserId;
        public static MyClientCollection Clients { get; } = new MyClientCollection();
    }

    public enum MyMessagePermissions
    {
        FromServer = 1,
        ToServer = 2,
        ToSelf = 4,
    }

    public enum MyTransportMessageEnum : byte
    {
        Request,
        Success,
        Failure,
    }

    public delegate void MessageCallback<TMsg>(ref TMsg message, MyNetworkClient sender) where TMsg : struct;

    public class MySyncLayer
    {
        private static readonly Dictionary<(Type, MyTransportMessageEnum), Delegate> s_handlers = new Dictionary<(Type, MyTransportMessageEnum), Delegate>();

        public static void RegisterMessage<TMsg>(MessageCallback<TMsg> callback, MyMessagePermissions permissions, MyTransportMessageEnum type = MyTransportMessageEnum.Request) where TMsg : struct
        {
            lock (s_handlers)
                s_handlers[(typeof(TMsg), type)] = callback;
        }

        private static void Handle<TMsg>(ref TMsg message, MyTransportMessageEnum type) where TMsg : struct
        {
            Delegate handler;
            lock (s_handlers)
                s_handlers.TryGetValue((typeof(TMsg), type), out handler);
            (handler as MessageCallback<TMsg>)?.Invoke(ref message, Sync.Clients.LocalClient);
        }

        public void SendMessageToServer<TMsg>(ref TMsg message, MyTransportMessageEnum type = MyTransportMessageEnum.Request) where TMsg : struct
            => Handle(ref message, type);

        public void SendMessage<TMsg>(ref TMsg message, ulong clientId, MyTransportMessageEnum type = MyTransportMessageEnum.Request) where TMsg : struct
        {
            // A message for any other client is dropped in this stub, whereas the engine's layer
            // sends it over the network to that client.
            if (clientId == Sync.MyId)
                Handle(ref message, type);
        }

        /// <summary>
        /// Sends nothing in this stub, unlike the engine's layer, which sends the message to every
        /// client except the one given.
        /// </summary>
        public void SendMessageToAllButOne<TMsg>(ref TMsg message, ulong clientId, MyTransportMessageEnum type = MyTransportMessageEnum.Request) where TMsg : struct
        {
        }
    }
}
