using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Session;
using Medieval.Entities.Components.Planet;
using Medieval.Entities.Components;
using Medieval.World;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Models;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Replication;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Definitions.Components.Entity;

namespace Medieval.Players
{
	[StaticEventOwner]
	[MyDependency(typeof(MyGravityProviderSystem))]
	[MySessionComponent(typeof(MyObjectBuilder_MedievalPlanetRespawnComponent), Override = typeof(MyRespawnComponent))]
	public class MyMedievalPlanetRespawnComponent : MyMedievalRespawnComponent
	{
		public readonly MyMedievalRespawnClientData ClientData = new MyMedievalRespawnClientData();

		/// <summary>
		/// This dictionary is only created on the server, so it must not be used on clients.
		/// </summary>
		private Dictionary<MyPlayer.PlayerId, UniformRespawnLocationId> m_serverClientLastRespawns;

		//  Planet respawning properties/fields
		private MyPlanet m_planet;
		private MyPlanetAreasComponent m_areas;
		private MyPlanetAreaOwnershipComponent m_areaOwnership;

		private MyPlanet Planet
		{
			get
			{
				// The first planet found is cached. If no planet exists yet, the lookup is
				// repeated on every access.
				if (m_planet == null)
				{
					var planets = MyPlanets.GetPlanets();
					if (planets.Count > 0)
						m_planet = planets[0];
				}

				return m_planet;
			}
		}

		private MyPlanetAreasComponent PlanetAreas
		{
			get
			{
				if (m_areas != null)
					return m_areas;

				if (Planet != null)
					Planet.Components.TryGet<MyPlanetAreasComponent>(out m_areas);

				return m_areas;
			}
		}

		private MyPlanetAreaOwnershipComponent PlanetAreaOwnership
		{
			get
			{
				if (m_areaOwnership != null)
					return m_areaOwnership;

				if (Planet != null)
					Planet.Components.TryGet<MyPlanetAreaOwnershipComponent>(out m_areaOwnership);

				return m_areaOwnership;
			}
		}
		public static MyMedievalPlanetRespawnComponent Static { get; private set; }

		public MyMedievalPlanetRespawnComponent()
		{
			if (Sync.IsServer)
			{
				// The dictionary uses the PlayerId comparer, so lookups do not depend on the
				// default equality of the struct.
				m_serverClientLastRespawns = new Dictionary<MyPlayer.PlayerId, UniformRespawnLocationId>(MyPlayer.PlayerId.Comparer);
			}
		}

