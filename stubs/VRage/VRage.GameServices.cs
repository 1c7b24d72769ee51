// Stand-in for the engine's VRage.GameServices: the game service as an offline one that owns nothing; only a test's own call may set otherwise.
using System;
using System.Collections.Generic;

namespace VRage.GameServices
{
    public enum MyChatMemberStateChangeEnum
    {
        Entered = 1,
        Left = 2,
        Disconnected = 4,
        Kicked = 8,
        Banned = 16,
    }

    public enum MyLobbyType
    {
        Private,
        FriendsOnly,
        Public,
        Invisible,
    }

    public enum MyGameServiceCallResult
    {
        OK = 1,
        Fail = 2,
        NoConnection = 3,
        AccessDenied = 15,
        Timeout = 16,
    }

    public enum MyPublishedFileVisibility
    {
        Public,
        FriendsOnly,
        Private,
    }

    public static class MyGameService
    {
        private static readonly HashSet<uint> s_dlcs = new HashSet<uint>();

        public static uint AppId { get; set; }
        public static bool IsActive { get; set; }
        public static bool IsOnline { get; set; }
        public static ulong UserId { get; set; } = 1;
        public static string UserName { get; set; } = "Player";
        public static string BranchName { get; set; } = string.Empty;
        public static uint EarliestPurchaseUnixTime { get; set; } = uint.MaxValue;

        public static void SetDlcInstalled(uint appId, bool installed)
        {
            if (installed)
                s_dlcs.Add(appId);
            else
                s_dlcs.Remove(appId);
        }

        public static bool IsDlcInstalled(uint appId) => s_dlcs.Contains(appId);

        public static uint GetEarliestPurchaseUnixTime(uint appId) => EarliestPurchaseUnixTime;

        public static bool IsUserInGroup(ulong groupId) => false;

        public static string GetPersonaName(ulong userId) => userId == UserId ? UserName : string.Empty;

        public static int GetChatMaxMessageSize() => 200;

        public static void OpenOverlayUrl(string url) { }

        public static void OpenInviteOverlay() { }
    }

    public class MyWorkshopItem
    {
        public ulong Id { get; set; }
        public ulong OwnerId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Folder { get; set; }
        public ulong Size { get; set; }
        public List<string> Tags { get; } = new List<string>();
        public MyPublishedFileVisibility Visibility { get; set; }
    }
}
