// Stand-in for the engine's Sandbox.Game.VoiceChat: mute requests, kept as the set of muted users (no voice is carried).
using System.Collections.Generic;

namespace Sandbox.Game.VoiceChat
{
    public static class MyVoiceChatSessionComponent
    {
        private static readonly HashSet<ulong> MutedUsers = new HashSet<ulong>();

        public static void MutePlayerRequest(ulong mutedUserId, bool mute)
        {
            if (mute)
                MutedUsers.Add(mutedUserId);
            else
                MutedUsers.Remove(mutedUserId);
        }
    }
}