		protected override void OnLoad()
		{
			base.OnLoad();

			// Static is set on load and cleared on unload. Static calls made outside that window
			// see null.
			Static = this;
		}
		protected override void OnUnload()
		{
			base.OnUnload();

			Static = null;
		}
		/// <summary>
		/// Every respawn must be under some identity
		/// </summary>
		private bool RespawnInPlayerControlledEntity(MyPlayer player)
		{
			if (player == null)
			{
				return false;
			}

			var controlledEntityOb = MyPlayerSavingHelper.LoadControlledEntity(player);
			if (controlledEntityOb == null)
			{
				return false;
			}

			if (!controlledEntityOb.PositionAndOrientation.HasValue)
			{
				// A saved character without a position gets a default spawn point before the
				// free-place search.
				var matrix = GetSpawnPosition(null);
				controlledEntityOb.PositionAndOrientation = new MyPositionAndOrientation(matrix);
			}

			var position = controlledEntityOb.PositionAndOrientation.Value.Position;
			var orientation = controlledEntityOb.PositionAndOrientation.Value.Orientation;
			var controlledEntityWorldMatrix = MatrixD.CreateWorld(position, orientation.Forward, orientation.Up);

			controlledEntityOb.PersistentFlags = VRage.ObjectBuilders.MyPersistentEntityFlags2.InScene;
			var size = GetModelSizeRadiusFromOb(controlledEntityOb);

			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Finding free place for " + player.Identity.DisplayName);
			// The first attempt keeps the saved position. Only if that is blocked does it fall
			// back to the identity's respawn points, and then to safezones.
			if (!CorrectSpawnPosition(size, ref controlledEntityWorldMatrix))
			{
				// Didnt find place for spawn, so try with respawn positions
				controlledEntityWorldMatrix = GetSpawnPosition(null, player.Identity.Id);

				if (!CorrectSpawnPosition(size, ref controlledEntityWorldMatrix))
				{
					MyLog.Default.Error("RespawnInPlayerControlledEntity: Impossible to spawn entity for player {0} ({1}). No place to spawn!", player.Id.SteamId, player.Identity.DisplayName);
					return false;
				}
			}

			var hasEntity = player.ControlledEntity != null;
			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: " + player.Identity.DisplayName + " has entity: " + hasEntity.ToString());
			MyEntity entity;
			if (hasEntity)
			{
				entity = player.ControlledEntity;
			}
			else
			{
				MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Creating new entity for " + player.Identity.DisplayName);
				entity = Scene.LoadEntity(controlledEntityOb, null, false);
				entity.Save = false;
			}

			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Setting position for " + player.Identity.DisplayName);
			entity.PositionComp.SetWorldMatrix(controlledEntityWorldMatrix);

			// Activate the entity
			if (!entity.InScene)
				Scene.ActivateEntity(entity);

			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Informing everyone "+player.Identity.DisplayName+" is spawning.");

			// We need to prioritize spawn area, so that clients can actually load it.
			MyMultiplayer.UpdateClientPosition(player, entity.PositionComp.WorldAABB.Center);

			// So that the client can actually be added to the scene.
			var entityReplicable = MyExternalReplicable.FindByObject(entity);
			if (entityReplicable != null)
				MyMultiplayer.ReplicateImmediately(entityReplicable);

			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Replicating entity components for " + player.Identity.DisplayName);
			// then, we replicate components before activating. So that we can be sure they are loaded on client.
			foreach (var c in entity.Components)
			{
				var cReplicable = MyExternalReplicable.FindByObject(c);
				if (cReplicable != null)
					MyMultiplayer.ReplicateImmediately(cReplicable);
			}

			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Setting control for " + player.Identity.DisplayName);
			// we gave control only when we know components are also loaded.
			if (!hasEntity && player.Identity.ControlledEntity != entity)
			{
				MyIdentities.Static.SetControlledEntity(player.Identity, entity);
			}

			//  This will avoid dying after spawning, because of velocity/friction in the air
			entity?.Get<MyCharacterDamageComponent>()?.AddTemporaryHealthImmunity(2f);

			// in case entity is character and was already set as control but wasnt spawned, timer may exist. So we kill it.
			MyLog.Default.WriteLine("RespawnInPlayerControlledEntity: Reviving " + player.Identity.DisplayName + " if necessary.");
			MyDeathComponent deathComponent = entity.Components.Get<MyDeathComponent>();
			// Only a character that already existed can carry a pending death timer. Revive
			// cancels it.
			if (hasEntity && deathComponent != null)
			{
				deathComponent.TryRevive();
			}

			return true;
		}

		private float GetModelSizeRadiusFromOb(MyObjectBuilder_EntityBase controlledEntityOb)
		{
			var controlledEntityContainerDef = MyDefinitionManager.Get<MyContainerDefinition>(new MyDefinitionId(controlledEntityOb.TypeId, controlledEntityOb.SubtypeId));
			if (controlledEntityContainerDef != null)
			{
				foreach (var component in controlledEntityContainerDef.Components)
				{
					if (component.Definition is MyModelComponentDefinition componentDef)
					{
						var model = MyModels.GetModelOnlyData(componentDef.Model);
						// The radius is half the diagonal of the bounding box of the first model
						// component. If no container definition is found, it falls back to 1.
						var boundingSize = 0.5f * model.BoundingBox.Size.Length();

						return boundingSize;
					}
				}
			}
			else
			{
				MyLog.Default.Error("Container definiton not existing for deserialized player character! Unable to get model data");
			}

			return 1f;
		}

