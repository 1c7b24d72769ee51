// Stand-in for the engine's VRage.GameServices: the game service as an offline one that owns nothing, lists no servers or lobbies and finds no workshop items; only a test's own call may set otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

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
        LimitExceeded = 25,
    }

    public enum MyPublishedFileVisibility
    {
        Public,
        FriendsOnly,
        Private,
    }

    public enum WorkshopListType
    {
        Published,
        Subscribed,
        Favorites,
    }

    public enum MyModCompatibility
    {
        Unknown,
        Compatible,
        Obsolete,
        NotCompatible,
    }

    public delegate void ServerRulesResponse(Dictionary<string, string> rules);

    public delegate void MyLobbyDataUpdated(bool success, IMyLobby lobby, ulong memberOrLobby);

    public interface IMyLobby
    {
        ulong LobbyId { get; }
        ulong OwnerId { get; }
        MyLobbyType LobbyType { get; }
        int MemberCount { get; }
        int MemberLimit { get; }

        string GetData(string key);

        void RequestData();
    }

    public class MyGameServerItem
    {
        public ulong SteamID;
        public string Name;
        public string Map;
        public int Players;
        public int MaxPlayers;
        public int Ping;
        public IPEndPoint NetAdr;
        public List<string> GameTags = new List<string>();

        public string GetGameTagByPrefix(string prefix)
        {
            var tag = GameTags.FirstOrDefault(t => t.StartsWith(prefix, StringComparison.Ordinal));
            return tag == null ? string.Empty : tag.Substring(prefix.Length);
        }

        public ulong GetGameTagByPrefixUlong(string prefix) => ulong.TryParse(GetGameTagByPrefix(prefix), out var value) ? value : 0;
    }

    public static class IPAddressExtensions
    {
        public static uint ToIPv4NetworkOrder(this IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes.Length == 4 ? (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) : 0;
        }
    }

    public static class MyGameService
    {
        private static readonly HashSet<uint> s_dlcs = new HashSet<uint>();

        // What a test may put into the service: servers and lobbies it then lists.
        public static readonly List<MyGameServerItem> Servers = new List<MyGameServerItem>();
        public static readonly List<IMyLobby> PublicLobbies = new List<IMyLobby>();
        public static readonly List<IMyLobby> FriendLobbies = new List<IMyLobby>();
        public static readonly List<MyWorkshopItem> WorkshopItems = new List<MyWorkshopItem>();

        public static event EventHandler<int> OnDedicatedServerListResponded;
        public static event EventHandler<int> OnFavoritesServerListResponded;
        public static event EventHandler<int> OnFriendsServerListResponded;
        public static event EventHandler<int> OnHistoryServerListResponded;
        public static event EventHandler<int> OnLANServerListResponded;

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

        /// <summary>
        /// Always answers false here, whatever the group; the engine's service checks whether the
        /// current user belongs to that group.
        /// </summary>
        public static bool IsUserInGroup(ulong groupId) => false;

        public static string GetPersonaName(ulong userId) => userId == UserId ? UserName : string.Empty;

        public static int GetChatMaxMessageSize() => 200;

        public static void OpenOverlayUrl(string url) { }

        public static void OpenInviteOverlay() { }

        private static void Respond(EventHandler<int> handler)
        {
            for (int i = 0; i < Servers.Count; i++)
                handler?.Invoke(null, i);
        }

        /// <summary>
        /// The filter string is ignored, and every server in Servers is reported at once, one event
        /// per list index, so handlers see indexes 0 to Servers.Count - 1; the engine's service
        /// applies the filter and answers as servers respond.
        /// </summary>
        public static void RequestInternetServerList(string filterOps) => Respond(OnDedicatedServerListResponded);
        public static void RequestFavoritesServerList(string filterOps) => Respond(OnFavoritesServerListResponded);
        public static void RequestFriendsServerList(string filterOps) => Respond(OnFriendsServerListResponded);
        public static void RequestHistoryServerList(string filterOps) => Respond(OnHistoryServerListResponded);
        public static void RequestLANServerList() => Respond(OnLANServerListResponded);

        public static void CancelInternetServersRequest() { }
        public static void CancelFavoritesServersRequest() { }
        public static void CancelFriendsServersRequest() { }
        public static void CancelHistoryServersRequest() { }
        public static void CancelLANServersRequest() { }

        public static MyGameServerItem GetDedicatedServerDetails(int server) => Servers[server];
        public static MyGameServerItem GetFavoritesServerDetails(int server) => Servers[server];
        public static MyGameServerItem GetFriendsServerDetails(int server) => Servers[server];
        public static MyGameServerItem GetHistoryServerDetails(int server) => Servers[server];
        public static MyGameServerItem GetLANServerDetails(int server) => Servers[server];

        /// <summary>
        /// Always calls failedAction here and never completedAction; the engine's service asks the
        /// server at that address for its rules.
        /// </summary>
        public static void GetServerRules(uint ip, ushort port, ServerRulesResponse completedAction, Action failedAction) => failedAction?.Invoke();

        /// <summary>
        /// Nothing is stored here, so no server is added to or removed from any favorites list; the
        /// engine's service keeps that list.
        /// </summary>
        public static void AddFavoriteGame(uint ip, ushort connPort, ushort queryPort) { }

        public static void RemoveFavoriteGame(uint ip, ushort connPort, ushort queryPort) { }

        // The lobby list is known at once: the lobbies a test added, none otherwise.
        public static void RequestLobbyList(Action<bool> completed) => completed?.Invoke(true);

        public static void AddPublicLobbies(List<IMyLobby> lobbies) => lobbies.AddRange(PublicLobbies);

        public static void AddFriendLobbies(List<IMyLobby> lobbies) => lobbies.AddRange(FriendLobbies);

        public static MyWorkshopQuery CreateWorkshopQuery() => new MyWorkshopQuery();
    }

    // A workshop query answered at once from the items a test added to the service (none otherwise).
    public class MyWorkshopQuery
    {
        public List<ulong> ItemIds;
        public List<string> RequiredTags;
        public uint CacheExpirationTime;
        public bool ReturnLongDescription;
        public ulong UserId;
        public WorkshopListType ListType;
        public List<MyWorkshopItem> Items { get; } = new List<MyWorkshopItem>();

        public event Action<MyWorkshopQuery, MyGameServiceCallResult> QueryPageCompleted;
        public event Action<MyWorkshopQuery, MyGameServiceCallResult> QueryCompleted;

        public void Run()
        {
            Items.Clear();
            Items.AddRange(MyGameService.WorkshopItems.Where(i => (ItemIds == null || ItemIds.Contains(i.Id))
                && (RequiredTags == null || RequiredTags.All(t => i.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)))));
            var result = MyGameService.IsOnline ? MyGameServiceCallResult.OK : MyGameServiceCallResult.NoConnection;
            if (Items.Count > 0)
                QueryPageCompleted?.Invoke(this, result);
            QueryCompleted?.Invoke(this, result);
        }
    }

    public class ModMetadataFile
    {
        public string ModId;
        public ulong? WorkshopId;
        public ulong? OwnerId;
        public string MaxGameVersion;
        public List<string> Tags;
    }

    public class MyModMetadata : ModMetadataFile
    {
        public MyModMetadata() { }

        public MyModMetadata(Version maxGameVersion) { MaxGameVersion = maxGameVersion; }

        public List<ulong> Dependencies = new List<ulong>();

        [XmlIgnore]
        public new Version MaxGameVersion
        {
            get => Version.TryParse(base.MaxGameVersion, out var version) ? version : null;
            set => base.MaxGameVersion = value?.ToString();
        }
    }

    // The metadata.mod file of a mod or blueprint folder, as XML.
    public static class MyModMetadataLoader
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ModMetadataFile), new XmlRootAttribute("ModMetadata"));

        public static ModMetadataFile Load(string path, bool silent = false)
        {
            if (!File.Exists(path))
                return null;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var file = (ModMetadataFile)Serializer.Deserialize(stream);
                    return new MyModMetadata { ModId = file.ModId, WorkshopId = file.WorkshopId, OwnerId = file.OwnerId, Tags = file.Tags, MaxGameVersion = Version.TryParse(file.MaxGameVersion, out var v) ? v : null };
                }
            }
            catch (Exception) when (silent)
            {
                return null;
            }
        }

        public static void Save(string path, ModMetadataFile metadata)
        {
            var file = new ModMetadataFile { ModId = metadata.ModId, WorkshopId = metadata.WorkshopId, OwnerId = metadata.OwnerId, MaxGameVersion = metadata.MaxGameVersion, Tags = metadata.Tags };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, file);
        }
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
        public string Thumbnail { get; set; }
        public DateTime TimeUpdated { get; set; }
        public float Score { get; set; }
        public bool IsFavorite { get; private set; }
        public bool IsSubscribed { get; private set; }
        public List<ulong> Dependencies { get; } = new List<ulong>();
        public MyModMetadata Metadata { get; set; }

        public static readonly IComparer<MyWorkshopItem> NameComparer = Comparer<MyWorkshopItem>.Create((a, b) => string.Compare(a?.Title, b?.Title, StringComparison.CurrentCultureIgnoreCase));

        public event Action<MyGameServiceCallResult, ulong> ItemDownloaded;

        // Offline: nothing is downloaded; a folder that is already there counts as downloaded.
        public void Download()
            => ItemDownloaded?.Invoke(!string.IsNullOrEmpty(Folder) && Directory.Exists(Folder) ? MyGameServiceCallResult.OK : MyGameServiceCallResult.NoConnection, Id);

        public void AddToFavorites() => IsFavorite = true;
        public void RemoveFromFavorites() => IsFavorite = false;
        public void Subscribe() => IsSubscribed = true;
        public void Unsubscribe() => IsSubscribed = false;
    }
}
