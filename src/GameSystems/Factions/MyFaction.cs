/*
 * Holds one faction's roster, ordered rank list, applicant set and descriptive text, and runs the
 * administrative actions on them in a client–server session. Each public action first checks the
 * caller on whichever side calls it. On a client whose checks pass, the action forwards the
 * request through a matching _Server event and returns Pending. The server then resolves the
 * sender's identity, reruns the same method, applies the change and broadcasts the outcome through
 * a matching _Client event, which updates each client's copy. Static events report outcomes to
 * local listeners, and object-builder methods convert the faction to and from its saved forms,
 * including a legacy one.
 */
using ObjectBuilders.GameSystems;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.GameSystems.Factions;
using VRage;
using VRage.Network;
using VRage.Utils;


namespace Medieval.GameSystems.Factions
{
    /// <summary>
    /// Members are keyed by identity id and mapped to an index into this faction's own rank list.
    /// Index 0 is the top rank and the last index is the default rank given to new members, so a
    /// lower index means more authority in every rank comparison below. The static events are
    /// shared by all factions, so a handler learns which faction changed from its first argument.
    /// </summary>
    [StaticEventOwner]
    public class MyFaction
    {
        // Faction descriptor info:
        public long FactionId { get; private set; }
        public string FactionTag { get; private set; }
        public string FactionName { get; private set; }

        // The public info section:
        public string PublicInformation { get; private set; }

        // The private info section:
        public string PrivateInformation { get; private set; }

        // Whether the faction is currently accepting members and if it is, is it accepting 'batch accepting' of new members:
        public bool AcceptsMembers { get; private set; }
        public bool AutoAcceptMembers { get; private set; }

        /// <summary>
        /// A title paired with a permission flag set. Rank positions are found with IndexOf on the
        /// rank list, and this class does not override equality, so ranks are matched by reference.
        /// </summary>
        public class Rank
        {
            /// <summary>
            /// These three shared instances fill the default rank list of every faction built by
            /// the constructor, so changing their properties would change all those factions
            /// together. EditRank replaces list entries with new Rank objects rather than editing
            /// these.
            /// </summary>
            public static Rank Founder = new Rank("Master", FactionPermission.DefaultPermissions_Full);
            public static Rank Leader = new Rank("Officer", FactionPermission.DefaultPermissions_Leader);
            public static Rank Member = new Rank("Member", FactionPermission.None);

            public string Title { get; set; }
            public FactionPermission Permissions { get; set; }

            /// <summary>
            /// Used when loading from an object builder; title and permissions are assigned right
            /// after construction.
            /// </summary>
            public Rank() { }
            public Rank(string title, FactionPermission permissions)
            {
                Title = title;
                Permissions = permissions;
            }

            /// <summary>
            /// True only when every flag in the argument is set. For example, with Permissions A|B,
            /// asking for A gives true and asking for A|C gives false; asking for None always gives
            /// true.
            /// </summary>
            public bool HasPermission(FactionPermission permission)
            {
                return (Permissions & permission) == permission;
            }

            public override string ToString()
            {
                return Title + ": " + Permissions.ToString();
            }
        }

        /// <summary>
        /// A rank's position in this list is the index stored in Members. Index 0 is the founder
        /// rank, and the last entry is the default member rank, which AddRank keeps last and
        /// RemoveRank refuses to delete.
        /// </summary>
        public IReadOnlyList<Rank> Ranks { get { return m_ranks; } }

        /// <summary>
        /// Maps each member's identity id to their rank index. Outside callers get read-only views;
        /// the dictionary and set are only changed inside this class.
        /// </summary>
        public IReadOnlyDictionary<long, int> Members { get { return m_members; } }
        public IReadOnlyCollection<long> Applicants { get { return m_applicants; } }

        /// <summary>
        /// CreateFactionFromOB sets this from the faction definition found by tag. It has an
        /// internal setter, so other code in the assembly can assign it as well.
        /// </summary>
        public MyStringHash DefaultRelationship { get; internal set; }

        /// <summary>
        /// Scans members for the first one holding rank index 0 and returns that id, or -1 when no
        /// member holds it. If several members hold index 0, dictionary order decides which one is
        /// returned. The scan is linear, and LeaveFaction and SetMemberRank rerun it on every call.
        /// </summary>
        public long FactionLeaderId
        {
            get
            {
                foreach (var itr in m_members)
                {
                    //0 = Leader
                    if (itr.Value == 0) return itr.Key;
                }
                return -1;
            }
        }



        // List constructors:
        private List<Rank> m_ranks = new List<Rank>(new[] { Rank.Founder, Rank.Leader, Rank.Member });
        /// <summary>
        /// Identity id to rank index. IsMember, GetMemberRank and every permission check read this
        /// map.
        /// </summary>
        private Dictionary<long, int> m_members = new Dictionary<long, int>();
        /// <summary>
        /// Identity ids with a pending application. It is a set, so adding an id that is already
        /// there changes nothing.
        /// </summary>
        private HashSet<long> m_applicants = new HashSet<long>();

        // Standard constructor:
        public MyFaction(long id, long creatorId, string tag, string name)
        {
            FactionId = id;
            FactionTag = tag;
            FactionName = name;
            // The creator starts at rank 0, so a new faction has exactly one member, holding the
            // top rank. The dictionary is empty at this point, so Add cannot hit a duplicate key.
            m_members.Add(creatorId, 0);
        }

        /// <summary>
        /// Raised when a descriptive field changes; handlers receive the affected faction.
        /// </summary>
        public static event FactionDataChangedDelegate OnFactionDataChanged = null;

        /// <summary>
        /// Rebuilds a faction from the current save format. The founder is the first saved member
        /// with rank index 0. Without such a member the method returns null, as it does for a null
        /// builder.
        /// </summary>
        public static MyFaction CreateFactionFromOB(global::ObjectBuilders.GameSystems.MyObjectBuilder_FactionManager.Faction factionOb)
        {
            if (factionOb == null)
                return null;

            // The faction founder might not be included in the members list, so look for it explicitly:
            var founderMember = factionOb.Members.Find(x => x.RankIndex == 0);
            if (founderMember == null)
                return null;

            // The constructor seeds the founder at rank 0, which is why the member loop below
            // skips the founder's id.
            MyFaction faction = new MyFaction(factionOb.Id, founderMember.PlayerId, factionOb.Tag, factionOb.Name);

            // A saved rank list replaces the three default ranks entirely, and saved order becomes
            // the rank indices. With an absent or empty list the defaults stay, and saved member
            // indices are then read against them. Saved permissions are cast straight from int to
            // the flag enum.
            if (factionOb.Ranks != null && factionOb.Ranks.Count > 0)
            {
                faction.m_ranks = new List<Rank>();
                foreach (var rankOb in factionOb.Ranks)
                {
                    Rank rank = new Rank();
                    rank.Title = rankOb.Title;
                    rank.Permissions = (FactionPermission)rankOb.Permissions;
                    faction.m_ranks.Add(rank);
                }
            }

            if (factionOb.Members != null && factionOb.Members.Count > 0)
            {
                foreach (var member in factionOb.Members)
                {
                    // Rank indices are copied as stored. The indexer overwrites instead of
                    // throwing, so if an id appears twice the last entry wins.
                    if (member.PlayerId != founderMember.PlayerId)
                        faction.m_members[member.PlayerId] = member.RankIndex;
                }
            }

            if (factionOb.Applicants != null && factionOb.Applicants.Count > 0)
            {
                foreach (var applicant in factionOb.Applicants)
                {
                    // The set ignores applicant ids that are repeated in the save.
                    faction.m_applicants.Add(applicant);
                }
            }

            faction.PublicInformation = factionOb.PublicInfo;
            faction.PrivateInformation = factionOb.PrivateInfo;
            faction.AcceptsMembers = factionOb.AcceptsMembers;
            faction.AutoAcceptMembers = factionOb.AutoAcceptMembers;

            // Let's just apply this here:
            var factionDef = MyFactionManager.GetFactionDefinitionByTag(factionOb.Tag);
            // The definition's relationship is applied only when it is set. A definition without
            // one leaves DefaultRelationship at its default value.
            if (factionDef != null && factionDef.DefaultRelationship != VRage.Utils.MyStringHash.NullOrEmpty)
                faction.DefaultRelationship = factionDef.DefaultRelationship;

            return faction;
        }