		private bool RespawnInSelectedLocation(UniformRespawnLocationId? locationId, MyPlayer player)
		{
			if (!Sync.IsServer)
				return false;

			if (MySession.Static == null)
				return false;

			if (player == null)
			{
				return false;
			}

			var playerIdentity = MyPlayers.Static.GetIdentity(player);

			if (locationId.HasValue)
			{
				// An explicit location must exist and be valid for this identity. Otherwise
				// nothing spawns, and the caller's fallback applies.
				if (!ValidateRespawnEntity(locationId, playerIdentity.Id))
					return false;
			}

			bool hasControlledEntity = (playerIdentity.ControlledEntity != null);
			var worldPosition = GetSpawnPosition(locationId);

			var controlledEntityOb = MyPlayerSavingHelper.LoadControlledEntity(player);
			if (controlledEntityOb == null)
				return false;

			controlledEntityOb.PersistentFlags = VRage.ObjectBuilders.MyPersistentEntityFlags2.InScene;

			MyEntity entity;
			if (hasControlledEntity)
			{
				entity = playerIdentity.ControlledEntity;
			}
			else
			{
				entity = Scene.LoadEntity(controlledEntityOb, null, true);
				entity.Save = false;
				// The hue is 35..200 degrees scaled to 0..1. Saturation and value are small
				// offsets, -0.1..0.1 and -0.7..-0.5, because the color mask is relative rather
				// than absolute.
				Vector3 HSV = new Vector3((float)MyRandom.Instance.NextFloat(35f, 200f) / 360f, (float)MyRandom.Instance.NextFloat(-10f, 10f) / 100f, (float)MyRandom.Instance.NextFloat(-70f, -50f) / 100f);
				entity.ModelComp.SetColorMask(HSV);
			}
			IMyModel newEntityModel = entity.ModelComp.Model;

			// The result is ignored, so if no free place is found the character still spawns at
			// the unchanged position.
			CorrectSpawnPosition(0.5f * newEntityModel.BoundingBox.Size.Length(), ref worldPosition);

			entity.PositionComp.SetWorldMatrix(worldPosition);

			if (!hasControlledEntity)
			{
				MyIdentities.Static.SetControlledEntity(playerIdentity, entity);
			}

			var entityReplicable = MyExternalReplicable.FindByObject(entity);

			//	so that the client can actually be added to the scene.
			if (entityReplicable != null)
				MyMultiplayer.ReplicateImmediately(entityReplicable);

			//	then, we replicate components before activating. So that we can be sure they are loaded on client.
			foreach (var c in entity.Components)
			{
				var cReplicable = MyExternalReplicable.FindByObject(c);
				if (cReplicable != null)
					MyMultiplayer.ReplicateImmediately(cReplicable);
			}

			//  This will avoid dying after spawning, because of velocity/friction in the air
			entity?.Get<MyCharacterDamageComponent>()?.AddTemporaryHealthImmunity(2f);

			//	in case entity is character and was already set as control but wasnt spawned, timer existed. So we kill it.
			MyDeathComponent deathComponent = entity.Components.Get<MyDeathComponent>();
			if (hasControlledEntity && deathComponent != null)
				deathComponent.TryRevive();

			// The last chosen location is remembered and offered as the preselection on the next
			// respawn screen. A default spawn clears it.
			if (locationId.HasValue)
				m_serverClientLastRespawns[player.Id] = locationId.Value;
			else
				m_serverClientLastRespawns.Remove(player.Id);

			return true;
		}


		/// <summary>
		/// This will correct the spawn position, IF it exists in a blocked place.
		/// </summary>
		private static bool CorrectSpawnPosition(float characterSize, ref MatrixD worldMatrix)
		{
			// The search radius is 90% of the model's half-diagonal, so a character whose bounding
			// box diagonal is 2 m is tested as a 0.9 m sphere.
			characterSize *= 0.9f;

			//	First of all, moving spawn position a little bit above the ground, so we can effectively spawn below heightmap
			var spawnUpVector = worldMatrix.Up;
			spawnUpVector.Normalize();
			// Lifting the centre by the radius plus 1 cm puts the bottom of the test sphere just
			// above the given point, so a point at ground level is not rejected as overlapping the
			// terrain.
			var posCorrection = spawnUpVector * (characterSize + 0.01f);
			var centeredWorldMatrix = worldMatrix;
			centeredWorldMatrix.Translation = worldMatrix.Translation + posCorrection;

			//	Debug drawing, so that we can understand what is happening
			var orig = worldMatrix.Translation;
			var newPosition = worldMatrix.Translation;

			//	Trying to set a free place for further our stuff
			Vector3D? fixedPosition = MyEntities.FindFreePlace(worldMatrix.Translation + posCorrection, characterSize, 200, 15, 0.1f);
			if (fixedPosition.HasValue)
			{
				// Subtracting the same lift turns the found centre back into a foot position, plus
				// 1 cm of clearance. The orientation of the matrix is kept and only the
				// translation moves.
				worldMatrix.Translation = fixedPosition.Value - posCorrection + spawnUpVector * 0.01;
				newPosition = fixedPosition.Value;
			}

			if (MyDebugDrawSettings.ENABLE_DEBUG_DRAW)
			{
				MyRenderProxy.DebugDrawCapsule(orig, newPosition, characterSize, Color.Green, true);
				MyRenderProxy.DebugDrawSphere(orig, characterSize, Color.PaleVioletRed);
				MyRenderProxy.DebugDrawSphere(newPosition, characterSize, Color.LightGreen);
			}

			// False means no free place was found and the matrix is left unchanged. Callers can
			// then try another position.
			return fixedPosition.HasValue;
		}

