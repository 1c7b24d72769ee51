/*
 * Drives infinite world persistence views from player cameras. Each non-dedicated instance sends
 * its active camera position to the server through a static event once it has moved more than half
 * a chunk. The server stores that position per identity. Its scheduled Update then creates, moves
 * or destroys one view per player. Clients that become ready before their identity exists wait in
 * a pending list that Update retries. The server also hooks entity unloading so that fast or
 * isolated tagged entities get their own view component.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Session;
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Session;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using Medieval.Entities.Components.Character;
using Sandbox.Game.Players;
using VRage.Components.Entity.Camera;
using VRage.Engine;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.GameServices;
using VRage.Network;
using VRage.Session;
using VRageMath;

namespace Medieval.World.Persistence
{
	[StaticEventOwner, MySessionComponent(typeof(MyObjectBuilder_PersistenceViewers))]
	public class MyPersistenceViewers : MySessionComponent
	{
		/// <summary>
		/// When set to <c>false</c> will prevent observing camera locations to drive view range.
		/// </summary>
		public static bool UpdateCameraViews = true;

		public static bool UpdateCharacterViews = true;

		/// <summary>
		/// Per-identity state. It holds the last camera position reported by the client, plus the
		/// id and settings of the view built around it. An id of -1 means no view exists, and a NaN
		/// position means no camera is known.
		/// </summary>
		private class PlayerData
		{
			public MyIdentity Identity;
			public int CameraViewId;
			public MyInfiniteWorldPersistence.View CameraView = MyInfiniteWorldPersistence.View.Invalid;
			public Vector3D CameraPosition = new Vector3D(double.NaN);

			public PlayerData(MyIdentity identity)
			{
				Identity = identity;
				CameraViewId = -1;
			}
		}

		private readonly Dictionary<long, PlayerData> m_playerData = new Dictionary<long, PlayerData>(); 
		/// <summary>
		/// Client ids that became ready before an identity could be found for them.
		/// </summary>
		private readonly List<ulong> m_pendingPlayers = new List<ulong>();
		private int m_maxLod;
		private double m_chunkSize;

		private MyPersistenceViewersDefinition m_definition;
		private MyInfiniteWorldPersistence m_persistence;
		private Vector3D m_lastClientCamera;

		protected override void LoadDefinition(MySessionComponentDefinition definition)
		{
			base.LoadDefinition(definition);
			m_definition = (MyPersistenceViewersDefinition) definition;
		}

		protected override void OnLoad()
		{
			base.OnLoad();
			// Lets the static network handler reach this instance. OnUnload clears it again.
			m_static = this;

			// Only the server reads persistence settings and listens for clients joining and
			// leaving. The chunk size and max LOD drive both the movement thresholds and MakeView.
			if (Session.IsServer)
			{
				m_persistence = Session.Components.Get<MyInfiniteWorldPersistence>();
				m_chunkSize = m_persistence.Settings.GridSize;
				m_maxLod = m_persistence.Settings.MaxLod;

				if (MyMultiplayer.Static != null)
				{
					MyMultiplayer.Static.ClientReady += ClientReady;
					MyMultiplayer.Static.ClientLeft += ClientLeft;
				}

				Scheduler.AddScheduledUpdate(Update, 100);
			}

			if (!Session.IsDedicated)
			{
				Scheduler.AddScheduledUpdate(UpdateClient, 500);
			}
		}

		protected override void OnSessionReady()
		{
			base.OnSessionReady();

			// The local client of a hosting server is registered directly here and removed the
			// same way in OnUnload.
			if (Session.IsServer && Sync.Clients.LocalClient != null)
			{
				ClientReady(Sync.Clients.LocalClient.SteamUserId);
			}

			// Both updates run once right away instead of waiting for their first scheduled tick.
			if (!Session.IsDedicated)
			{
				UpdateClient(0);
			}

			if (Session.IsServer)
			{
				Update(0);
				m_persistence.Database.EntityUnloadCallback = EntityUnloadCallback;
			}
		}

		protected override void OnUnload()
		{
			base.OnUnload();

			if (Session.IsServer)
			{
				if (Sync.Clients.LocalClient != null)
				{
					ClientLeft(Sync.Clients.LocalClient.SteamUserId, MyChatMemberStateChangeEnum.Disconnected);
				}

				if (MyMultiplayer.Static != null)
				{
					MyMultiplayer.Static.ClientReady -= ClientReady;
					MyMultiplayer.Static.ClientLeft -= ClientLeft;
				}
			}

			m_static = null;
		}

		/// <summary>
		/// Returns true in three cases: the entity has no rigid body; it is at or below ballistic
		/// speed and shares an island or is inactive; or it carries none of the definition's tags.
		/// Otherwise it adds or reuses a persistence view component, configures it from the
		/// definition and returns false.
		/// </summary>
		private bool EntityUnloadCallback(MyEntity entity)
		{
			if (entity.Physics == null || entity.Physics.RigidBody == null) return true;

			if (entity.Physics.LinearVelocity.LengthSquared() <= m_definition.BallisticSpeedSq && (entity.Physics.RigidBody.GetIslandSize() > 1 || !entity.Physics.RigidBody.IsActive))
			{
				return true;
			}

			bool foundTag = false;
			foreach (var tag in entity.Tags)
			{
				if (m_definition.Tags.Contains(tag))
				{
					foundTag = true;
					break;
				}
			}

			if (!foundTag)
			{
				return true;
			}

			// Give each nearby interesting object a view to inflate their persistence far enough away from players so they stay out of the way of reloading chunks.
			var persistenceView = entity.Components.GetOrAdd<MyInfinitePersistenceViewComponent>();
			persistenceView.InflateLength = m_definition.ExtensionTime;
			persistenceView.RemoveOnSleep = m_definition.RemoveViewOnSleep;

			return false;
		}

		[Update(false)]
		private void UpdateClient(long millis)
		{
			var activeCamera = MyCameraComponent.ActiveCamera;
			// With no active camera the position is NaN. The distance comparison below is then
			// false, so nothing is sent.
			var cameraPosition = activeCamera != null ? activeCamera.GetPosition() : new Vector3D(double.NaN);

			// Spectator camera moved far enough since last update to update potential view extension area.
			double min = m_chunkSize * m_chunkSize / 4;
			// The threshold is half a chunk, squared. With a chunk size of 64 the threshold is
			// 1024, so a position is sent only after moving more than 32 units from the last one
			// sent.
			if (Vector3D.DistanceSquared(cameraPosition, m_lastClientCamera) > min)
			{
				m_lastClientCamera = cameraPosition;
				MyMultiplayer.RaiseStaticEvent(s => HandleSpectatorMovement_Client, cameraPosition);
			}
		}

		[Update(false)]
		private void Update(long unused)
		{
			if (m_pendingPlayers.Count > 0)
			{
				UpdatePendingPlayers();
			}

			// Same half-chunk rule as the client: with a chunk size of 64 the threshold is 1024,
			// so a view follows its camera only after a drift of more than 32 units.
			double threshold = m_chunkSize / 2;
			threshold *= threshold;

			foreach (var data in m_playerData.Values)
			{
				if (UpdateCameraViews)
				{
					if (data.CameraPosition.IsValid())
					{
						var oldPosition = data.CameraPosition;
						// A view is created lazily, the first time a valid camera position is
						// known for the player.
						if (data.CameraViewId < 0)
						{
							data.CameraView = MakeView(data.CameraPosition);
							data.CameraViewId = m_persistence.CreateView(data.CameraView);
						}
						else if (Vector3D.DistanceSquared(oldPosition, data.CameraView.Position) > threshold)
						{
							data.CameraView.Position = data.CameraPosition;
							m_persistence.UpdateView(data.CameraViewId, data.CameraView);
						}
					}
					else if (data.CameraViewId >= 0)
					{
						// An invalid (NaN) camera position removes any existing view.
						m_persistence.DestroyView(ref data.CameraViewId);
					}
				}
			}
		}

		private void UpdatePendingPlayers()
		{
			// Iterates backwards because RemoveAtFast moves the last element into the removed
			// slot, which this loop has already visited. An entry stays only while its identity is
			// unknown and its client is still connected.
			for (int i = m_pendingPlayers.Count - 1; i >= 0; --i)
			{
				ulong clientId = m_pendingPlayers[i];
				var identity = GetIdentity(clientId);
				if (identity != null)
				{
					// Found identity, adding data.
					CreatePlayerData(identity);
				}
				else if (Sync.Clients.HasClient(clientId))
				{
					// Not found yet, but client still exists.
					continue;
				}

				// ElseIf client disconnected without any identity having been loaded, simply discard the request.
				m_pendingPlayers.RemoveAtFast(i);
			}
		}

		private void ClientReady(ulong clientId)
		{
			var identity = GetIdentity(clientId);
			if (identity == null)
			{
				m_pendingPlayers.Add(clientId);
			}
			else
			{
				// Found identity, adding data.
				CreatePlayerData(identity);
			}
		}

		private void CreatePlayerData(MyIdentity identity)
		{
			// Repeated ready notifications for one identity keep the existing data and its view.
			if (!m_playerData.ContainsKey(identity.Id))
			{
				var data = new PlayerData(identity);
				m_playerData[identity.Id] = data;
			}
		}

		private void ClientLeft(ulong clientId, MyChatMemberStateChangeEnum unused)
		{
			var identity = GetIdentity(clientId);
			if (identity == null) return;

			PlayerData data;
			if (m_playerData.TryGetValue(identity.Id, out data))
			{
				// The view is destroyed before the entry is dropped, so it does not outlive its
				// player.
				m_persistence.DestroyView(ref data.CameraViewId);
				m_playerData.Remove(identity.Id);
			}
		}

		[Event, Reliable, Server]
		private static void HandleSpectatorMovement_Client(Vector3D position)
		{
			m_static.HandleSpectatorMovement(position);
		}

		private void HandleSpectatorMovement(Vector3D position)
		{
			MyIdentity identity;

			// A locally invoked event comes from the server's own client. Any other event is
			// resolved through its sender's client id.
			if (MyEventContext.Current.IsLocallyInvoked)
			{
				identity = Sync.Clients.LocalClient.GetPlayer().Identity;
			}
			else
			{
				identity = GetIdentity(MyEventContext.Current.Sender.Value);
			}

			if (identity == null) return;

			CameraMoved(identity.Id, position);
		}

		private void CameraMoved(long identityId, Vector3D position)
		{
			PlayerData data;
			if (m_playerData.TryGetValue(identityId, out data))
			{
				data.CameraPosition = position;
			}
		}

		private static MyIdentity GetIdentity(ulong clientId)
		{
			var player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(clientId));
			return player?.Identity;
		}

		/// <summary>
		/// Builds cumulative per-LOD ranges. LOD 0 covers CameraRange0 chunks, and each LOD i adds
		/// CameraRange times chunk size times 2^i. With chunk size 10, CameraRange0 2, CameraRange
		/// 1 and max LOD 2, the ranges are 20, 40 and 80.
		/// </summary>
		private MyInfiniteWorldPersistence.View MakeView(Vector3D position)
		{
			var ranges = new double[m_maxLod + 1];

			ranges[0] = m_chunkSize * m_definition.CameraRange0;
			for (int i = 1; i <= m_maxLod; ++i)
			{
				ranges[i] = ranges[i - 1] + m_definition.CameraRange * m_chunkSize * (1 << i);
			}

			return new MyInfiniteWorldPersistence.View { Position = position, PerLodRanges = ranges };
		}

		#region Serialization

		protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
		{
			base.Deserialize(objectBuilder);

			var builder = (MyObjectBuilder_PersistenceViewers) objectBuilder;
			// Restores the chunk size and max LOD that Serialize writes.
			m_maxLod = builder.MaxLod;
			m_chunkSize = builder.ChunkSize;
		}

		protected override bool IsSerialized { get { return true; } }

		protected override MyObjectBuilder_SessionComponent Serialize()
		{
			var builder = (MyObjectBuilder_PersistenceViewers) base.Serialize();
			builder.MaxLod = m_maxLod;
			builder.ChunkSize = m_chunkSize;
			return builder;
		}

		#endregion

		#region Static access

		private static MyPersistenceViewers m_static;

		#endregion
	}
}
