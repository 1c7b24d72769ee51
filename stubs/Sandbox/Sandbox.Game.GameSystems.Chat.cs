// Stand-in for the engine's Sandbox.Game.GameSystems.Chat: the chat session component keeping received messages and chat commands, channels made from their definitions with all players as users, and senders made from [MyChatSenderType]; a message keyed for a channel goes to its sender; messages for other players are kept, not sent over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Sandbox.Game.Players;
using VRage.GameServices;
using VRageMath;
using Sandbox.Game.Multiplayer;
using VRage.Game;
using VRage.Session;
using VRage.Utils;

namespace Sandbox.Game.GameSystems.Chat
{
    public enum MyChatCommandType
    {
        Public,
        Client,
        Server,
    }

    public class ReceivedMessage
    {
        public MyStringHash Channel;
        public ulong Sender;
        public string Message;
        public DateTime Timestamp;

        // Writes "[time] sender: message" through the given text writer (as a text control's AppendText).
        public void AddFormattedMessage(Func<StringBuilder, MyStringHash, float, Vector4, object> appendText, float textScale, Color color)
        {
            var name = Sender == 0 ? string.Empty : MyPlayers.Static?.GetPlayer(new MyPlayer.PlayerId(Sender))?.DisplayName ?? MyGameService.GetPersonaName(Sender);
            var text = new StringBuilder().Append('[').Append(Timestamp.ToString("HH:mm")).Append("] ");
            if (!string.IsNullOrEmpty(name))
                text.Append(name).Append(": ");
            text.Append(Message);
            appendText(text, MyStringHash.NullOrEmpty, textScale, color.ToVector4());
        }
    }

    public class MyChatChannel
    {
        public MyChatChannelDefinition Definition { get; set; }
        public HashSet<ulong> Users { get; } = new HashSet<ulong>();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyChatSenderTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;

        public MyChatSenderTypeAttribute(Type objectBuilderType) { ObjectBuilderType = objectBuilderType; }
    }

    public abstract class MyChatSender
    {
        public abstract void SendChat(MyChatChannel chatChannel, ulong sender, string message);

        protected void SendMessage(ulong target, MyStringHash channel, ulong sender, string message)
            => MyChatSystem.Static?.SendMessageToClient(target, channel, sender, message);
    }

    // The sender of a channel whose definition names none: every user of the channel receives.
    internal class MyBroadcastChatSender : MyChatSender
    {
        public override void SendChat(MyChatChannel chatChannel, ulong sender, string message)
        {
            foreach (var user in chatChannel.Users)
                SendMessage(user, chatChannel.Definition.Id.SubtypeId, sender, message);
        }
    }

    public delegate bool ChatCommandHandler(ulong sender, string message, MyChatCommandType handledAsType);

    [MySessionComponent(AlwaysOn = true)]
    public class MyChatSystem : MySessionComponent
    {
        public static readonly MyStringHash SystemChannel = MyStringHash.GetOrCompute("System");

        private readonly List<ReceivedMessage> m_received = new List<ReceivedMessage>();
        private readonly List<(ulong Target, ReceivedMessage Message)> m_sentToOthers = new List<(ulong, ReceivedMessage)>();
        private readonly List<(MyChatChannel Channel, MyChatSender Sender)> m_channels = new List<(MyChatChannel, MyChatSender)>();
        private readonly Dictionary<string, (ChatCommandHandler Handler, string Description, MyChatCommandType Type)> m_commands = new Dictionary<string, (ChatCommandHandler, string, MyChatCommandType)>(StringComparer.OrdinalIgnoreCase);

        public static MyChatSystem Static => VRage.Session.MySession.Static?.Components.Get<MyChatSystem>();

        public event Action<ReceivedMessage> OnMessageReceived;

        public IReadOnlyList<ReceivedMessage> ReceivedMessages => m_received;

        // Messages delivered to players other than the local one (what a server would send them).
        public IReadOnlyList<(ulong Target, ReceivedMessage Message)> SentToOtherPlayers => m_sentToOthers;