		/// <summary>
		/// Returns free spawn position for willing player
		/// </summary>
		private MatrixD GetSpawnPosition(UniformRespawnLocationId? locationId, long? identityId = null)
		{
			Vector3D position = Vector3D.Zero;
			Vector3D forward, up;

			MyRespawnLocation targetLocation = null;

			//	Loads the respawn point, using the locationId.
			if (!locationId.HasValue || !TryGetLocation(locationId.Value, out targetLocation))
			{
				//	Trying to get player spawn location, if not found
				if (identityId.HasValue)
				{
					targetLocation = GetAllRespawns<MyRespawnLocation>(identityId)
						.FirstOrDefault().Item2;
				}

				//	Trying to return back safezone location
				if(targetLocation == null)
				{
					targetLocation = GetAllRespawns<MySafezoneRespawnLocation>().FirstOrDefault().Item2;
				}
			}

			//  if any of respawn locations was valid, we fill forward, up and position with them, else we do default
			if (targetLocation != null)
			{
				MatrixD targetLocationMatrix = targetLocation.SpawnMatrix;
				forward = targetLocationMatrix.Forward;
				up = targetLocationMatrix.Up;
				position = targetLocationMatrix.Translation;
				// On a planet the stored orientation is replaced: up points away from the planet
				// centre and forward is any perpendicular vector. Only the stored position is
				// kept.
				MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
				if (planet != null)
				{
					position = targetLocationMatrix.Translation;
					up = position - planet.PositionComp.GetPosition();
					up.Normalize();
					forward = Vector3D.CalculatePerpendicularVector(up);
				}
			}
			//	In case we didnt find any respawn point, we do a random box in maximum planet radius.
			else
			{
				MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
				if (planet == null)
				{
					// With no planet there is no surface to place on, so the origin with identity
					// orientation is returned.
					return MatrixD.Identity;
				}

				var planetCenter = planet.PositionComp.WorldVolume.Center;

				MySectorWeatherComponent weather = MySession.Static.Components.Get<MySectorWeatherComponent>();
				int maxAttempts = 15;
				for (int i = 0; i < maxAttempts; i++)
				{
					if (weather != null)
					{
						float deviationAngle = MathHelper.ToRadians(5f);
						float spawnReservedAngle = MathHelper.ToRadians(20f);
						float random = MyRandom.Instance.NextFloat(0f, MathHelper.ToRadians(40f));
						// The random angle covers 0 to 40 degrees. The first 20 degrees map to
						// -50..-30 and the rest to 30..50, so the band from -30 to 30 degrees
						// around the equator is never chosen. For example, 25 degrees gives 30 + 5
						// = 35.
						float moonState = MathHelper.ToRadians(-50f) + random;
						if (random > spawnReservedAngle)
						{
							random -= spawnReservedAngle;
							moonState = MathHelper.ToRadians(30f) + random;
						}

						float dayState = weather.GetDayAngle();
						// The spawn longitude follows the current day angle with a fixed 69 degree
						// offset and up to 5 degrees of jitter either way, so new spawns land in a
						// similar place relative to the sun.
						dayState += MathHelper.ToRadians(69f);
						dayState += MyRandom.Instance.NextFloat(-deviationAngle, deviationAngle);
						Vector3 SpawnDirection = new Vector3(1, 0, 0);
						SpawnDirection = Vector3.Transform(SpawnDirection, Matrix.CreateFromAxisAngle(Vector3.Forward, moonState));
						SpawnDirection = Vector3.Transform(SpawnDirection, Matrix.CreateFromAxisAngle(Vector3.Up, -dayState));

						position = (planet.PositionComp.WorldVolume.Center + SpawnDirection * planet.MaximumRadius);
					}
					else
					{
						position = (planet.PositionComp.WorldVolume.Center + MyUtils.GetRandomVector3Normalized() * planet.MaximumRadius);
					}

					position = planet.GetClosestSurfacePointGlobal(ref position);
					var distance = (position - planetCenter).Length();

					const float acceptanceNecessity = 0.3f;
					// A surface point is accepted only if it lies in the lowest 30% of the terrain
					// height range. With a minimum radius of 1000 and a maximum of 1100, the point
					// must be 1000..1030 from the centre. After 15 misses the last point tried is
					// used anyway.
					if (distance >= planet.MinimumRadius && distance <= planet.MinimumRadius + (planet.MaximumRadius - planet.MinimumRadius) * acceptanceNecessity)
						break;
				}

				// The final random point is nudged to a free 0.5 m spot, searching up to 20
				// attempts. If none is found the surface point is kept.
				Vector3D? freePosition = MyEntities.FindFreePlace(position, 0.5f, 20, 3);
				if (freePosition.HasValue)
				{
					position = freePosition.Value;
				}

				up = position - planet.PositionComp.GetPosition();
				up.Normalize();
				forward = Vector3D.CalculatePerpendicularVector(up);
			}

			var newWorldPosition = MatrixD.CreateWorld(position, forward, up);
			return newWorldPosition;
		}

