using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Factions;
using Sandbox.Engine.Platform;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.AI;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Components;
using VRage.Components.Interfaces;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.GameServices;
using VRage.Logging;
using VRage.Network;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems
{
	/// <summary>
	/// The core behind Watchdog, the anti-griefing tool. Monitors player movement and any potential actions that
	/// could constitute trespassing or griefing.
	/// </summary>
	[MySessionComponent(AlwaysOn = true)]
	[MyDependency(typeof(MyActionTrackingSystem))]
	public class MyWatchdogComponent : MySessionComponentBase
	{
		// The actual log object that monitoring things will be dumped into.
		private MyLog m_watchLog;

		/// <summary>
		/// Raised when a player enters an area that is owned by another identity.
		/// </summary>
		public delegate void TrespassDelegate(MyEntity trespasser, long controllingIdentity, long areaId, long areaOwnerIdentity);
		/// <summary>
		/// Handlers receive the moved entity, the identity controlling it, the packed area ID, and
		/// that area's owner identity. Raised only on the server, and only when an area with
		/// ownership info is entered by someone other than its owner.
		/// </summary>
		public event TrespassDelegate OnTrespassDetected;

		/// <summary>
		/// A cache of <see cref="MyEntity" /> and the player steam IDs to monitor. When a player with the corresponding steam ID
		/// moves something with the corresponding entity, their movements are dumped into the watch log.
		/// </summary>
		private Dictionary<ulong /* steamID */, MyEntity> m_monitoredPlayers = new Dictionary<ulong, MyEntity>();

		/// <summary>
		/// A cache of previous positions of players being watched in case they move after they are interrupted. We do not want to
		/// log things like going to a menu, returning, and an immediately dumping long logs from the position where they left.
		/// </summary>
		private Dictionary<long /* EntityID */, Tuple<Vector3D /* position */, long /* areaID */>> m_playerPositionCache = new Dictionary<long, Tuple<Vector3D, long>>();

		public override void BeforeStart()
		{
			base.BeforeStart();

			// Everything below runs only on the server, so clients never open the log or subscribe
			// to any hook. UnloadData must keep the same guard when it unsubscribes.
			if (Sync.IsServer)
			{
				// Create the log file.
				StringBuilder fileName = new StringBuilder("Watchlog");

				// Adjust the filename accordingly for dedicated servers.
				if (Game.IsDedicated)
				{
					// Dedicated servers get a timestamp in the name, so each run writes a new
					// file. Other hosts reuse a single Watchlog.log.
					fileName.Append("_");
					fileName.Append(new StringBuilder().GetFormatedDateTimeForFilename(DateTime.Now));
				}

				fileName.Append(".log");

				string path = Path.Combine(MySession.Static.DataPath, "Logfiles", fileName.ToString());

				// Create the Watchdog log.
				m_watchLog = new MyLog(true);
				m_watchLog.Init(path, MyFinalBuildConstants.GAME_VERSION_STRINGBUILDER);
				m_watchLog.WriteLine("Watchdog is now awake and monitoring the realms. Woof!");

				// Add diplomatic status logger.
				MyDiplomacyManager.OnDiplomaticStatusChanged += MyDiplomacyManager_OnDiplomaticStatusChanged;

				// We do a bunch of stuff from here, including setting up game hooks.
				if (MyIdentities.Static != null)
				{
					// Monitor all players with identities.
					MyIdentities.Static.OnControlChanged += OnControlChanged;
				}

				// MyMultiplayer.Static can be null in a single-player session. In that case nobody
				// can leave, and there is nothing to hook.
				if (MyMultiplayer.Static != null)
				{
					MyMultiplayer.Static.ClientLeft += Multiplayer_PlayerLeft;
				}

				// Monitor the local player, if there is one.
				if (Sync.MyId != 0)
				{
					// The host's own character is never announced through OnControlChanged at
					// startup, so it is registered here directly. If no character exists yet,
					// Monitor ignores the null.
					this.Monitor(Sync.MyId, Sandbox.Game.World.MySession.Static.LocalCharacter);
				}

				// Fetched after the dependency attribute has ensured the system exists. It is
				// still null-checked, because the system can return early without registering its
				// damage handler.
				m_actionTrackingSystem = MySession.Static.Components.Get<MyActionTrackingSystem>();

				if (m_actionTrackingSystem != null)
				{
					m_actionTrackingSystem.OnActionTriggered += OnActionTriggered;
				}

				MySession.Static.Persistence.SaveException += HandleSaveException;
			}
		}

		private void HandleSaveException(Exception exception)
		{
			if (MySession.Static.IsDedicated)
			{
				// The full exception goes only to the console. Chat players receive the generic
				// message, through sender 0 on the system channel.
				Console.WriteLine(exception.ToString());
				Console.WriteLine("Saving failed. Contact an administrator if this issue persists.");
				MyChatSystem.Static?.BroadcastMessage(MyChatSystem.SystemChannel, 0L, "Saving failed. Contact an administrator if this issue persists.");
			}
		}

		protected override void UnloadData()
		{
			if (Sync.IsServer)
			{
				MySession.Static.Persistence.SaveException -= HandleSaveException;

				MyDiplomacyManager.OnDiplomaticStatusChanged -= MyDiplomacyManager_OnDiplomaticStatusChanged;

				if (MyIdentities.Static != null)
				{
					// Stop monitoring players.
					MyIdentities.Static.OnControlChanged -= OnControlChanged;
				}

				// Remove certain hooks.
				if (MyMultiplayer.Static != null)
				{
					MyMultiplayer.Static.ClientLeft -= Multiplayer_PlayerLeft;
				}

				if (m_actionTrackingSystem != null)
				{
					// Clean up after yourself, sheesh.
					m_actionTrackingSystem.OnActionTriggered -= OnActionTriggered;
					m_actionTrackingSystem = null;
				}
			}

			// Checked outside the server guard because the log is only ever created on the server.
			// On a client m_watchLog stays null.
			if (m_watchLog != null)
			{
				// Close the log file.
				m_watchLog.WriteLine("Watchdog is going to sleep.");
				m_watchLog.Close();
				m_watchLog = null;
			}

			base.UnloadData();
		}

		private void MyDiplomacyManager_OnDiplomaticStatusChanged(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash oldStatus, MyStringHash newStatus)
		{
			// Unlike the other handlers, this does not check m_watchLog. It relies on being
			// subscribed only while the log exists, from BeforeStart until UnloadData.
			m_watchLog.Info("Diplomatic change: {0} set their status with {1} from {2} to {3}.", party1.ToString(), party2.ToString(), oldStatus.String, newStatus.String);
		}

		/// <summary>
		/// Handler function for when a character is possessed by an identity.
		/// </summary>
		/// <param name="identity">Identity taking control.</param>
		/// <param name="entity">Entity being controlled by the identity.</param>
		private void OnControlChanged(MyIdentity identity, MyEntity entity)
		{
			if (entity == null)
			{
				return;
			}

			// Control can pass to an identity that has no player (an AI, for example). Such
			// entities are skipped, so only real players are monitored.
			MyPlayer player = MyPlayers.Static.GetControllingPlayer(entity);

			if (player == null)
			{
				return;
			}

			// Monitor is keyed by SteamId. If a player takes control of a new entity, the
			// dictionary entry is overwritten, and the old entity's position hook is removed.
			this.Monitor(player.Id.SteamId, entity);
		}

		/// <summary>
		/// Handler function for when a player leaves.
		/// </summary>
		/// <param name="steamId">The player's steam ID.</param>
		/// <param name="stateChange">Info on why the player left. (Currently unused)</param>
		private void Multiplayer_PlayerLeft(ulong steamId, MyChatMemberStateChangeEnum stateChange)
		{
			// If the player left, clean them up from the monitor.
			this.Unmonitor(steamId);
		}

		/// <summary>
		/// Handler function for when a player's position changes.
		/// </summary>
		/// <param name="positionComp">The player's position.</param>
		private void PositionComp_OnPositionChanged(MyPositionComponentBase positionComp)
		{
			MyEntity entity = positionComp.Entity;
			// Unsubscribing from inside the handler stops closed entities from firing it again.
			// The dictionaries are cleaned up only when the player leaves.
			if (entity == null || entity.MarkedForClose)
			{
				// No longer needed. We'll remove it from monitoring elsewhere.
				positionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
				return;
			}

			MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(entity);
			if (identity == null)
			{
				return;
			}

			// Make sure the identity is part of a player, since fake identities exist.
			if (MyPlayers.Static.GetPlayer(identity) == null)
			{
				return;
			}

			// If we have a position for this player cached, we can track actual movement.
			Tuple<Vector3D, long> previousTuple;

			Vector3D position = positionComp.GetPosition();

			// The first sample only records a baseline position and area, so the first event never
			// reports a trespass. Unmonitor clears this entry, so a returning player starts over
			// with a fresh baseline.
			if (!m_playerPositionCache.TryGetValue(entity.EntityId, out previousTuple))
			{
				// Initialize the cached position for this player.
				long currentArea = -1;
				MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
				if (closestPlanet != null)
				{
					MyPlanetAreasComponent areasComp = closestPlanet.Get<MyPlanetAreasComponent>();
					if (areasComp != null)
					{
						currentArea = areasComp.GetArea(position - closestPlanet.GetPosition());
					}
				}

				// An area of -1 means no planet or no area component. Any later valid area will
				// differ from it, so that first move counts as an area change.
				m_playerPositionCache[entity.EntityId] = new Tuple<Vector3D, long>(position, currentArea);
				return;
			}

			// Movements shorter than 10 units are not worth logging.
			if ((previousTuple.Item1 - position).LengthSquared() < 100d)
			{
				// No change.
				return;
			}

			// The previous area is kept as the default. If no planet or area component is found,
			// areaId stays equal to the cached value, and no change is reported.
			long areaId = previousTuple.Item2;

			MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet != null)
			{
				MyPlanetAreasComponent areasComp = planet.Get<MyPlanetAreasComponent>();
				if (areasComp != null)
				{
					areaId = areasComp.GetArea(position - planet.GetPosition());
				}
			}

			// The trespass check runs only when the area ID changes. Moving around inside one
			// foreign area therefore logs and raises the event just once.
			if (areaId != previousTuple.Item2)
			{
				// In this branch, the player has changed their area.
				MyPlanetAreaOwnershipComponent areaOwnershipComp = planet?.Get<MyPlanetAreaOwnershipComponent>();

				if (areaOwnershipComp != null)
				{
					MyPlanetAreaOwnershipComponent.AreaInfo areaInfo = areaOwnershipComp.GetAreaInfo(areaId);

					// An owner of 0 (unclaimed) still differs from the player's ID. Any area that
					// has ownership info, including an unclaimed one, counts as a potential
					// trespass.
					if (areaInfo != null && areaInfo.Owner != identity.Id)
					{
						string areaDescription = this.GetAreaDescription(position, areaId);
						m_watchLog.Info("Potential trespass: {0} entered area {1}.", identity.DisplayName, areaDescription);

						OnTrespassDetected?.Invoke(entity, identity.Id, areaId, areaInfo.Owner);
					}
				}
			}

			// The cache is updated only after a move of at least 10 units. Smaller steps are
			// measured from the last stored position, not the last frame, so slow drift still gets
			// logged eventually.
			m_playerPositionCache[entity.EntityId] = new Tuple<Vector3D, long>(position, areaId);
		}

		// Keep track of actions where it matters.
		private MyActionTrackingSystem m_actionTrackingSystem;

		/// <summary>
		/// damagedEntity is always a grid or a character, and areaId is -1 when the planet has no
		/// areas component. The triggerType, triggerSubtype and triggerData unpacked below are not
		/// used in this handler.
		/// </summary>
		private void OnActionTriggered(MyEntity damagedEntity, long areaId, MyDamageInformation damageInfo)
		{
			string triggerType;
			string triggerSubtype;
			string triggerData;
			MyPlanetAreasComponent.UnpackAreaId(areaId, out triggerType, out triggerSubtype, out triggerData);

			MyIdentity damagedEntityIdentity = null;

			if (damagedEntity != null)
			{
				// Damage to AI-controlled entities is never logged. Only the attacker side gets a
				// "hostile AI" message.
				if (damagedEntity.Get<MyAiControllerComponent>() != null)
				{
					return;
				}

				// Try to get the identity of the damaged entity to better understand what happened.
				damagedEntityIdentity = MyIdentities.Static.GetIdentityFromEntity(damagedEntity);
			}

			MyIdentity damageInflictingIdentity = null;

			MyEntity damageInflictingEntity = damageInfo.Attacker;
			if (damageInflictingEntity != null)
			{
				damageInflictingIdentity = MyIdentities.Static.GetIdentityFromEntity(damageInflictingEntity);
			}

			string damagedObject = string.Empty;
			if (damagedEntity != null)
			{
				// First, check on the damaged object's ownership- If it's owned, then that's likely a good sign.
				if (damagedEntityIdentity != null)
				{
					damagedObject = damagedEntityIdentity.DisplayName;
				}

				// We need a description for the damaged object. We'll look in a few different places in case the object is a block
				// or an object from an external mod.
				if (String.IsNullOrWhiteSpace(damagedObject))
				{
					damagedObject = damagedEntity.DisplayNameText;
				}

				if (String.IsNullOrWhiteSpace(damagedObject))
				{
					if (damagedEntity.DefinitionId != null)
					{
						damagedObject = damagedEntity.DefinitionId.Value.ToString();
					}
				}

				if (String.IsNullOrWhiteSpace(damagedObject))
				{
					damagedObject = "Unknown Damaged Entity (" + damagedEntity + ")";
				}
			}
			else
			{
				damagedObject = "No Damaged Entity";
			}

			// If both ownerless, then it doesn't matter.
			if (damageInflictingEntity == null && damagedEntity == null)
			{
				return;
			}

			// At least one of the two entities is non-null here, because the case where both are
			// null returned above. The damaged entity's position is preferred.
			MyEntity validEntity = damagedEntity ?? damageInflictingEntity;

			if (validEntity.PositionComp == null)
			{
				return;
			}

			string areaDescription = GetAreaDescription(validEntity.GetPosition(), areaId);

			if (damageInflictingIdentity != null)
			{
				// An attacker identity can belong to an AI. The AI check runs first so that such
				// attacks are not logged under the identity's name.
				if (damageInflictingEntity.Get<MyAiControllerComponent>() != null)
				{
					m_watchLog.Info("Damage caused to object '{0}' in {1} by hostile AI with damage type: {2}.", damagedObject, areaDescription, damageInfo.Type.String);
					return;
				}

				m_watchLog.Info("Damage caused to object '{0}' in {1} by '{2}' with damage type: {3}", damagedObject, areaDescription, damageInflictingIdentity.DisplayName, damageInfo.Type.String);
				return;
			}

			if (damageInflictingEntity != null)
			{
				string damageInflictingObject = String.Empty;

				// This is always true, because the variable was just set to empty. Name lookup
				// starts from DisplayNameText, then tries the definition ID, and finally falls
				// back to ToString.
				if (String.IsNullOrWhiteSpace(damageInflictingObject))
				{
					damageInflictingObject = damageInflictingEntity.DisplayNameText;
				}

				if (String.IsNullOrWhiteSpace(damageInflictingObject))
				{
					if (damageInflictingEntity.DefinitionId != null)
					{
						damageInflictingObject = damageInflictingEntity.DefinitionId.Value.ToString();
					}
				}

				if (String.IsNullOrWhiteSpace(damageInflictingObject))
				{
					damageInflictingObject = "Unknown Attacking Entity (" + damageInflictingEntity + ")";
				}

				// The AI label replaces whatever name was found above, regardless of which
				// fallback supplied it.
				if (damageInflictingEntity.Get<MyAiControllerComponent>() != null)
				{
					damageInflictingObject = "Hostile AI";
				}

				m_watchLog.Info("Damage caused to object '{0}' in {1} by '{2}' with damage type: {3}", damagedObject, areaDescription, damageInflictingObject, damageInfo.Type.String);
				return;
			}

			m_watchLog.Info("Damage caused to object '{0}' in {1} with damage type: {2}.", damagedObject, areaDescription, damageInfo.Type.String);
		}

		/// <summary>
		/// Starts monitoring a player walking around.
		/// </summary>
		/// <param name="steamId">The player's steam ID.</param>
		/// <param name="myEntity">Entity being monitored/controlled.</param>
		private void Monitor(ulong steamId, MyEntity myEntity)
		{
			if (myEntity != null && myEntity.PositionComp != null)
			{
				// Detach the hook from any entity this player was monitored through before.
				MyEntity previousEntity;
				if (m_monitoredPlayers.TryGetValue(steamId, out previousEntity) && previousEntity.PositionComp != null)
				{
					previousEntity.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
				}

				// Add a hook so we can track position changes, then track the player as being monitored.
				myEntity.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
				myEntity.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;
				m_monitoredPlayers[steamId] = myEntity;

				// Try to get a name for the entity being monitored to better explain the logs.
				string entityName = myEntity.DisplayNameText;
				MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(myEntity);

				if (identity != null)
				{
					entityName = identity.DisplayName;
				}

				m_watchLog.Info("Now monitoring {0}: {1}", steamId, entityName);
			}
		}

		/// <summary>
		/// This undoes the watching of a player.
		/// </summary>
		/// <param name="steamId">The player's steam ID.</param>
		private void Unmonitor(ulong steamId)
		{
			// Does nothing for Steam IDs that were never monitored, such as clients whose
			// character was never controlled.
			if (m_monitoredPlayers.ContainsKey(steamId))
			{
				MyEntity controlledEntity = m_monitoredPlayers[steamId];
				string entityName = controlledEntity.DisplayNameText;
				MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(controlledEntity);

				if (identity != null)
				{
					entityName = identity.DisplayName;
				}

				m_watchLog.Info("Stopping monitoring of {0}: {1}", steamId, entityName);

				// This removes only the position cache for the entity currently mapped to this
				// player. Entries from earlier controlled entities are not removed.
				m_playerPositionCache.Remove(m_monitoredPlayers[steamId].EntityId);

				controlledEntity.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
				m_monitoredPlayers.Remove(steamId);
			}
		}

		/// <summary>
		/// Gets a description of an area, with its unpacked area ID, name and ownership, for reference by admins.
		/// </summary>
		/// <param name="position">The position used to find the planet.</param>
		/// <param name="areaId">The packed ID of the area to describe.</param>
		/// <returns>A string description of the area ID, the area's name and its owner.</returns>
		private string GetAreaDescription(Vector3D position, long areaId)
		{
			// The planet is looked up again from the position. It may not be the planet the areaId
			// came from, and a different planet would give unrelated ownership info.
			MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);

			if (planet == null)
			{
				return "[Invalid Position]";
			}

			MyPlanetAreaOwnershipComponent areaOwnershipComp = planet.Get<MyPlanetAreaOwnershipComponent>();

			if (areaOwnershipComp == null)
			{
				return "[Unownable Planet]";
			}

			string triggerType;
			string triggerSubtype;
			string triggerData;
			MyPlanetAreasComponent.UnpackAreaId(areaId, out triggerType, out triggerSubtype, out triggerData);

			MyPlanetAreaOwnershipComponent.AreaInfo areaInfo = areaOwnershipComp.GetAreaInfo(areaId);

			if (areaInfo != null)
			{
				string ownership = ", unclaimed";

				// An owner of 0 means unclaimed. If the owner identity cannot be found, the
				// description also falls back to "unclaimed".
				if (areaInfo.Owner != 0)
				{
					MyIdentity identity = MyIdentities.Static.GetIdentity(areaInfo.Owner);

					if (identity != null)
					{
						ownership = ", claimed by " + identity.DisplayName;
					}
				}
				
				return $"[{triggerType}, {triggerSubtype}, {triggerData} ({areaInfo.Name}){ownership}]";
			}

			// Areas with no ownership info are described as unclaimed, but without a name.
			return $"[{triggerType}, {triggerSubtype}, {triggerData}, unclaimed]";
		}
	}
}
