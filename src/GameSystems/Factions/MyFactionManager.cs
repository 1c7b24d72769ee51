/*
 * Holds every faction by id as a session component that is saved and loaded with the session. The
 * server alone decides creation and deletion, then broadcasts the outcome through static network
 * events so each client mirrors the change in its own dictionary. Clients send creation requests
 * to the server and get a pending result back. When the session is ready, the server creates a
 * faction for every faction definition whose tag is not yet in use. Handlers subscribed in
 * `OnLoad` and removed in `OnUnload` cancel stale applications, remove deleted identities from
 * their faction, greet joining players, and serve the two chat commands.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Medieval.Definitions.GameSystems.Factions;
using ObjectBuilders.GameSystems;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Network;
using VRage.Session;
using VRage.Utils;

namespace Medieval.GameSystems.Factions
{
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 0, typeof(MyObjectBuilder_FactionManager))]
	[StaticEventOwner]
	[MyDependency(typeof(Sandbox.Game.GameSystems.Chat.MyChatSystem))]
	[MyDependency(typeof(MyBannerComponent))]
	public class MyFactionManager : MySessionComponent
	{
		/// <summary>
		/// Raised for every creation outcome, on the server and on clients; `createdFaction` is
		/// null unless the result is `Ok`.
		/// </summary>
		public delegate void FactionCreatedDelegate(MyFactionManager factionManager, long creatingPlayerId, FactionCreationResult result, MyFaction createdFaction);

		public enum FactionCreationResult
		{
			Ok,
			Pending,
			AlreadyInFaction,
			InvalidTagLength,
			NameTooShort,
			DuplicateTag,
			DuplicateName
		}

		public delegate void FactionDeletedDelegate(MyFactionManager factionManager, long factionId);

		/// <summary>
		/// Next id to hand out; `Deserialize` raises it past the highest loaded id so new ids don't
		/// collide.
		/// </summary>
		private long m_nextFactionId = 1L;

		private Dictionary<long, MyFaction> m_factions = new Dictionary<long, MyFaction>();

		public IReadOnlyDictionary<long, MyFaction> Factions => m_factions;

		/// <summary>
		/// Looked up from the current session on every access; null when no session exists.
		/// </summary>
		public static MyFactionManager Instance
		{
			get
			{
				if (MySession.Static == null)
				{
					return null;
				}
				return MySession.Static.Components.Get<MyFactionManager>();
			}
		}

		/// <summary>
		/// Every subscription and chat command registered here is undone in `OnUnload`.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad();
			MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
			MyIdentities.Static.OnIdentityDeleted += OnIdentityDeleted;
			MyPlayers.Static.OnPlayerCreated += Static_OnPlayerCreated;
			MyChatSystem.Static.RegisterChatCommand("/hmotd", SetMessageOfTheDay, VRage.MyTexts.GetString("House_ChatCommand_MOTD"), MyChatCommandType.Public);
			MyChatSystem.Static.RegisterChatCommand("/hkick", KickMember, VRage.MyTexts.GetString("House_ChatCommand_Kick"), MyChatCommandType.Public);
		}

		protected override void OnUnload()
		{
			MyChatSystem.Static.UnregisterChatCommand("/hmotd");
			MyChatSystem.Static.UnregisterChatCommand("/hkick");
			MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
			MyIdentities.Static.OnIdentityDeleted -= OnIdentityDeleted;
			MyPlayers.Static.OnPlayerCreated -= Static_OnPlayerCreated;
			base.OnUnload();
		}

		/// <summary>
		/// Linear scan returning the first faction that reports the player as a member, or null.
		/// </summary>
		public MyFaction GetFactionForPlayer(long playerId)
		{
			foreach (KeyValuePair<long, MyFaction> faction in Factions)
			{
				if (faction.Value.IsMember(playerId))
				{
					return faction.Value;
				}
			}
			return null;
		}

		public MyFaction GetFactionById(long factionId)
		{
			MyFaction value = null;
			if (m_factions.TryGetValue(factionId, out value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Comparison is case-insensitive through `ToLower` on both sides; blank input returns null
		/// without scanning.
		/// </summary>
		public MyFaction GetFactionByTag(string tag)
		{
			if (string.IsNullOrWhiteSpace(tag))
			{
				return null;
			}
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				if (faction.Value.FactionTag.ToLower() == tag.ToLower())
				{
					return faction.Value;
				}
			}
			return null;
		}

		public MyFaction GetFactionByName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return null;
			}
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				if (faction.Value.FactionName.ToLower() == name.ToLower())
				{
					return faction.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches the faction definitions, not live factions; `tag` must not be null, since
		/// `ToLower` is called on it.
		/// </summary>
		public static MyFactionDefinition GetFactionDefinitionByTag(string tag)
		{
			foreach (MyFactionDefinition factionDefinition in MyDefinitionManager.GetOfType<MyFactionDefinition>())
			{
				if (factionDefinition.Tag.ToLower() == tag.ToLower())
				{
					return factionDefinition;
				}
			}
			return null;
		}

		public static MyFaction GetPlayerFaction(long playerId)
		{
			MyFactionManager instance = Instance;
			if (instance == null)
			{
				return null;
			}
			return instance.GetFactionForPlayer(playerId);
		}

		public static MyFaction GetFaction(long factionId)
		{
			MyFactionManager instance = Instance;
			if (instance == null)
			{
				return null;
			}
			return instance.GetFactionById(factionId);
		}

		protected override bool IsSerialized => true;

		protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
		{
			base.Deserialize(objectBuilder);
			MyObjectBuilder_FactionManager managerBuilder = (MyObjectBuilder_FactionManager)objectBuilder;
			// A later entry with the same id overwrites an earlier one; with ids 1 and 4 loaded,
			// the next id becomes 5.
			foreach (MyObjectBuilder_FactionManager.Faction faction in managerBuilder.Factions)
			{
				MyFaction myFaction = MyFaction.CreateFactionFromOB(faction);
				if (myFaction != null)
				{
					m_factions[myFaction.FactionId] = myFaction;
					if (myFaction.FactionId >= m_nextFactionId)
					{
						m_nextFactionId = myFaction.FactionId + 1;
					}
				}
			}
		}

		protected override MyObjectBuilder_SessionComponent Serialize()
		{
			MyObjectBuilder_SessionComponent sessionComponentBuilder = base.Serialize();
			MyObjectBuilder_FactionManager managerBuilder = (MyObjectBuilder_FactionManager)sessionComponentBuilder;
			// A new list is built on each save, so the saved builder reflects only the factions
			// present now.
			managerBuilder.Factions = new List<MyObjectBuilder_FactionManager.Faction>();
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				MyObjectBuilder_FactionManager.Faction objectBuilder = faction.Value.GetObjectBuilder();
				managerBuilder.Factions.Add(objectBuilder);
			}
			return sessionComponentBuilder;
		}

		/// <summary>
		/// Runs on the server only; clients receive these factions through the creation broadcast.
		/// </summary>
		protected override void OnSessionReady()
		{
			base.OnSessionReady();
			if (!Sync.IsServer)
			{
				return;
			}
			DictionaryReader<long, MyIdentity> allIdentities = MyIdentities.Static.GetAllIdentities();
			foreach (MyFactionDefinition factionDefinition in MyDefinitionManager.GetOfType<MyFactionDefinition>())
			{
				if (GetFactionByTag(factionDefinition.Tag) != null)
				{
					continue;
				}
				// The founder is the first identity whose display name equals the definition's
				// founder exactly; if none matches, a new identity is created with that name.
				MyIdentity founder = null;
				foreach (KeyValuePair<long, MyIdentity> item in allIdentities)
				{
					if (item.Value.DisplayName == factionDefinition.Founder)
					{
						founder = item.Value;
						break;
					}
				}
				if (founder == null)
				{
					founder = MyIdentities.Static.CreateIdentity(factionDefinition.Founder);
				}
				long id = founder.Id;
				// Any result other than `Ok` (e.g. the founder already leads another faction)
				// skips the rest of the setup for this definition.
				if (RequestCreateFaction(id, factionDefinition.Tag, factionDefinition.DisplayNameText) != 0)
				{
					continue;
				}
				// Looked up again because `RequestCreateFaction` returns only a result code.
				MyFaction factionByTag = GetFactionByTag(factionDefinition.Tag);
				factionByTag.SetPublicInformation(id, factionDefinition.DescriptionText);
				factionByTag.SetAcceptsMembers(id, factionDefinition.AcceptMembers);
				factionByTag.SetAutoAcceptMembers(id, factionDefinition.AutoAcceptMember);
				factionByTag.DefaultRelationship = factionDefinition.DefaultRelationship;
				if (factionDefinition.DefaultRanks != null)
				{
					// At most the first three rank names are applied, and each rank keeps the
					// permissions it already has.
					int rankCount = Math.Min(factionDefinition.DefaultRanks.Count, 3);
					for (int i = 0; i < rankCount; i++)
					{
						factionByTag.EditRank(id, i, factionDefinition.DefaultRanks[i], factionByTag.Ranks[i].Permissions);
					}
				}
				if (factionDefinition.DefaultBanner != null)
				{
					// The definition's single banner builder is reused for both banners; its
					// `BannerId` is overwritten before each `Init`, so the founder and the faction
					// keep their own ids while sharing the design.
					MyBannerComponent bannerComponent = MySession.Static.Components.Get<MyBannerComponent>();
					MyBannerComponent.Banner founderBanner = bannerComponent.TryGetOrCreateBanner(id);
					factionDefinition.DefaultBanner.BannerId = founderBanner.GetBannerBuilder().BannerId;
					founderBanner.Init(factionDefinition.DefaultBanner);
					MyBannerComponent.Banner factionBanner = bannerComponent.TryGetOrCreateBanner(factionByTag.FactionId);
					factionDefinition.DefaultBanner.BannerId = factionBanner.GetBannerBuilder().BannerId;
					factionBanner.Init(factionDefinition.DefaultBanner);
				}
			}
		}

		/// <summary>
		/// Skips legacy factions whose tag already exists or matches a faction definition, because
		/// definitions are created in `OnSessionReady`. `Add` throws if a legacy id is already in
		/// the dictionary.
		/// </summary>
		public void LoadLegacyBuilder(MyObjectBuilder_FactionCollection legacyCollection)
		{
			if (legacyCollection == null)
			{
				return;
			}
			if (legacyCollection.Factions != null)
			{
				IEnumerable<MyFactionDefinition> factionDefinitions = MyDefinitionManager.GetOfType<MyFactionDefinition>();
				foreach (MyObjectBuilder_Faction faction in legacyCollection.Factions)
				{
					if (GetFactionByTag(faction.Tag) != null)
					{
						continue;
					}
					bool isDefinedFaction = false;
					foreach (MyFactionDefinition item in factionDefinitions)
					{
						if (item.Tag.ToLower() == faction.Tag.ToLower())
						{
							isDefinedFaction = true;
							break;
						}
					}
					if (!isDefinedFaction)
					{
						MyFaction myFaction = MyFaction.CreateFactionFromLegacyOB(faction);
						if (myFaction != null)
						{
							m_factions.Add(myFaction.FactionId, myFaction);
						}
					}
				}
			}
		}

		public static event FactionCreatedDelegate OnFactionCreated;

		/// <summary>
		/// On a client the request goes to the server and `Pending` is returned. On the server the
		/// checks run in this order: membership, tag shorter than 3, name shorter than 5, duplicate
		/// tag, then duplicate name, both duplicate checks case-insensitive. The first failure
		/// wins, so tag "AB" with name "Bo" gives `InvalidTagLength`. Each failure is broadcast to
		/// clients and also raised locally.
		/// </summary>
		public FactionCreationResult RequestCreateFaction(long creatingPlayerId, string factionTag, string factionName)
		{
			if (!Sync.IsServer)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => RequestCreateFaction_Server, creatingPlayerId, factionTag, factionName);
				return FactionCreationResult.Pending;
			}
			MyFaction factionForPlayer = GetFactionForPlayer(creatingPlayerId);
			if (factionForPlayer != null)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationFailed, creatingPlayerId, FactionCreationResult.AlreadyInFaction);
				if (MyFactionManager.OnFactionCreated != null)
				{
					MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.AlreadyInFaction, null);
				}
				return FactionCreationResult.AlreadyInFaction;
			}
			if (factionTag.Length < 3)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationFailed, creatingPlayerId, FactionCreationResult.InvalidTagLength);
				if (MyFactionManager.OnFactionCreated != null)
				{
					MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.InvalidTagLength, null);
				}
				return FactionCreationResult.InvalidTagLength;
			}
			if (factionName.Length < 5)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationFailed, creatingPlayerId, FactionCreationResult.NameTooShort);
				if (MyFactionManager.OnFactionCreated != null)
				{
					MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.NameTooShort, null);
				}
				return FactionCreationResult.NameTooShort;
			}
			if (GetFactionByTag(factionTag) != null)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationFailed, creatingPlayerId, FactionCreationResult.DuplicateTag);
				if (MyFactionManager.OnFactionCreated != null)
				{
					MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.DuplicateTag, null);
				}
				return FactionCreationResult.DuplicateTag;
			}
			if (GetFactionByName(factionName) != null)
			{
				MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationFailed, creatingPlayerId, FactionCreationResult.DuplicateName);
				if (MyFactionManager.OnFactionCreated != null)
				{
					MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.DuplicateName, null);
				}
				return FactionCreationResult.DuplicateName;
			}
			// Withdraws any open applications, so the creator is not left applying to other
			// factions after founding one.
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				if (faction.Value.IsApplicant(creatingPlayerId))
				{
					faction.Value.CancelApplication(creatingPlayerId);
				}
			}
			long newFactionId = m_nextFactionId++;
			factionForPlayer = new MyFaction(newFactionId, creatingPlayerId, factionTag, factionName);
			m_factions.Add(factionForPlayer.FactionId, factionForPlayer);
			// Clients rebuild the faction from id, creator, tag and name; the locally raised event
			// carries the server's instance.
			MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FactionCreationSucceeded, factionForPlayer.FactionId, creatingPlayerId, factionTag, factionName);
			if (MyFactionManager.OnFactionCreated != null)
			{
				MyFactionManager.OnFactionCreated(this, creatingPlayerId, FactionCreationResult.Ok, factionForPlayer);
			}
			return FactionCreationResult.Ok;
		}

		/// <summary>
		/// Server-side entry point for a client's creation request; the result goes back to clients
		/// through the broadcasts.
		/// </summary>
		[Event(null, 461)]
		[Reliable]
		[Server]
		internal static void RequestCreateFaction_Server(long creatingPlayerId, string factionTag, string factionName)
		{
			Instance?.RequestCreateFaction(creatingPlayerId, factionTag, factionName);
		}

		[Event(null, 471)]
		[Reliable]
		[Broadcast]
		internal static void FactionCreationSucceeded(long factionId, long creatorId, string factionTag, string factionName)
		{
			MyFactionManager instance = Instance;
			if (instance == null)
			{
				return;
			}
			// Replaces any local faction with this id by a fresh one built only from the broadcast
			// fields.
			MyFaction myFaction = new MyFaction(factionId, creatorId, factionTag, factionName);
			instance.m_factions[factionId] = myFaction;
			if (MyFactionManager.OnFactionCreated != null)
			{
				MyFactionManager.OnFactionCreated(Instance, creatorId, FactionCreationResult.Ok, myFaction);
			}
		}

		[Event(null, 485)]
		[Reliable]
		[Broadcast]
		internal static void FactionCreationFailed(long creatingPlayerId, FactionCreationResult result)
		{
			if (MyFactionManager.OnFactionCreated != null)
			{
				MyFactionManager.OnFactionCreated(Instance, creatingPlayerId, result, null);
			}
		}

		public static event FactionDeletedDelegate OnFactionDeleted;

		/// <summary>
		/// Server only. Deletion succeeds only for an existing faction with no members; in every
		/// other case it returns false and nothing is broadcast.
		/// </summary>
		public bool DeleteFaction(long factionId)
		{
			if (!Sync.IsServer)
			{
				return false;
			}
			MyFaction value = null;
			if (!Factions.TryGetValue(factionId, out value))
			{
				return false;
			}
			if (value.Members.Count != 0)
			{
				return false;
			}
			if (!m_factions.Remove(factionId))
			{
				return false;
			}
			// Clients are told first, then local listeners.
			MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => DeleteFaction_Client, factionId);
			if (MyFactionManager.OnFactionDeleted != null)
			{
				MyFactionManager.OnFactionDeleted(this, factionId);
			}
			return true;
		}

		/// <summary>
		/// Clients drop the faction by id; a missing id is ignored, but the deletion event is still
		/// raised.
		/// </summary>
		[Event(null, 530)]
		[Reliable]
		[Broadcast]
		internal static void DeleteFaction_Client(long factionId)
		{
			MyFactionManager instance = Instance;
			if (instance == null)
			{
				return;
			}
			instance.m_factions.Remove(factionId);
			if (MyFactionManager.OnFactionDeleted != null)
			{
				MyFactionManager.OnFactionDeleted(Instance, factionId);
			}
		}

		/// <summary>
		/// Acts only when the result is the enum's zero value, and then cancels the applicant's
		/// open applications in every faction, including the one that processed it.
		/// </summary>
		private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, MyFaction.ProcessApplicationResult result, long applicantId)
		{
			if (result != 0)
			{
				return;
			}
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				MyFaction value = faction.Value;
				if (value.IsApplicant(applicantId))
				{
					value.CancelApplication(applicantId);
				}
			}
		}

		/// <summary>
		/// Stops at the first faction that lists the identity as a member.
		/// </summary>
		private void OnIdentityDeleted(long identity)
		{
			foreach (KeyValuePair<long, MyFaction> faction in m_factions)
			{
				MyFaction value = faction.Value;
				if (value.IsMember(identity))
				{
					value.LeaveFaction(identity);
					break;
				}
			}
		}

		/// <summary>
		/// Server only; players whose faction has a non-blank private information text get two chat
		/// lines, a welcome and that text, on the "House" channel.
		/// </summary>
		private void Static_OnPlayerCreated(MyPlayer player)
		{
			if (!Sync.IsServer || player.Identity == null)
			{
				return;
			}
			MyFaction factionForPlayer = GetFactionForPlayer(player.Identity.Id);
			if (factionForPlayer != null && !string.IsNullOrWhiteSpace(factionForPlayer.PrivateInformation))
			{
				MyChatSystem.Static.SendMessageToClient(player.Id.SteamId, MyStringHash.GetOrCompute("House"), 0uL, $"Welcome to {factionForPlayer.FactionName}");
				MyChatSystem.Static.SendMessageToClient(player.Id.SteamId, MyStringHash.GetOrCompute("House"), 0uL, $"Message of the day: {factionForPlayer.PrivateInformation}");
			}
		}

		/// <summary>
		/// Returns false only when the sender has no player or identity; every other path replies
		/// in chat and returns true.
		/// </summary>
		private bool SetMessageOfTheDay(ulong sender, string message, MyChatCommandType handledAsType)
		{
			MyPlayer player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(sender));
			if (player == null || player.Identity == null)
			{
				return false;
			}
			MyFaction factionForPlayer = GetFactionForPlayer(player.Identity.Id);
			if (factionForPlayer == null)
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_NotInAHouse));
				return true;
			}
			// Skips the six characters of "/hmotd" and trims the rest, so "/hmotd Hello " stores
			// "Hello".
			message = message.Substring(6).Trim();
			// With no text after the command, the current message is sent back instead of being
			// changed.
			if (string.IsNullOrEmpty(message))
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, factionForPlayer.PrivateInformation);
				return true;
			}
			MyFaction.Rank memberRank = factionForPlayer.GetMemberRank(player.Identity.Id);
			if (memberRank == null || !memberRank.Permissions.HasFlag(FactionPermission.EditPrivateInformation))
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.House_ChatCommand_MOTD_NoPermission));
				return true;
			}
			factionForPlayer.SetPrivateInformation(player.Identity.Id, message);
			MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.House_ChatCommand_MOTD_Updated));
			return true;
		}

		/// <summary>
		/// Like `SetMessageOfTheDay`, returns false only without a player or identity; the kick
		/// itself is decided by `MyFaction.KickMember`.
		/// </summary>
		private bool KickMember(ulong sender, string message, MyChatCommandType handledAsType)
		{
			MyPlayer player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(sender));
			if (player == null || player.Identity == null)
			{
				return false;
			}
			MyFaction factionForPlayer = GetFactionForPlayer(player.Identity.Id);
			if (factionForPlayer == null)
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Overview_NotInAHouse));
				return true;
			}
			MyFaction.Rank memberRank = factionForPlayer.GetMemberRank(player.Identity.Id);
			if (memberRank == null || !memberRank.Permissions.HasFlag(FactionPermission.Kick))
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Ranks_KickNoPermission_Dialog));
				return true;
			}
			// Skips "/hkick " (seven characters including the space); a shorter message leaves an
			// empty target name.
			string targetName = (message.Length >= 7 ? message.Substring(7) : string.Empty).Trim();
			MyIdentity kickedIdentity = null;
			DictionaryReader<long, MyIdentity> allIdentities = MyIdentities.Static.GetAllIdentities();
			foreach (KeyValuePair<long, MyIdentity> item in allIdentities)
			{
				// Picks the identity with the longest display name that the typed text starts
				// with, ignoring case, so names containing spaces still match. For the text
				// "Anna", both "Ann" and "Anna" match, and "Anna" is chosen.
				if (targetName.StartsWith(item.Value.DisplayName, StringComparison.InvariantCultureIgnoreCase) && (kickedIdentity == null || kickedIdentity.DisplayName.Length < item.Value.DisplayName.Length))
				{
					kickedIdentity = item.Value;
				}
			}
			if (kickedIdentity == null)
			{
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.House_ChatCommand_Kick_PlayerNotFound, targetName));
				return true;
			}
			// Replies use the name as typed, not the matched identity's name; any result without
			// its own case gets the generic cannot-kick message.
			switch (factionForPlayer.KickMember(player.Identity.Id, kickedIdentity.Id))
			{
			case MyFaction.KickMemberResult.Ok:
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.House_ChatCommand_Kick_PlayerKicked, targetName));
				break;
			case MyFaction.KickMemberResult.NoPermission:
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Ranks_KickNoPermission_Dialog));
				break;
			default:
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Kick_Tooltip_CannotKick));
				break;
			case MyFaction.KickMemberResult.CannotKickSelf:
				MyChatSystem.Static.SendMessageToClient(sender, MyChatSystem.SystemChannel, 0uL, VRage.MyTexts.GetString(MyMedievalTexts.ScreenFaction_Kick_Tooltip_CannotKickSelf));
				break;
			}
			return true;
		}
	}
}