		/// <summary>
		/// Get all  possible respawns (even from modded providers, if this mod is activated on the given server).
		/// This should be called only on server for any given player.
		/// 
		/// identityId - If present, only respawns visible by this identity will be returned.
		/// </summary>
		public IEnumerable<MyTuple<UniformRespawnProviderId, TRespawn>> GetAllRespawns<TRespawn>(long? identityId = null) where TRespawn : MyRespawnLocation
		{
			if (identityId.HasValue)
				return GetValidRespawns<TRespawn>(identityId.Value);
			else
				return GetRespawns<TRespawn>();
		}

		#region Client
		public override void RequestRespawnInSelectedLocation()
		{
			MyPlayer targetPlayer = MySession.Static.LocalHumanPlayer;
			if (targetPlayer == null || ClientData == null)
				return;

			MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => RespawnInSelectedLocation_Server, ClientData.SelectedRespawn, targetPlayer.Id);
		}

		/// <summary>
		/// Request respawn for some player. This will respawn the player if the character is dead.
		/// Server/solo only.
		/// </summary>
		public override void RequestRespawn(MyPlayer player)
		{
			// Respawn goes through Static rather than this instance, so it needs the component to
			// be loaded.
			Static.Respawn(player);
		}
		#endregion

		#region Server

		/// <summary>
		/// Gets player to respawn. 
		/// This is an actual respawning logic, which is pretty intuitive. First, if the player is alive for a while, he will spawn in his current alive entity.
		/// The second possibility is player PREVIOUSLY died, and now he haven't got any entity. 
		/// In this case we have to ensure he has some respawn anchor; safezone, safespots, etc...
		/// </summary>
		private void Respawn(MyPlayer player)
		{
			MyIdentity identity = player != null ? MyPlayers.Static.GetIdentity(player) : null;
			if (identity == null)
			{
				return;
			}

			MyPlayerStorageComponent playerStorageComponent = MySession.Static.Components.Get<MyPlayerStorageComponent>();
			if (playerStorageComponent != null)
			{
				MyObjectBuilder_PlayerStorage playerData = playerStorageComponent.GetPlayerData(player.Id);
				if (playerData.Entity != null && playerData.Entity.ComponentContainer != null)
				{
					MyDeathComponent deathComponent = null;
					if (player.ControlledEntity != null)
					{
						deathComponent = player.ControlledEntity.Components.Get<MyDeathComponent>();
					}

					// The saved character is reused unless it has a death component whose respawn
					// counter has reached zero. If reuse fails, the code goes on to choose a
					// respawn location.
					if ((deathComponent == null || deathComponent.RespawnCounter > 0f) && RespawnInPlayerControlledEntity(player))
					{
						return;
					}
				}
			}
			// Get all valid UniformRespawnLocationId
			Dictionary<UniformRespawnLocationId, MyRespawnLocation> respawnLocations = new Dictionary<UniformRespawnLocationId, MyRespawnLocation>(UniformRespawnLocationId.Comparer);
			foreach (var respawn in GetValidRespawns<MyRespawnLocation>(identity.Id))
			{
				// Each key combines the provider and the location id, so locations from different
				// providers do not collide.
				respawnLocations.Add(new UniformRespawnLocationId(respawn.Item1, respawn.Item2.Id.Value), respawn.Item2);
			}

			UniformRespawnLocationId? lastRespawnEntityId = null;
			if (m_serverClientLastRespawns.ContainsKey(player.Id))
			{
				lastRespawnEntityId = m_serverClientLastRespawns[player.Id];
			}

			MyLogExtensions.Info(MyLog.Default, "Player {0} ({1}) requesting to spawn, has {2} respawn locations available.", new object[]{player.Id.SteamId, player.Identity.DisplayName, respawnLocations.Count});
			MyLog.Default.IncreaseIndent();
			int locationIndex = 0;
			foreach (KeyValuePair<UniformRespawnLocationId, MyRespawnLocation> locationEntry in respawnLocations)
			{
				MyLogExtensions.Info(MyLog.Default, "({0}) {1}:{2}", new object[]{locationIndex++, locationEntry.Key, locationEntry.Value.Name});
			} MyLog.Default.DecreaseIndent();
			// In case client is ready, else lets respawn at random safezone
			Sync.Clients.TryGetClient(player, out MyNetworkClient networkClient);
			// When there are several choices the player is asked to pick one, and nothing spawns
			// here. The answer comes back through RespawnInSelectedLocation_Server.
			if (respawnLocations.Count > 1)
			{
				// With no network client, for example the local player in a solo game, the screen
				// is shown directly instead of raising a client event.
				if (networkClient == null)
				{
					ShowRespawnScreen_Implementation( respawnLocations, lastRespawnEntityId);
					return;
				}

				MyMultiplayer.RaiseStaticEvent((IMyEventOwner s) => ShowRespawnScreen_Implementation, respawnLocations, lastRespawnEntityId, networkClient.Endpoint);
				return;
			}
			else
			{
				UniformRespawnLocationId? respawnLocationId = null;
				if (respawnLocations.Count > 0)
				{
					respawnLocationId = new UniformRespawnLocationId?(respawnLocations.First<KeyValuePair<UniformRespawnLocationId, MyRespawnLocation>>().Key);
				}

				// Respawn in the only location, else fall back to a default one
				if (!Static.RespawnInSelectedLocation(respawnLocationId, player) && respawnLocationId != null)
				{
					Static.RespawnInSelectedLocation(null, player);
				}
				return;
			}
		}