        /// <summary>
        /// Converts a legacy faction builder, which marks founder and leaders with flags instead of
        /// rank indices, into the default three-rank layout.
        /// </summary>
        public static MyFaction CreateFactionFromLegacyOB(VRage.Game.MyObjectBuilder_Faction faction)
        {
            // Here 0 means "no id". The founder is the last member flagged IsFounder, else the
            // last flagged IsLeader, else the first listed member. If that still gives 0, the
            // method returns null. For example, members [A as leader, B] with no founder give A,
            // and members [B] with no flags give B.
            long founderId = 0;
            long leaderId = 0;
            foreach (var member in faction.Members)
            {
                if (member.IsFounder)
                    founderId = member.PlayerId;
                if (member.IsLeader)
                    leaderId = member.PlayerId;
            }
            if (founderId == 0)
                founderId = leaderId;
            if (founderId == 0 && faction.Members.Count > 0)
                founderId = faction.Members[0].PlayerId;
            if (founderId == 0)
                return null;

            MyFaction result = new MyFaction(faction.FactionId, founderId, faction.Tag, faction.Name);

            // The other members are mapped onto the default ranks: leaders go to index 1 and
            // everyone else to index 2, the default member rank.
            foreach (var member in faction.Members)
            {
                if (member.PlayerId != founderId)
                    result.m_members[member.PlayerId] = member.IsLeader ? 1 : 2;
            }

            // Descriptive fields go through the public setters with the founder as editor. Each
            // value is kept only if the founder's rank holds the permission that setter checks,
            // and the setters take their usual server or client network path.
            result.SetPublicInformation(founderId, faction.Description);
            result.SetPrivateInformation(founderId, faction.PrivateInfo);
            result.SetAcceptsMembers(founderId, faction.AcceptHumans);
            result.SetAutoAcceptMembers(founderId, faction.AutoAcceptMember);

            return result;
        }

        /// <summary>
        /// Captures the faction as a save builder. Every member, founder included, is written with
        /// their rank index, and ranks are written in list order, which is the layout
        /// CreateFactionFromOB reads back.
        /// </summary>
        public MyObjectBuilder_FactionManager.Faction GetObjectBuilder()
        {
            var faction = new MyObjectBuilder_FactionManager.Faction();
            faction.Id = FactionId;
            faction.Tag = FactionTag;
            faction.Name = FactionName;
            faction.PublicInfo = PublicInformation;
            faction.PrivateInfo = PrivateInformation;
            faction.AcceptsMembers = AcceptsMembers;
            faction.AutoAcceptMembers = AutoAcceptMembers;
            // The applicant collection is copied into a new list, so later changes to the faction
            // do not alter the returned builder.
            faction.Applicants = new List<long>(Applicants);
            faction.Ranks = new List<MyObjectBuilder_FactionManager.Faction.Rank>();

            foreach (var rank in Ranks)
            {
                var rankOb = new MyObjectBuilder_FactionManager.Faction.Rank();
                rankOb.Title = rank.Title;
                // Permissions are stored as their integer value, and loading casts them back.
                rankOb.Permissions = (int)rank.Permissions;
                faction.Ranks.Add(rankOb);
            }

            faction.Members = new List<MyObjectBuilder_FactionManager.Faction.Member>();
            foreach (var member in Members)
            {
                var memberOb = new MyObjectBuilder_FactionManager.Faction.Member();
                memberOb.PlayerId = member.Key;
                memberOb.RankIndex = member.Value;
                faction.Members.Add(memberOb);
            }

            return faction;
        }

        public bool IsMember(long playerId)
        {
            return m_members.ContainsKey(playerId);
        }

        public bool IsApplicant(long playerId)
        {
            return Applicants.Contains(playerId);
        }

        /// <summary>
        /// Returns null for non-members, and every action treats that as AdminNotAMember. For
        /// members, the stored index is used directly as a position in the rank list.
        /// </summary>
        public Rank GetMemberRank(long memberId)
        {
            int index = -1;
            if (!m_members.TryGetValue(memberId, out index))
                return null;
            return m_ranks[index];
        }

        /// <summary>
        /// Looks the rank up by reference, so it returns -1 for a Rank object that is no longer in
        /// the list, such as one EditRank has replaced.
        /// </summary>
        public int GetRankIndex(MyFaction.Rank rank)
        {
            return m_ranks.IndexOf(rank);
        }

        public override string ToString()
        {
            // Formats as the bracketed tag followed by the name, for example "[ABC] Name".
            return "[" + FactionTag + "] " + FactionName;
        }

        /// <summary>
        /// Maps the sender of the network event being handled to that player's identity id, or to 0
        /// when no identity is registered. It reads the sender from the current event context, so
        /// it only gives a meaningful result inside a _Server handler.
        /// </summary>
        private static long ConvertSteamIdToPlayerIdentity(ulong steamId)
        {
            var playerId = new Sandbox.Game.Players.MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
            var identity = Sandbox.Game.Players.MyPlayers.Static.GetIdentity(playerId);
            return identity == null ? 0 : identity.Id;
        }