        public IEnumerable<MyChatChannel> Channels => m_channels.Select(c => c.Channel);

        // A channel for each channel definition, its sender made from the [MyChatSenderType] class of its sender definition's type; every player is a user.
        protected override void OnLoad()
        {
            base.OnLoad();
            var senderTypes = new Dictionary<Type, Type>();
            var engine = typeof(MyChatSender).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && (a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    if (!type.IsAbstract && typeof(MyChatSender).IsAssignableFrom(type) && type.GetCustomAttribute<MyChatSenderTypeAttribute>() is MyChatSenderTypeAttribute attribute)
                        senderTypes[attribute.ObjectBuilderType] = type;
            }
            foreach (var definition in MyDefinitionManager.GetOfType<MyChatChannelDefinition>())
            {
                var channel = new MyChatChannel { Definition = definition };
                var sender = !definition.Sender.TypeId.IsNull && senderTypes.TryGetValue(definition.Sender.TypeId, out var senderType)
                    ? (MyChatSender)Activator.CreateInstance(senderType) : new MyBroadcastChatSender();
                m_channels.Add((channel, sender));
            }
            foreach (var player in MyPlayers.Static.GetAllPlayers().Values)
                OnPlayerCreated(player);
            MyPlayers.Static.OnPlayerCreated += OnPlayerCreated;
            MyPlayers.Static.OnPlayerRemoved += OnPlayerRemoved;
        }

        protected override void OnUnload()
        {
            MyPlayers.Static.OnPlayerCreated -= OnPlayerCreated;
            MyPlayers.Static.OnPlayerRemoved -= OnPlayerRemoved;
            base.OnUnload();
        }

        private void OnPlayerCreated(MyPlayer player)
        {
            foreach (var (channel, _) in m_channels)
                channel.Users.Add(player.Id.SteamId);
        }

        private void OnPlayerRemoved(MyPlayer player)
        {
            foreach (var (channel, _) in m_channels)
                channel.Users.Remove(player.Id.SteamId);
        }

        public void RegisterChatCommand(string command, ChatCommandHandler handler, string description, MyChatCommandType type, bool isAdminCommand = false)
            => m_commands[command] = (handler, description, type);

        public void UnregisterChatCommand(string command) => m_commands.Remove(command);

        // A message from the local player: a registered command runs here, a message starting with a channel's key goes (without the key)
        // to that channel's sender, any other text is received on the system channel.
        public void SendMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            var space = message.IndexOf(' ');
            var command = space < 0 ? message : message.Substring(0, space);
            if (m_commands.TryGetValue(command, out var entry) && entry.Handler(Sync.MyId, message, entry.Type))
                return;
            foreach (var (channel, sender) in m_channels)
            {
                if (channel.Definition.Keys.Contains(command, StringComparer.OrdinalIgnoreCase))
                {
                    if (space >= 0 && channel.Definition.AllowInput)
                        sender.SendChat(channel, Sync.MyId, message.Substring(space + 1));
                    return;
                }
            }
            Receive(SystemChannel, Sync.MyId, message);
        }

        public void SendMessageToClient(ulong target, MyStringHash channel, ulong sender, string message)
        {
            if (target == Sync.MyId)
                Receive(channel, sender, message);
            else
                m_sentToOthers.Add((target, new ReceivedMessage { Channel = channel, Sender = sender, Message = message, Timestamp = DateTime.Now }));
        }

        public void BroadcastMessage(MyStringHash channel, long sender, string message) => Receive(channel, (ulong)sender, message);

        public void BroadcastMessage(MyStringHash channel, ulong sender, string message) => Receive(channel, sender, message);

        private void Receive(MyStringHash channel, ulong sender, string message)
        {
            var received = new ReceivedMessage { Channel = channel, Sender = sender, Message = message, Timestamp = DateTime.Now };
            m_received.Add(received);
            OnMessageReceived?.Invoke(received);
        }
    }
}