		private bool ValidateRespawnEntity(UniformRespawnLocationId? locationId, long identityId)
		{
			if (!Sync.IsServer)
				return false;

			if (!locationId.HasValue)
				return false;

			MyRespawnLocation respawnLocation;
			if (!TryGetLocation(locationId.Value, out respawnLocation))
				return false;

			return respawnLocation.IsValidForIdentity(identityId);
		}

		[Event(null, 689)]
		[Reliable]
		[Client]
		private static void ShowRespawnScreen_Implementation([DynamicItem(false)] Dictionary<UniformRespawnLocationId, MyRespawnLocation> respawnLocations, UniformRespawnLocationId? lastRespawnEntityId)
		{
			Static.ClientData.ShowRespawnScreen(respawnLocations, lastRespawnEntityId);
		}

		[Event(null, 698)]
		[Reliable]
		[Server]
		private static void RespawnInSelectedLocation_Server(UniformRespawnLocationId? locationId, MyPlayer.PlayerId playerId)
		{
			MyPlayer targetPlayer = MyPlayers.Static.GetPlayer(playerId);
			// Remote requests are accepted only from the endpoint that owns the player, so one
			// client cannot respawn another client's player.
			if (MyEventContext.Current.IsLocallyInvoked == false)
			{
				MyNetworkClient client;
				if (targetPlayer == null ||
					!Sync.Clients.TryGetClient(targetPlayer, out client) ||
					MyEventContext.Current.Sender != client.Endpoint)
				{
					MyLogExtensions.Warning(MyLog.Default, "Possible cheater detected! Steam id: {0} ", new object[]{MyEventContext.Current.Sender.Value});
					return;
				}
			}
			Static.RespawnInSelectedLocation(locationId, targetPlayer);
		}
		#endregion
	}
}