        /// <summary>
        /// Membership and permission are checked on whichever side calls this. The server stores
        /// the tag, broadcasts it and raises OnFactionDataChanged. A client only forwards the
        /// request, yet still returns Ok before the server has decided.
        /// </summary>
        public FactionAdminResult SetFactionTag(long editorId, string newTag)
        {
            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;
            // A tag must be exactly three characters. This runs before the permission check, so a
            // bad tag gives InvalidParameters even to a member without permission.
            if (newTag.Length != 3)
                return FactionAdminResult.InvalidParameters;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditFactionNameAndTag))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    FactionTag = newTag;
                    // The broadcast carries the stored tag, so clients copy exactly the server's
                    // value.
                    MyMultiplayer.RaiseStaticEvent(x => SetFactionTag_Client, FactionId, FactionTag);
                    if (OnFactionDataChanged != null)
                        OnFactionDataChanged.Invoke(this);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetFactionTag_Server, FactionId, newTag);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        /// <summary>
        /// Runs on the server for a client's request. The editor is the sender's identity, not a
        /// value from the message, and the call re-enters SetFactionTag on the server, so every
        /// check runs again there. A missing manager or an unknown faction id drops the request
        /// with no reply.
        /// </summary>
        [Event, Reliable, Server]
        internal static void SetFactionTag_Server(long factionId, string newTag)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetFactionTag(identity, newTag);
        }

        [Event, Reliable, Broadcast]
        internal static void SetFactionTag_Client(long factionId, string newTag)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.FactionTag = newTag;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        public FactionAdminResult SetFactionName(long editorId, string newName)
        {
            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;
            // Names shorter than five characters are rejected; no upper limit is checked here.
            if (newName.Length < 5)
                return FactionAdminResult.InvalidParameters;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditFactionNameAndTag))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    FactionName = newName;
                    MyMultiplayer.RaiseStaticEvent(x => SetFactionName_Client, FactionId, FactionName);

                    if (OnFactionDataChanged != null)
                        OnFactionDataChanged.Invoke(this);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetFactionName_Server, FactionId, newName);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        /// <summary>
        /// Server side of a client's rename. As with the tag, the sender's identity is the editor
        /// and an unknown faction drops the request silently.
        /// </summary>
        [Event, Reliable, Server]
        internal static void SetFactionName_Server(long factionId, string newName)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetFactionName(identity, newName);
        }

        [Event, Reliable, Broadcast]
        internal static void SetFactionName_Client(long factionId, string newName)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.FactionName = newName;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        /// <summary>
        /// A null message becomes an empty string before any check, so clearing the text counts as
        /// a valid edit and this path never stores null.
        /// </summary>
        public FactionAdminResult SetPublicInformation(long editorId, string newMessage)
        {
            if (newMessage == null)
                newMessage = string.Empty;

            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditPublicInformation))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    PublicInformation = newMessage;
                    MyMultiplayer.RaiseStaticEvent(x => SetPublicInformation_Client, FactionId, newMessage);

                    if (OnFactionDataChanged != null)
                        OnFactionDataChanged.Invoke(this);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetPublicInformation_Server, FactionId, newMessage);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        [Event, Reliable, Server]
        internal static void SetPublicInformation_Server(long factionId, string newMessage)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            // Null is normalized here too, so a null that arrives over the network is stored as
            // empty.
            if (newMessage == null)
                newMessage = string.Empty;

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetPublicInformation(identity, newMessage);
        }

        [Event, Reliable, Broadcast]
        internal static void SetPublicInformation_Client(long factionId, string newMessage)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.PublicInformation = newMessage;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        /// <summary>
        /// Same flow as SetPublicInformation, but gated by EditPrivateInformation.
        /// </summary>
        public FactionAdminResult SetPrivateInformation(long editorId, string newMessage)
        {
            if (newMessage == null)
                newMessage = string.Empty;

            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditPrivateInformation))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    PrivateInformation = newMessage;
                    MyMultiplayer.RaiseStaticEvent(x => SetPrivateInformation_Client, FactionId, newMessage);

                    if (OnFactionDataChanged != null)
                        OnFactionDataChanged.Invoke(this);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetPrivateInformation_Server, FactionId, newMessage);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        [Event, Reliable, Server]
        internal static void SetPrivateInformation_Server(long factionId, string newMessage)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            if (newMessage == null)
                newMessage = string.Empty;

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetPrivateInformation(identity, newMessage);
        }

        [Event, Reliable, Broadcast]
        internal static void SetPrivateInformation_Client(long factionId, string newMessage)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.PrivateInformation = newMessage;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        /// <summary>
        /// Gated by the EditPrivateInformation flag, the same flag used for private text. On the
        /// server the data-changed event fires before the broadcast is sent.
        /// </summary>
        public FactionAdminResult SetAcceptsMembers(long editorId, bool acceptsMembers)
        {
            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditPrivateInformation))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    AcceptsMembers = acceptsMembers;
                    if (OnFactionDataChanged != null)
                        OnFactionDataChanged.Invoke(this);

                    MyMultiplayer.RaiseStaticEvent(x => SetAcceptsMembers_Client, FactionId, acceptsMembers);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetAcceptsMembers_Server, FactionId, acceptsMembers);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        [Event, Reliable, Server]
        internal static void SetAcceptsMembers_Server(long factionId, bool acceptsMembers)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetAcceptsMembers(identity, acceptsMembers);
        }

        [Event, Reliable, Broadcast]
        internal static void SetAcceptsMembers_Client(long factionId, bool acceptsMembers)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.AcceptsMembers = acceptsMembers;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        /// <summary>
        /// Uses the same EditPrivateInformation gate. On the server it stores and broadcasts the
        /// flag without raising the data-changed event locally; clients raise it when the broadcast
        /// arrives.
        /// </summary>
        public FactionAdminResult SetAutoAcceptMembers(long editorId, bool autoAcceptMembers)
        {
            int rankIndex = -1;
            if (!m_members.TryGetValue(editorId, out rankIndex))
                return FactionAdminResult.NotAMember;

            // Permissions
            if (m_ranks[rankIndex].HasPermission(FactionPermission.EditPrivateInformation))
            {
                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    AutoAcceptMembers = autoAcceptMembers;
                    MyMultiplayer.RaiseStaticEvent(x => SetAutoAcceptMembers_Client, FactionId, autoAcceptMembers);
                }
                else
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetAutoAcceptMembers_Server, FactionId, autoAcceptMembers);
                }

                return FactionAdminResult.Ok;
            }
            else
            {
                return FactionAdminResult.PermissionDenied;
            }
        }

        [Event, Reliable, Server]
        internal static void SetAutoAcceptMembers_Server(long factionId, bool autoAcceptMembers)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetAutoAcceptMembers(identity, autoAcceptMembers);
        }

        [Event, Reliable, Broadcast]
        internal static void SetAutoAcceptMembers_Client(long factionId, bool autoAcceptMembers)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.AutoAcceptMembers = autoAcceptMembers;

            if (OnFactionDataChanged != null)
                OnFactionDataChanged.Invoke(faction);
        }

        // Applying proceedings
        public static event ApplyToFactionDelegate OnAppliedToFaction = null;

        /// <summary>
        /// Puts a player into the applicant set, or straight into the faction when auto-accept is
        /// on or settings are ignored. Checks run in this order: the faction accepts members, the
        /// player is not already a member, has not already applied, and is in no other faction. The
        /// first failure is broadcast from the server, reported to local listeners and returned.
        /// </summary>
        public ApplyToFactionResult ApplyForFaction(long applicantId, bool ignoreSettings = false)
        {
            // A player with admin mode enabled bypasses both the accepts-members switch and the
            // auto-accept choice, and joins directly.
            if (Sandbox.Game.World.MySession.Static.IsAdminModeEnabled(applicantId))
                ignoreSettings = true;

            if (!AcceptsMembers && !ignoreSettings)
            {
                var result = ApplyToFactionResult.FactionDoesNotAcceptMembers;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);
                }

                if (OnAppliedToFaction != null)
                    OnAppliedToFaction.Invoke(this, result, applicantId);
                return result;
            }

            if (IsMember(applicantId))
            {
                var result = ApplyToFactionResult.AlreadyMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);
                }

                if (OnAppliedToFaction != null)
                    OnAppliedToFaction.Invoke(this, result, applicantId);

                return result;
            }

            if (IsApplicant(applicantId))
            {
                var result = ApplyToFactionResult.AlreadyApplied;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);
                }

                if (OnAppliedToFaction != null)
                    OnAppliedToFaction.Invoke(this, result, applicantId);

                return result;
            }

            // Any faction the manager returns for the player blocks the application with
            // InAnotherFaction. The membership check runs first, so a member of this faction gets
            // AlreadyMember instead.
            var playerFaction = MyFactionManager.Instance.GetFactionForPlayer(applicantId);
            if (playerFaction != null)
            {
                var result = ApplyToFactionResult.InAnotherFaction;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);
                }

                if (OnAppliedToFaction != null)
                    OnAppliedToFaction.Invoke(this, result, applicantId);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                if (AutoAcceptMembers || ignoreSettings)
                {
                    // auto accept
                    m_members.Add(applicantId, m_ranks.Count - 1);

                    var result = ApplyToFactionResult.JoinedAsMember;

                    // Two broadcasts follow. JoinedAsMember reports the application outcome. The
                    // Accepted processing broadcast is the one whose client handler adds the
                    // member to each client's roster, because ApplyForFaction_Client only records
                    // Ok results.
                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);

                    if (OnAppliedToFaction != null)
                        OnAppliedToFaction.Invoke(this, result, applicantId);

                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client, FactionId,
                        applicantId, ProcessApplicationResult.Accepted);

                    if (OnApplicationProcessed != null)
                        OnApplicationProcessed.Invoke(this, ProcessApplicationResult.Accepted, applicantId);

                    return result;
                }
                else
                {
                    // Without auto-accept, the player stays in the applicant set until
                    // ProcessApplication or CancelApplication removes them.
                    m_applicants.Add(applicantId);

                    var result = ApplyToFactionResult.Ok;

                    MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Client,
                        FactionId, applicantId, result);

                    if (OnAppliedToFaction != null)
                        OnAppliedToFaction.Invoke(this, result, applicantId);

                    return result;
                }
            }
            else
            {
                // The client reports Pending; the real outcome arrives later through
                // ApplyForFaction_Client.
                MyMultiplayer.RaiseStaticEvent(x => ApplyForFaction_Server, FactionId, applicantId);
                return ApplyToFactionResult.Pending;
            }
        }

        /// <summary>
        /// The server applies for the sender's own identity and does not use the applicantId in the
        /// message, so a request can only apply for the player who sent it.
        /// </summary>
        [Event, Reliable, Server]
        internal static void ApplyForFaction_Server(long factionId, long applicantId)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.ApplyForFaction(identity);
        }

        /// <summary>
        /// Clients record the applicant only for Ok; a JoinedAsMember result adds nothing here,
        /// because the processing broadcast that accompanies it adds the member. Listeners hear
        /// every result, failures included.
        /// </summary>
        [Event, Reliable, Broadcast]
        internal static void ApplyForFaction_Client(long factionId,
            long applicantId, ApplyToFactionResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            if (result == ApplyToFactionResult.Ok)
                faction.m_applicants.Add(applicantId);

            if (OnAppliedToFaction != null)
                OnAppliedToFaction.Invoke(faction, result, applicantId);
        }

        public static event CancelApplicationDelegate OnApplicationCancelled = null;

        /// <summary>
        /// Withdraws a pending application. A player who is already a member gets AlreadyAccepted,
        /// and one not in the applicant set gets NotApplied. Otherwise the server removes the
        /// application and broadcasts Ok, while a client forwards the request and returns Pending.
        /// </summary>
        public CancelApplicationResult CancelApplication(long applicantId)
        {
            if (IsMember(applicantId))
            {
                var result = CancelApplicationResult.AlreadyAccepted;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => CancelApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationCancelled != null)
                    OnApplicationCancelled.Invoke(this, result, applicantId);
                return result;
            }

            if (!IsApplicant(applicantId))
            {
                var result = CancelApplicationResult.NotApplied;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => CancelApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationCancelled != null)
                    OnApplicationCancelled.Invoke(this, result, applicantId);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // Only the server removes here; clients remove the entry in
                // CancelApplication_Client when Ok arrives.
                m_applicants.Remove(applicantId);

                var result = CancelApplicationResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => CancelApplication_Client,
                    FactionId, applicantId, result);

                if (OnApplicationCancelled != null)
                    OnApplicationCancelled.Invoke(this, result, applicantId);

                return result;
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent(x => CancelApplication_Server,
                    FactionId, applicantId);
                return CancelApplicationResult.Pending;
            }
        }

        /// <summary>
        /// Cancels the sender's own application; the applicantId in the message is replaced by the
        /// sender's identity.
        /// </summary>
        [Event, Reliable, Server]
        internal static void CancelApplication_Server(long factionId, long applicantId)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.CancelApplication(identity);
        }

        /// <summary>
        /// Only an Ok result removes the applicant from the client's set; other results only reach
        /// listeners.
        /// </summary>
        [Event, Reliable, Broadcast]
        internal static void CancelApplication_Client(long factionId,
            long applicantId, CancelApplicationResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            if (result == CancelApplicationResult.Ok)
                faction.m_applicants.Remove(applicantId);

            if (OnApplicationCancelled != null)
                OnApplicationCancelled.Invoke(faction, result, applicantId);
        }

        public static event ProcessApplicationDelegate OnApplicationProcessed = null;
        /// <summary>
        /// Accepts or rejects an applicant on behalf of adminId. Checks run in this order: the
        /// admin is a member, the admin holds AcceptDeny, the applicant is not already a member
        /// here, the manager finds no faction for the applicant, and the applicant has actually
        /// applied. Each failure is broadcast from the server and reported locally.
        /// </summary>
        public ProcessApplicationResult ProcessApplication(long adminId,
            long applicantId, bool acceptApplicant)
        {
            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = ProcessApplicationResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);
                return result;
            }

            if (!adminRank.HasPermission(FactionPermission.AcceptDeny))
            {
                var result = ProcessApplicationResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);

                return result;
            }

            if (IsMember(applicantId))
            {
                var result = ProcessApplicationResult.AlreadyAccepted;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);

                return result;
            }

            // A faction found for the applicant ends processing with AlreadyAcceptedElsewhere.
            // Members of this faction were already answered with AlreadyAccepted by the check
            // above.
            var applicantFaction = MyFactionManager.GetPlayerFaction(applicantId);
            if (applicantFaction != null)
            {
                var result = ProcessApplicationResult.AlreadyAcceptedElsewhere;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);

                return result;
            }

            if (!IsApplicant(applicantId))
            {
                var result = ProcessApplicationResult.NotAnApplicant;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                        FactionId, applicantId, result);
                }

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // By removing this first,
                // if there's a leave when I accept it won't
                // hit an InvalidOperation exception in C#
                m_applicants.Remove(applicantId);

                // A rejection only removes the application. An acceptance also adds the applicant
                // at the last rank index, the default member rank.
                ProcessApplicationResult result = ProcessApplicationResult.Rejected;
                if (acceptApplicant)
                {
                    //default member rank
                    m_members.Add(applicantId, m_ranks.Count - 1);

                    result = ProcessApplicationResult.Accepted;

                    //Remove applications in other factions
                    foreach (var itr in MyFactionManager.Instance.Factions)
                    {
                        if (itr.Value.IsApplicant(applicantId))
                            itr.Value.CancelApplication(applicantId);
                    }
                }


                // One broadcast carries the final Accepted or Rejected result, and clients update
                // their applicant set and roster from it.
                MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Client,
                    FactionId, applicantId, result);

                if (OnApplicationProcessed != null)
                    OnApplicationProcessed.Invoke(this, result, applicantId);

                return result;
            }
            else
            {
                // The client sends the decision; the server resolves the admin from the sender.
                MyMultiplayer.RaiseStaticEvent(x => ProcessApplication_Server,
                    FactionId, applicantId, acceptApplicant);
                return ProcessApplicationResult.Pending;
            }
        }

        /// <summary>
        /// The admin is the sender's identity; the applicant and the decision come from the
        /// message.
        /// </summary>
        [Event, Reliable, Server]
        internal static void ProcessApplication_Server(long factionId,
            long applicantId, bool acceptApplicant)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.ProcessApplication(identity, applicantId, acceptApplicant);
        }

        [Event, Reliable, Broadcast]
        internal static void ProcessApplication_Client(long factionId,
            long applicantId, ProcessApplicationResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // Both final results clear the applicant, and removing an id that was never in the
            // set, as on the auto-accept path, changes nothing. Accepted also adds the member at
            // the default rank index taken from the client's own rank list, which matches the
            // server's only while both rank lists agree.
            if (result == ProcessApplicationResult.Accepted ||
                result == ProcessApplicationResult.Rejected)
                faction.m_applicants.Remove(applicantId);

            if (result == ProcessApplicationResult.Accepted)
                faction.m_members.Add(applicantId, faction.m_ranks.Count - 1);

            if (OnApplicationProcessed != null)
                OnApplicationProcessed.Invoke(faction, result, applicantId);
        }

        public static event LeaveFactionDelegate OnLeaveFaction = null;

        // Leaving this faction
        public LeaveFactionResult LeaveFaction(long leaverId)
        {
            // Non-members get NotAMember. Anyone else may leave, except that the leader is refused
            // while other members remain.
            if (!IsMember(leaverId))
            {
                var result = LeaveFactionResult.NotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => LeaveFaction_Client,
                        FactionId, leaverId, result);
                }

                if (OnLeaveFaction != null)
                    OnLeaveFaction.Invoke(this, result, leaverId);

                return result;
            }

            // FactionLeaderId is the first member at rank 0. With two or more members the leader
            // gets LeaderCannotLeave, so leadership has to be handed over with SetMemberRank
            // first. For example, a leader with one other member is refused, while a leader who is
            // alone leaves and the faction is deleted below.
            if (leaverId == FactionLeaderId && m_members.Count >= 2)
            {
                var result = LeaveFactionResult.LeaderCannotLeave;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => LeaveFaction_Client,
                        FactionId, leaverId, result);
                }

                if (OnLeaveFaction != null)
                    OnLeaveFaction.Invoke(this, result, leaverId);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                m_members.Remove(leaverId);

                var result = LeaveFactionResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => LeaveFaction_Client,
                    FactionId, leaverId, result);

                if (OnLeaveFaction != null)
                    OnLeaveFaction.Invoke(this, result, leaverId);

                // The faction is deleted only after the broadcast and the local event, so
                // listeners still receive it along with the Ok result.
                if (m_members.Count == 0)
                {
                    var mgr = MyFactionManager.Instance;
                    if (mgr != null)
                        mgr.DeleteFaction(FactionId);
                }

                return result;
            }
            else
            {
                // Only the faction id is sent; the server treats the sender as the leaver.
                MyMultiplayer.RaiseStaticEvent(x => LeaveFaction_Server, FactionId);
                return LeaveFactionResult.Pending;
            }
        }

        /// <summary>
        /// The leaver is always the sender's identity.
        /// </summary>
        [Event, Reliable, Server]
        internal static void LeaveFaction_Server(long factionId)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.LeaveFaction(identity);
        }

        [Event, Reliable, Broadcast]
        internal static void LeaveFaction_Client(long factionId, long leaverId, LeaveFactionResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // Only Ok removes the member from the client's copy.
            if (result == LeaveFactionResult.Ok)
                faction.m_members.Remove(leaverId);

            if (OnLeaveFaction != null)
                OnLeaveFaction.Invoke(faction, result, leaverId);

            // The client deletes the faction whenever its copy is empty, whatever the result,
            // matching the server's deletion after the last member leaves.
            if (faction.m_members.Count == 0)
                manager.DeleteFaction(faction.FactionId);
        }

        public static event KickMemberDelegate OnKickMember = null;

        /// <summary>
        /// Removes a member on behalf of adminId. Checks run in this order: the admin is a member,
        /// the admin holds Kick, the target is a member, the target is not the admin, and the admin
        /// outranks the target.
        /// </summary>
        public KickMemberResult KickMember(long adminId, long memberId)
        {
            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = KickMemberResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                        FactionId, memberId, result);
                }

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }

            if (!adminRank.HasPermission(FactionPermission.Kick))
            {
                var result = KickMemberResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                        FactionId, memberId, result);
                }

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }

            if (!IsMember(memberId))
            {
                var result = KickMemberResult.NotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                        FactionId, memberId, result);
                }

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }

            // This lookup runs only after IsMember has passed, so the rank is not null in the
            // comparison below.
            var memberRank = GetMemberRank(memberId);

            if (adminId == memberId)
            {
                var result = KickMemberResult.CannotKickSelf;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                        FactionId, memberId, result);
                }

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }

            // Ranks are compared by list position, where lower means higher. With the default
            // ranks, an officer at 1 kicking a member at 2 passes, because 1 >= 2 is false. An
            // officer kicking another officer (1 >= 1) or the founder (1 >= 0) gets TooHighRank.
            if (m_ranks.IndexOf(adminRank) >= m_ranks.IndexOf(memberRank))
            {
                var result = KickMemberResult.TooHighRank;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                        FactionId, memberId, result);
                }

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // The admin is a member other than the target, so a kick can never empty the
                // roster, and no deletion is needed here.
                m_members.Remove(memberId);

                var result = KickMemberResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => KickMember_Client,
                    FactionId, memberId, result);

                if (OnKickMember != null)
                    OnKickMember.Invoke(this, result, memberId);

                return result;
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent(x => KickMember_Server, FactionId, memberId);
                return KickMemberResult.Pending;
            }
        }

        /// <summary>
        /// The sender's identity is the admin; the member to kick comes from the message.
        /// </summary>
        [Event, Reliable, Server]
        internal static void KickMember_Server(long factionId, long memberId)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.KickMember(identity, memberId);
        }

        [Event, Reliable, Broadcast]
        internal static void KickMember_Client(long factionId, long memberId, KickMemberResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // Only Ok removes the member from the client's roster; listeners hear every result.
            if (result == KickMemberResult.Ok)
                faction.m_members.Remove(memberId);

            if (OnKickMember != null)
                OnKickMember.Invoke(faction, result, memberId);
        }

        public static event SetMemberRankDelegate OnSetMemberRank = null;

        /// <summary>
        /// Moves a member to rankIndex on behalf of adminId. A player with admin mode enabled skips
        /// the membership, permission, self and seniority checks, but not the index-range check or
        /// the check that the target is a member.
        /// </summary>
        public SetMemberRankResult SetMemberRank(long adminId, long memberId, int rankIndex)
        {
            bool isAdmin = MySession.Static.IsAdminModeEnabled(adminId);

            var adminRank = GetMemberRank(adminId);
            if (adminRank == null && !isAdmin)
            {
                var result = SetMemberRankResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            // When isAdmin is false, the check above has already returned if adminRank was null,
            // so this dereference only runs with a real rank.
            if (!isAdmin && !adminRank.HasPermission(FactionPermission.PromoteDemote))
            {
                var result = SetMemberRankResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            if (rankIndex < 0 || rankIndex >= m_ranks.Count)
            {
                var result = SetMemberRankResult.TargetRankInvalid;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            if (adminId == memberId && !isAdmin)
            {
                var result = SetMemberRankResult.CannotPromoteSelf;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            // For an admin-mode caller who is not a member, IndexOf(null) gives -1; every
            // comparison that uses this value is then skipped because isAdmin is true.
            int adminRankIndex = m_ranks.IndexOf(adminRank);
            // A non-founder may only assign ranks strictly below their own, while the founder at
            // index 0 may assign any rank, including 0. For example, an officer at 1 may set rank
            // 2 but not 1 or 0.
            if (adminRankIndex >= rankIndex && adminRankIndex != 0 && !isAdmin)
            {
                var result = SetMemberRankResult.TargetRankTooHigh;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            if (!IsMember(memberId))
            {
                var result = SetMemberRankResult.NotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            var memberRank = GetMemberRank(memberId);

            // The target must also currently sit strictly below the admin, so peers and superiors
            // cannot be moved. For example, an officer at 1 cannot demote another officer at 1.
            if (adminRankIndex >= m_ranks.IndexOf(memberRank) && !isAdmin)
            {
                var result = SetMemberRankResult.TooHighRank;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                        FactionId, memberId, rankIndex, result);
                }

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // Any index other than 0 is written directly.
                if (rankIndex != 0)
                {
                    // This is simple enough, we can just edit the rank
                    m_members[memberId] = rankIndex;
                }
                else
                {
                    // This is rather complicated, we need to find if we're assigning leader,
                    // or if we're passing the leadership along.
                    long previouslyLeader = FactionLeaderId;
                    // Assigning rank 0 first moves the current leader to index 1 and then raises
                    // the target, so there is still a single leader afterwards. For example, with
                    // leader A and member B at 2, setting B to 0 leaves A at 1 and B at 0. If the
                    // target is already the leader, it goes to 1 and straight back to 0.
                    if (previouslyLeader != -1)
                        m_members[previouslyLeader] = 1; // 0 = leader
                    m_members[memberId] = 0; // At this point, it may be guaranteed to exist, but whether there were more 'master' flags can't be known
                }

                var result = SetMemberRankResult.Ok;

                // The broadcast carries the requested index, and clients repeat the same leader
                // swap on their copy.
                MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Client,
                    FactionId, memberId, rankIndex, result);

                if (OnSetMemberRank != null)
                    OnSetMemberRank.Invoke(this, result, memberId, rankIndex);

                return result;
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent(x => SetMemberRank_Server,
                    FactionId, memberId, rankIndex);
                return SetMemberRankResult.Pending;
            }
        }

        /// <summary>
        /// The sender's identity is the admin; the member and the target rank come from the
        /// message.
        /// </summary>
        [Event, Reliable, Server]
        internal static void SetMemberRank_Server(long factionId, long memberId, int rankIndex)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetMemberRank(identity, memberId, rankIndex);
        }

        [Event, Reliable, Broadcast]
        internal static void SetMemberRank_Client(long factionId, long memberId, int rankIndex, SetMemberRankResult result)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // Only Ok changes the client's roster. For rank 0 the previous leader is found in the
            // client's own roster, which matches the server's choice only while both rosters
            // agree.
            if (result == SetMemberRankResult.Ok)
            {
                if (rankIndex != 0)
                {
                    // This is simple enough, we can just edit the rank
                    faction.m_members[memberId] = rankIndex;
                }
                else
                {
                    // This is rather complicated, we need to find if we're assigning leader,
                    // or if we're passing the leadership along.
                    long previouslyLeader = faction.FactionLeaderId;
                    if (previouslyLeader != -1)
                        faction.m_members[previouslyLeader] = 1; // 0 = leader
                    faction.m_members[memberId] = 0; // At this point, it may be guaranteed to exist, but whether there were more 'master' flags can't be known
                }
            }

            if (OnSetMemberRank != null)
                OnSetMemberRank.Invoke(faction, result, memberId, rankIndex);
        }

        public static event AddRankDelegate OnAddRank = null;

        /// <summary>
        /// Creates a new rank directly above the default member rank. The admin must be a member
        /// with ManageRanks and must hold every flag granted to the new rank. The title must not
        /// exactly match an existing one; the comparison is case-sensitive. Failures report rank
        /// index -1 to listeners.
        /// </summary>
        public AddRankResult AddRank(long adminId, string title, FactionPermission permissions)
        {
            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = AddRankResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => AddRank_Client,
                        FactionId, result, title, permissions);
                }

                if (OnAddRank != null)
                    OnAddRank.Invoke(this, result, -1);

                return result;
            }

            if (!adminRank.HasPermission(FactionPermission.ManageRanks))
            {
                var result = AddRankResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => AddRank_Client,
                        FactionId, result, title, permissions);
                }

                if (OnAddRank != null)
                    OnAddRank.Invoke(this, result, -1);

                return result;
            }

            // HasFlag is true only when the admin's permissions contain every requested flag, so a
            // new rank cannot carry a flag its creator lacks. For example, an admin holding A|B
            // may create A or A|B, but not A|C.
            if (!adminRank.Permissions.HasFlag(permissions))
            {
                var result = AddRankResult.InvalidPermissions;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => AddRank_Client,
                        FactionId, result, title, permissions);
                }

                if (OnAddRank != null)
                    OnAddRank.Invoke(this, result, -1);

                return result;
            }

            foreach (var rank in m_ranks)
            {
                if (rank.Title == title)
                {
                    var result = AddRankResult.DuplicateName;

                    if (Sandbox.Game.Multiplayer.Sync.IsServer)
                    {
                        MyMultiplayer.RaiseStaticEvent(x => AddRank_Client,
                            FactionId, result, title, permissions);
                    }

                    if (OnAddRank != null)
                        OnAddRank.Invoke(this, result, -1);

                    return result;
                }
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                Rank rank = new Rank(title, permissions);
                // Inserting at Count - 1 puts the new rank just before the member rank, which
                // moves the member rank down one place. Members that pointed at the old member
                // index then follow it. With ranks [Master, Officer, Member], the insert gives
                // [Master, Officer, New, Member] and Count becomes 4, so every member at index 2
                // (Count - 2) moves to 3 (Count - 1). The loop iterates a copy so it can write to
                // the dictionary.
                m_ranks.Insert(m_ranks.Count - 1, rank);
                foreach (var itr in new Dictionary<long, int>(m_members))
                {
                    if (itr.Value == m_ranks.Count - 2) //IS inferior rank
                        m_members[itr.Key] = m_ranks.Count - 1; //Replace all inferior rank members with new rank
                }


                var result = AddRankResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => AddRank_Client,
                    FactionId, result, title, permissions);

                // IndexOf finds the new object at Count - 2 and reports that index.
                if (OnAddRank != null)
                    OnAddRank.Invoke(this, result, m_ranks.IndexOf(rank));

                return result;
            }
            else
            {
                // Clients send the title and permissions; the server resolves the admin from the
                // sender and repeats every check.
                MyMultiplayer.RaiseStaticEvent(x => AddRank_Server, FactionId, title, permissions);
                return AddRankResult.Pending;
            }
        }

        [Event, Reliable, Server]
        internal static void AddRank_Server(long factionId, string title, FactionPermission permissions)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.AddRank(identity, title, permissions);
        }

        [Event, Reliable, Broadcast]
        internal static void AddRank_Client(long factionId, AddRankResult result, string title, FactionPermission permissions)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // On Ok the client repeats the same insert and member shift, so its rank indices stay
            // aligned with the server's. Any other result notifies listeners with index -1.
            if (result == AddRankResult.Ok)
            {
                Rank rank = new Rank(title, permissions);
                faction.m_ranks.Insert(faction.m_ranks.Count - 1, rank);
                foreach (var itr in new Dictionary<long, int>(faction.m_members))
                {
                    if (itr.Value == faction.m_ranks.Count - 2) //IS inferior rank
                        faction.m_members[itr.Key] = faction.m_ranks.Count - 1; //Replace all inferior rank members with new rank
                }

                if (OnAddRank != null)
                    OnAddRank.Invoke(faction, result, faction.m_ranks.IndexOf(rank));
            }
            else if (OnAddRank != null)
                OnAddRank.Invoke(faction, result, -1);
        }

        public static event EditRankDelegate OnEditRank = null;

        /// <summary>
        /// Replaces a rank's title and permissions. Checks run in this order: admin membership,
        /// ManageRanks, index range, granted flags, seniority, and a unique title. Local failure
        /// reports carry the requested index, while EditRank_Client reports failures with -1.
        /// </summary>
        public EditRankResult EditRank(long adminId, int rankIndex, string title, FactionPermission permissions)
        {
            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = EditRankResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                        FactionId, result, rankIndex, title, permissions);
                }

                if (OnEditRank != null)
                    OnEditRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (!adminRank.HasPermission(FactionPermission.ManageRanks))
            {
                var result = EditRankResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                        FactionId, result, rankIndex, title, permissions);
                }

                if (OnEditRank != null)
                    OnEditRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (rankIndex < 0 || rankIndex >= m_ranks.Count)
            {
                var result = EditRankResult.InvalidRank;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                        FactionId, result, rankIndex, title, permissions);
                }

                if (OnEditRank != null)
                    OnEditRank.Invoke(this, result, rankIndex);

                return result;
            }

            // Flags the admin lacks are allowed only if the target rank already has them, so an
            // edit can keep such flags but never add them. For example, if the admin holds A and
            // the target rank holds A|C, requesting A|C gives a difference of C, which the rank
            // already has, so it passes; requesting A|D fails on D.
            if (!adminRank.Permissions.HasFlag(permissions))
            {
                var difference = permissions & ~adminRank.Permissions;
                if (!m_ranks[rankIndex].HasPermission(difference))
                {
                    var result = EditRankResult.InvalidPermissions;

                    if (Sandbox.Game.Multiplayer.Sync.IsServer)
                    {
                        MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                            FactionId, result, rankIndex, title, permissions);
                    }

                    if (OnEditRank != null)
                        OnEditRank.Invoke(this, result, rankIndex);

                    return result;
                }
            }

            // Non-founders may edit only ranks strictly below their own, while the founder may
            // edit any rank, rank 0 included. For example, an officer at 1 may edit index 2 but
            // not 1.
            int adminRankIndex = m_ranks.IndexOf(adminRank);
            if (adminRankIndex >= rankIndex &&
                adminRankIndex != 0)
            {
                var result = EditRankResult.RankTooHigh;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                        FactionId, result, rankIndex, title, permissions);
                }

                if (OnEditRank != null)
                    OnEditRank.Invoke(this, result, rankIndex);

                return result;
            }

            foreach (var rank in m_ranks)
            {
                // A title may repeat only at the index being edited, so keeping a rank's current
                // title passes. The comparison is exact and case-sensitive.
                if (m_ranks.IndexOf(rank) != rankIndex &&
                    rank.Title == title)
                {
                    var result = EditRankResult.DuplicateName;

                    if (Sandbox.Game.Multiplayer.Sync.IsServer)
                    {
                        MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                            FactionId, result, rankIndex, title, permissions);
                    }

                    if (OnEditRank != null)
                        OnEditRank.Invoke(this, result, rankIndex);

                    return result;
                }
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // The top rank always gets the full default permission set, whatever was
                // requested. The broadcast below sends this forced value, so clients store the
                // same flags.
                if (rankIndex == 0)
                    permissions = FactionPermission.DefaultPermissions_Full;
                // A new Rank object replaces the old one rather than changing it, which leaves the
                // shared static ranks untouched. Any reference to the old object held elsewhere no
                // longer matches in IndexOf.
                m_ranks[rankIndex] = new Rank(title, permissions);

                var result = EditRankResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => EditRank_Client,
                    FactionId, result, rankIndex, title, permissions);

                if (OnEditRank != null)
                    OnEditRank.Invoke(this, result, rankIndex);

                return result;
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent(x => EditRank_Server,
                    FactionId, rankIndex, title, permissions);
                return EditRankResult.Pending;
            }
        }

        /// <summary>
        /// The sender's identity is the admin; the index, title and permissions come from the
        /// message.
        /// </summary>
        [Event, Reliable, Server]
        internal static void EditRank_Server(long factionId, int rankIndex, string title, FactionPermission permissions)
        {
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.EditRank(identity, rankIndex, title, permissions);
        }

        [Event, Reliable, Broadcast]
        internal static void EditRank_Client(long factionId, EditRankResult result, int rankIndex, string title, FactionPermission permissions)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // The client replaces the rank at the same index with the broadcast values, which for
            // rank 0 are already the forced full permissions.
            if (result == EditRankResult.Ok)
            {
                faction.m_ranks[rankIndex] = new Rank(title, permissions);
                if (OnEditRank != null)
                    OnEditRank.Invoke(faction, result, rankIndex);
            }
            else if (OnEditRank != null)
                OnEditRank.Invoke(faction, result, -1);
        }

        public static event RemoveRankDelegate OnRemoveRank = null;

        /// <summary>
        /// Deletes a middle rank that no member holds. The top rank and the last (default member)
        /// rank cannot be removed. A non-member admin, a missing ManageRanks flag, an out-of-range
        /// index, an index not strictly below the admin's own, or a rank still in use each gives
        /// its own failure result.
        /// </summary>
        public RemoveRankResult RemoveRank(long adminId, int rankIndex)
        {
            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = RemoveRankResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (!adminRank.HasPermission(FactionPermission.ManageRanks))
            {
                var result = RemoveRankResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (rankIndex < 0 || rankIndex >= m_ranks.Count)
            {
                var result = RemoveRankResult.InvalidRankIndex;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (rankIndex == 0)
            {
                var result = RemoveRankResult.CannotDeleteMaster;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            if (rankIndex == m_ranks.Count - 1)
            {
                var result = RemoveRankResult.CannotDeleteMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            // There is no founder exception here, but index 0 was refused above, so the founder at
            // 0 passes this check for every removable rank.
            if (m_ranks.IndexOf(adminRank) >= rankIndex)
            {
                var result = RemoveRankResult.RankTooHigh;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                        FactionId, result, rankIndex);
                }

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }

            // Handle the deletion of ranks that members have
            foreach (var itr in m_members)
            {
                // The loop returns before anything is written, so the live dictionary is never
                // changed while it is being enumerated.
                if (itr.Value == rankIndex)
                {
                    var result = RemoveRankResult.RankHasMembers;

                    if (Sandbox.Game.Multiplayer.Sync.IsServer)
                    {
                        MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                            FactionId, result, rankIndex);
                    }

                    if (OnRemoveRank != null)
                        OnRemoveRank.Invoke(this, result, rankIndex);

                    return result;
                }
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // Every member at or after the removed position moves up by one, so each index
                // still points at the same rank once RemoveAt runs. Since no member holds
                // rankIndex itself, only lower-ranked members shift. For example, removing 2 from
                // [Master, Officer, Sergeant, Member] moves members at 3 to 2, where Member now
                // sits.
                foreach (var itr in new Dictionary<long, int>(m_members))
                {
                    if (itr.Value >= rankIndex)
                        m_members[itr.Key]--;
                }

                // Member indices are adjusted before the list shrinks, and the client handler
                // keeps the same order.
                m_ranks.RemoveAt(rankIndex);

                var result = RemoveRankResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Client,
                    FactionId, result, rankIndex);

                if (OnRemoveRank != null)
                    OnRemoveRank.Invoke(this, result, rankIndex);

                return result;
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent(x => RemoveRank_Server, FactionId, rankIndex);
                return RemoveRankResult.Pending;
            }
        }

        [Event, Reliable, Server]
        internal static void RemoveRank_Server(long factionId, int rankIndex)
        {
            // The sender's identity is the admin; the index comes from the message.
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.RemoveRank(identity, rankIndex);
        }

        [Event, Reliable, Broadcast]
        internal static void RemoveRank_Client(long factionId, RemoveRankResult result, int rankIndex)
        {
            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // On Ok the client repeats the same decrement and removal on its copy; listeners hear
            // every result.
            if (result == RemoveRankResult.Ok)
            {
                foreach (var itr in new Dictionary<long, int>(faction.m_members))
                {
                    if (itr.Value >= rankIndex)
                        faction.m_members[itr.Key]--;
                }

                faction.m_ranks.RemoveAt(rankIndex);
            }

            if (OnRemoveRank != null)
                OnRemoveRank.Invoke(faction, result, rankIndex);
        }

        public static event SetDiplomaticStatusDelegate OnSetDiplomaticStatus = null;

        /// <summary>
        /// Sets this faction's diplomatic relationship toward another party. Checks run in this
        /// order: the diplomacy manager exists, the admin is a member, the admin holds
        /// PromoteDemote, the party exists, the party is not this faction, and the diplomacy
        /// manager accepts the transition. The server then stores the relationship and broadcasts
        /// it.
        /// </summary>
        public SetDiplomaticStatusResult SetDiplomaticStatus(long adminId,
            DiplomaticPartyType partyType, long partyId, MyStringHash status)
        {
            var diplo = MyDiplomacyManager.Instance;
            if (diplo == null)
            {
                var result = SetDiplomaticStatusResult.DiplomacyNotAvailable;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            var adminRank = GetMemberRank(adminId);
            if (adminRank == null)
            {
                var result = SetDiplomaticStatusResult.AdminNotAMember;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            // Changing diplomacy is gated by the PromoteDemote flag; this method checks no other
            // permission.
            if (!adminRank.HasPermission(FactionPermission.PromoteDemote))
            {
                var result = SetDiplomaticStatusResult.NoPermission;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            var otherParty = new MyDiplomaticParty(partyType, partyId);
            if (!MyDiplomacyManager.DoesPartyExist(otherParty))
            {
                var result = SetDiplomaticStatusResult.PartyNotFound;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            // This is a stupid check
            if (otherParty.Type == DiplomaticPartyType.Faction && otherParty.Identity == FactionId)
            {
                var result = SetDiplomaticStatusResult.CannotSetOnSelf;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            // Another stupid check
            if (otherParty.Type == DiplomaticPartyType.Faction && otherParty.Identity == FactionId)
            {
                var result = SetDiplomaticStatusResult.CannotSetOnSelf;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            // This faction is always the first party, and both the transition check and the stored
            // relationship use the pair in that order.
            var thisParty = new MyDiplomaticParty(DiplomaticPartyType.Faction, FactionId);
            if (!diplo.IsTransitionValid(thisParty, otherParty, status))
            {
                var result = SetDiplomaticStatusResult.InvalidTransition;

                if (Sandbox.Game.Multiplayer.Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                        FactionId, partyType, partyId, status, result);
                }

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }

            if (Sandbox.Game.Multiplayer.Sync.IsServer)
            {
                // The relationship is stored in the diplomacy manager; this class keeps no copy of
                // it.
                diplo.SetRelationshipBetweenParties(thisParty, otherParty, status);

                var result = SetDiplomaticStatusResult.Ok;

                MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Client,
                    FactionId, partyType, partyId, status, result);

                if (OnSetDiplomaticStatus != null)
                    OnSetDiplomaticStatus.Invoke(this, result, partyType, partyId, status);

                return result;
            }
            else
            {
                // The server resolves the admin from the sender and repeats every check.
                MyMultiplayer.RaiseStaticEvent(x => SetDiplomaticStatus_Server,
                    FactionId, partyType, partyId, status);
                return SetDiplomaticStatusResult.Pending;
            }
        }

        [Event, Reliable, Server]
        internal static void SetDiplomaticStatus_Server(long factionId,
            DiplomaticPartyType partyType, long partyId, MyStringHash status)
        {
            // The sender's identity is the admin; the party and status come from the message.
            long identity = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            faction.SetDiplomaticStatus(identity, partyType, partyId, status);
        }

        [Event, Reliable, Broadcast]
        internal static void SetDiplomaticStatus_Client(long factionId,
            DiplomaticPartyType partyType, long partyId, MyStringHash status,
            SetDiplomaticStatusResult result)
        {
            // A client without a diplomacy manager drops the broadcast before listeners are told.
            var diplo = MyDiplomacyManager.Instance;
            if (diplo == null)
                return;

            var manager = MyFactionManager.Instance;
            if (manager == null) return;

            MyFaction faction = null;
            if (!manager.Factions.TryGetValue(factionId, out faction))
                return;

            // On Ok the client stores the relationship with this faction as the first party,
            // matching the server's call.
            if (result == SetDiplomaticStatusResult.Ok)
            {
                var thisParty = new MyDiplomaticParty(DiplomaticPartyType.Faction, faction.FactionId);
                var otherParty = new MyDiplomaticParty(partyType, partyId);
                diplo.SetRelationshipBetweenParties(thisParty, otherParty, status);
            }

            if (OnSetDiplomaticStatus != null)
                OnSetDiplomaticStatus.Invoke(faction, result, partyType, partyId, status);
        }

        /// <summary>
        /// For every result enum here, Ok means the server applied the change, Pending is what a
        /// client caller gets while the server decides, and the other values name the check that
        /// failed.
        /// </summary>
        public enum AddRankResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            DuplicateName,
            InvalidPermissions
        }

        /// <summary>
        /// Ok means the player joined the applicant set; JoinedAsMember means they were added to
        /// the roster directly.
        /// </summary>
        public enum ApplyToFactionResult
        {
            Ok,
            JoinedAsMember,

            Pending,
            AlreadyMember,
            AlreadyApplied,
            InAnotherFaction,
            FactionDoesNotAcceptMembers
        }

        public enum CancelApplicationResult
        {
            Ok,

            Pending,
            NotApplied,
            AlreadyAccepted
        }

        public enum DiplomaticRelationship
        {
            Neutral,
            AtWar,
            PeaceRequested,
            PeacePending,
            Allied
        }

        public enum EditRankResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            DuplicateName,
            InvalidPermissions,
            RankTooHigh,
            InvalidRank
        }

        public enum KickMemberResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            NotAMember,
            TooHighRank,
            CannotKickSelf
        }

        public enum LeaveFactionResult
        {
            Ok,
            Pending,
            NotAMember,
            LeaderCannotLeave
        }

        /// <summary>
        /// Accepted and Rejected take the place of Ok; either one clears the application on
        /// clients.
        /// </summary>
        public enum ProcessApplicationResult
        {
            Accepted,
            Rejected,
            Pending,
            AdminNotAMember,
            NoPermission,
            AlreadyAccepted,
            AlreadyAcceptedElsewhere,
            NotAnApplicant
        }

        public enum RemoveRankResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            InvalidRankIndex,
            CannotDeleteMaster,
            CannotDeleteMember,
            RankTooHigh,
            RankHasMembers
        }

        public enum SetDiplomaticStatusResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            PartyNotFound,
            CannotSetOnSelf,
            DiplomacyNotAvailable,
            InvalidTransition
        }

        public enum SetMemberRankResult
        {
            Ok,
            Pending,
            AdminNotAMember,
            NoPermission,
            NotAMember,
            TooHighRank,
            TargetRankInvalid,
            TargetRankTooHigh,
            CannotPromoteSelf
        }

        /// <summary>
        /// rankIndex is the new rank's position on success and -1 on any failure.
        /// </summary>
        public delegate void AddRankDelegate(MyFaction faction,
            AddRankResult result, int rankIndex);

        public delegate void ApplyToFactionDelegate(MyFaction appliedFaction,
            ApplyToFactionResult result, long applicantId);

        public delegate void CancelApplicationDelegate(MyFaction appliedFaction,
            CancelApplicationResult result, long applicantId);

        /// <summary>
        /// rankIndex is the edited position; EditRank_Client passes -1 for failures.
        /// </summary>
        public delegate void EditRankDelegate(MyFaction faction,
            EditRankResult result, int rankIndex);

        public delegate void FactionDataChangedDelegate(MyFaction faction);

        public delegate void KickMemberDelegate(MyFaction faction,
            KickMemberResult result, long memberId);

        public delegate void LeaveFactionDelegate(MyFaction faction,
            LeaveFactionResult result, long memberId);

        public delegate void ProcessApplicationDelegate(MyFaction appliedFaction,
            ProcessApplicationResult result, long applicantId);

        /// <summary>
        /// rankIndex is the requested index, for success and failure alike.
        /// </summary>
        public delegate void RemoveRankDelegate(MyFaction faction,
            RemoveRankResult result, int rankIndex);

        public delegate void SetDiplomaticStatusDelegate(MyFaction faction,
            SetDiplomaticStatusResult result, DiplomaticPartyType partyType,
            long partyId, MyStringHash status);

        /// <summary>
        /// rankIndex is the requested target rank, whatever the result.
        /// </summary>
        public delegate void SetMemberRankDelegate(MyFaction faction,
           SetMemberRankResult result, long memberId, int rankIndex);
    }
}
