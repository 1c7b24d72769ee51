// Stand-in for the engine's Sandbox.Game.GameSystems.Chat: the chat session component keeping received messages and chat commands, channels and senders; nothing is sent over a network.
using System;
using System.Collections.Generic;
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

    public delegate bool ChatCommandHandler(ulong sender, string message, MyChatCommandType handledAsType);

    [MySessionComponent(AlwaysOn = true)]
    public class MyChatSystem : MySessionComponent
    {
        public static readonly MyStringHash SystemChannel = MyStringHash.GetOrCompute("System");

        private readonly List<ReceivedMessage> m_received = new List<ReceivedMessage>();
        private readonly Dictionary<string, (ChatCommandHandler Handler, string Description, MyChatCommandType Type)> m_commands = new Dictionary<string, (ChatCommandHandler, string, MyChatCommandType)>(StringComparer.OrdinalIgnoreCase);

        public static MyChatSystem Static => VRage.Session.MySession.Static?.Components.Get<MyChatSystem>();

        public event Action<ReceivedMessage> OnMessageReceived;

        public IReadOnlyList<ReceivedMessage> ReceivedMessages => m_received;

        public void RegisterChatCommand(string command, ChatCommandHandler handler, string description, MyChatCommandType type, bool isAdminCommand = false)
            => m_commands[command] = (handler, description, type);

        public void UnregisterChatCommand(string command) => m_commands.Remove(command);

        // A message from the local player: a registered command runs here, any other text is received on the system channel.
        public void SendMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            var space = message.IndexOf(' ');
            var command = space < 0 ? message : message.Substring(0, space);
            if (m_commands.TryGetValue(command, out var entry) && entry.Handler(Sync.MyId, message, entry.Type))
                return;
            Receive(SystemChannel, Sync.MyId, message);
        }

        public void SendMessageToClient(ulong target, MyStringHash channel, ulong sender, string message)
        {
            if (target == Sync.MyId)
                Receive(channel, sender, message);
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
