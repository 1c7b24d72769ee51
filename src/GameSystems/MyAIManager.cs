/*
 * Keeps a spatial index of every activated scene entity tagged "AI", answers geometric queries
 * against it, and decides whether a bot may spawn at a point. When the scene activates a tagged
 * entity, it is added to a dynamic AABB tree and its position changes are watched. A move only
 * queues the entity in a locked list, and the fixed update drains that list and refits each proxy
 * to a box widened by projected velocity. Deactivation removes the proxy, the mapping entry and
 * any queued move. Newly created humanoid bots are also enrolled in the faction their definition
 * names.
 */
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.AI;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Players;
using Sandbox.Game.WorldEnvironment.Modules;
using Medieval.GameSystems.Factions;
using Medieval.Entities.Components;
using Medieval.Entities.Components.AI;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Session;
using Medieval.Players;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Components;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Components;
using VRage.Library.Collections;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using System;

namespace Medieval.GameSystems
{
	[MySessionComponent(AlwaysOn = true)]
	public class MyAIManager : MySessionComponent
	{

		/// <summary>
		/// Looked up in the current session's component container on every access, so it yields
		/// null when there is no session.
		/// </summary>
		public static MyAIManager Instance { get => MySession.Static?.Components?.Get<MyAIManager>(); }

		public delegate void AITrackingChangedDelegate(MyEntity entity);
		public event AITrackingChangedDelegate OnAIAdded;
		public event AITrackingChangedDelegate OnAIRemoved;

		/// <summary>
		/// Only entities carrying this tag are tracked; the activation, deactivation and move
		/// handlers all check it first.
		/// </summary>
		public static readonly MyStringHash EntityTagAI = MyStringHash.GetOrCompute("AI");

		MyDynamicAABBTreeD m_aiTree = new MyDynamicAABBTreeD(MyConstants.GAME_PRUNING_STRUCTURE_AABB_EXTENSION, 1.0);
		/// <summary>
		/// Maps each tracked entity to its tree proxy id; Update and OnEntityLost touch the tree
		/// only for entities found here.
		/// </summary>
		Dictionary<MyEntity, int> m_aiTreeMapping = new Dictionary<MyEntity, int>();
		/// <summary>
		/// Entities whose position changed since the last update; every access locks the list
		/// itself. An entity that moves several times is queued several times, and each entry
		/// refits its proxy again.
		/// </summary>
		List<MyEntity> m_movedAI = new List<MyEntity>();

		public static float NearbyBotsRange = 400.0f;
		/// <summary>
		/// Squared to 90000 in IsPositionNearSafeArea; also the default radius of GetNearestPlayer.
		/// </summary>
		protected const double RequiredDistanceFromSafeArea = 300;

		protected override void OnLoad()
		{
			base.OnLoad();

			MySession.Static.Scene.EntityActivated += OnNewEntity;
			MySession.Static.Scene.EntityDeactivated += OnEntityLost;

			MyAIComponent.Static.BotCreatedEvent += Static_BotCreatedEvent;
		}

		protected override void OnUnload()
		{
			MySession.Static.Scene.EntityActivated -= OnNewEntity;
			MySession.Static.Scene.EntityDeactivated -= OnEntityLost;

			MyAIComponent.Static.BotCreatedEvent -= Static_BotCreatedEvent;

			// Handlers are detached before the mapping is cleared, because afterwards the tracked
			// entities could no longer be found.
			foreach (var kv in m_aiTreeMapping)
				kv.Key.PositionComp.OnPositionChanged -= OnEntityMoved;

			m_aiTree.Clear();
			m_aiTreeMapping.Clear();

			base.OnUnload();
		}

		/// <summary>
		/// Any missing piece (non-humanoid definition, blank tag, no faction manager, unknown
		/// faction, no identity) returns silently without joining a faction.
		/// </summary>
		private void Static_BotCreatedEvent(MyEntity bot, MyAgentDefinition botDefinition)
		{
			MyHumanoidBotDefinition botHumanoidDefinition = botDefinition as MyHumanoidBotDefinition;
			if (botHumanoidDefinition == null)
				return;
			if (string.IsNullOrWhiteSpace(botHumanoidDefinition.FactionTag))
				return;

			MyFactionManager factionManager = MyFactionManager.Instance;
			if (factionManager == null)
				return;

			MyFaction fac = factionManager.GetFactionByTag(botHumanoidDefinition.FactionTag);
			if (fac == null)
				return;

			MyIdentity botIdentity = MyIdentities.Static.GetIdentityFromEntity(bot);
			if (botIdentity != null)
				fac.ApplyForFaction(botIdentity.Id, true);
		}

		/// <summary>
		/// Physical entities get their world box stretched to include the translation five update
		/// steps ahead; e.g. with a 1/60 s step and velocity (6,0,0) the box grows to include
		/// translation plus (0.5,0,0).
		/// </summary>
		private BoundingBoxD GetEntityAABB(MyEntity entity)
		{
			BoundingBoxD aabb = entity.PositionComp.WorldAABB;
			if (entity.Physics != null)
			{
				var matrix = entity.WorldMatrix;
				Vector3D projectedPosition = matrix.Translation + entity.Physics.LinearVelocity * MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS * 5.0f;
				aabb = aabb.Include(ref projectedPosition);
			}
			return aabb;
		}

		[FixedUpdate(true, -1)]
		private void Update()
		{
			// The queue is copied and cleared under the lock, then processed outside it, so moves
			// reported during the tree updates wait only for the copy.
			var frameEntities = PoolManager.Get<List<MyEntity>>();

			lock (m_movedAI)
			{
				frameEntities.AddRange(m_movedAI);
				m_movedAI.Clear();
			}

			foreach (var entity in frameEntities)
			{
				// Entities deactivated after being queued are no longer mapped and are skipped.
				if (m_aiTreeMapping.TryGetValue(entity, out int treeId))
				{
					BoundingBoxD aabb = GetEntityAABB(entity);
					m_aiTree.MoveProxy(treeId, ref aabb, Vector3D.Zero);
				}
			}

			PoolManager.Return(ref frameEntities);
		}


		private void OnNewEntity(MyEntity entity)
		{
			if (entity.HasTag(EntityTagAI) == false)
				return;

			var aabb = GetEntityAABB(entity);
			int treeId = m_aiTree.AddProxy(ref aabb, entity, 0U, true);
			// The proxy id is kept so later moves and removal can address this proxy.
			m_aiTreeMapping[entity] = treeId;
			entity.PositionComp.OnPositionChanged += OnEntityMoved;
			OnAIAdded?.Invoke(entity);
		}

		private void OnEntityLost(MyEntity entity)
		{
			if (entity.HasTag(EntityTagAI) == false)
				return;

			// Entities that were never added to the tree are ignored.
			if (m_aiTreeMapping.TryGetValue(entity, out int treeId) == false)
				return;

			entity.PositionComp.OnPositionChanged -= OnEntityMoved;

			m_aiTreeMapping.Remove(entity);
			m_aiTree.RemoveProxy(treeId);
			lock (m_movedAI)
				m_movedAI.Remove(entity);
			OnAIRemoved?.Invoke(entity);
		}

		private void OnEntityMoved(MyPositionComponentBase positionComp)
		{
			if (positionComp.Entity.HasTag(EntityTagAI) == false)
				return;

			lock (m_movedAI)
				m_movedAI.Add(positionComp.Entity);
		}

		public IEnumerable<MyEntity> ActiveAI
		{
			get
			{
				// Returns the dictionary's live key collection, so enumerating it while AI is
				// activated or deactivated throws.
				return m_aiTreeMapping.Keys;
			}
		}

		public void GetTopmostEntities(List<MyEntity> result)
		{
			m_aiTree.GetAll(result, false);
		}

		/// <summary>
		/// Tree hits are appended first, then children inside the box from each entity's hierarchy.
		/// The count is captured before the loop, so appended children are not expanded again: with
		/// 2 hits, the first having 3 children, the list ends with 5 items and the loop stops at
		/// index 1.
		/// </summary>
		public void GetAllEntitiesInBox(ref BoundingBoxD box, List<MyEntity> result)
		{
			m_aiTree.OverlapAllBoundingBox(ref box, result, 0U, false);
			int i = 0;
			for (int count = result.Count; i < count; i++)
				if (result[i].Hierarchy != null)
					result[i].Hierarchy.QueryBounds(ref box, result);
		}

		public void GetTopmostEntitiesInBox(ref BoundingBoxD box, List<MyEntity> result)
		{
			m_aiTree.OverlapAllBoundingBox(ref box, result, 0U, false);
		}

		/// <summary>
		/// Same two-stage expansion as the box query, using the sphere.
		/// </summary>
		public void GetAllEntitiesInSphere(ref BoundingSphereD sphere, List<MyEntity> result)
		{
			m_aiTree.OverlapAllBoundingSphere(ref sphere, result, false);
			int i = 0;
			for (int count = result.Count; i < count; i++)
				if (result[i].Hierarchy != null)
					result[i].Hierarchy.QuerySphere(ref sphere, result);
		}

		public void GetTopMostEntitiesInSphere(ref BoundingSphereD sphere, List<MyEntity> result)
		{
			m_aiTree.OverlapAllBoundingSphere(ref sphere, result, false);
		}

		/// <summary>
		/// Returns tracked entities lying outside the sphere, without hierarchy expansion.
		/// </summary>
		public void GetTopMostEntitiesOutsideSphere(ref BoundingSphereD sphere, List<MyEntity> result)
		{
			m_aiTree.OverlapAllOutsideBoundingSphere(ref sphere, result, false);
		}

		/// <summary>
		/// Same two-stage expansion, with hierarchy hits appended as line-segment results.
		/// </summary>
		public void GetAllEntitiesInRay(ref LineD ray, List<MyLineSegmentOverlapResult<MyEntity>> result)
		{
			m_aiTree.OverlapAllLineSegment(ref ray, result, true);
			int i = 0;
			for (int count = result.Count; i < count; i++)
				if (result[i].Element.Hierarchy != null)
					result[i].Element.Hierarchy.QueryLine(ref ray, result);
		}

		public void GetTopmostEntitiesOverlappingRay(ref LineD ray, List<MyLineSegmentOverlapResult<MyEntity>> result)
		{
			m_aiTree.OverlapAllLineSegment(ref ray, result, true);
		}

		/// <summary>
		/// Counts entities in the sphere, hierarchy children included, whose behaviour's bot
		/// definition has the given alignment; entities without a behaviour or definition are not
		/// counted.
		/// </summary>
		public int GetNumberOfNearbyBots(Vector3D position, BotAlignment alignment, float thresholdDistance = 240f)
		{
			int numberOfBots = 0;
			BoundingSphereD searchSphere = new BoundingSphereD(position, thresholdDistance);

			List<MyEntity> entities = PoolManager.Get<List<MyEntity>>();
			GetAllEntitiesInSphere(ref searchSphere, entities);

			foreach (var entity in entities)
			{
				var behavior = entity.Get<MyBaseAIBehavior>();
				if(behavior?.BotDefinition != null && behavior.BotDefinition.Alignment == alignment)
					numberOfBots++;
			}
			PoolManager.Return(ref entities);

			return numberOfBots;
		}

		/// <summary>
		/// True when research is disabled, when no player in range has a research component (the
		/// maximum stays -1), or when the highest unlocked topic count in range reaches the
		/// threshold; players at 3 and 6 topics give 6 and pass a threshold of 5, while 3 alone
		/// fails.
		/// </summary>
		public bool IsPositionNearDevelopedPlayer(Vector3D position, int developedThreshold = 5, double distanceThreshold = 240d)
		{
			if (Sandbox.Game.World.MySession.Static.Settings.PlayersNeedResearch == false)
				return true;

			int maximumUnlockedTopics = -1;
			var players = MyPlayers.Static.GetAllPlayers();
			foreach (var player in players)
			{
				if (player.Value.ControlledEntity == null)
					continue;

				// Distances are compared squared: 240 becomes 57600.
				if (Vector3D.DistanceSquared(player.Value.ControlledEntity.PositionComp.WorldAABB.Center, position) >= distanceThreshold * distanceThreshold)
					continue;

				var research = player.Value.ControlledEntity.Get<MyResearchComponent>();
				if (research == null)
					continue;
				maximumUnlockedTopics = Math.Max(maximumUnlockedTopics, research.UnlockedTopics);
			}
			return maximumUnlockedTopics >= developedThreshold || maximumUnlockedTopics == -1;
		}

		public bool IsPositionNearSafeArea(Vector3D position)
		{
			// True as soon as any safe-zone respawn point lies strictly closer than 300.
			var safeLocations = MyMedievalPlanetRespawnComponent.Static.GetRespawns<MySafezoneRespawnLocation>();
			foreach (var loc in safeLocations)
			{
				var safeLocation = loc.Item2.SpawnMatrix.Translation;
				var diff = position - safeLocation;

				if (diff.LengthSquared() < RequiredDistanceFromSafeArea * RequiredDistanceFromSafeArea)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the closest controlled entity whose squared distance does not exceed the squared
		/// threshold, so one exactly at the threshold still counts; null when none qualifies.
		/// </summary>
		public MyEntity GetNearestPlayer(Vector3D position, double threshold = RequiredDistanceFromSafeArea)
		{
			MyEntity nearestPlayer = null;
			double minDist = double.MaxValue;
			
			double thresholdSq = threshold * threshold;
			var players = MyPlayers.Static.GetAllPlayers();
			foreach (var player in players)
			{
				var ent = player.Value.ControlledEntity;
				if (ent != null)
				{
					double distance = Vector3D.DistanceSquared(position, ent.PositionComp.WorldAABB.Center);
					if (distance > thresholdSq) continue;
					if (distance < minDist)
					{
						minDist = distance;
						nearestPlayer = ent;
					}
				}
			}
			
			return nearestPlayer;
		}

		/// <summary>
		/// Checks run in order: known definition, a player within the maximum spawn range, bot
		/// count near that player below MaximumBots; only hostile bots then face the hostile-AI
		/// setting, area-claim, research and safe-zone tests.
		/// </summary>
		public virtual bool ShouldSpawnAI(MyDefinitionId botDefinitionId, Vector3D spawnPosition)
		{
			MyAgentDefinition definition = MyDefinitionManager.Get<MyAgentDefinition>(botDefinitionId);
			if (definition == null)
			{
				return false;
			}

			// The direct cast throws if the session settings are not the medieval settings type.
			MyObjectBuilder_MedievalSessionSettings settings = (MyObjectBuilder_MedievalSessionSettings)Sandbox.Game.World.MySession.Static.Settings;

			MyEntity nearestPlayer = GetNearestPlayer(spawnPosition, MyBotSpawningEnvironmentModule.BOT_SPAWN_RANGE_MAX);
			if (nearestPlayer == null)
			{
				return false;
			}
			// Bots are counted around the nearest player, not the spawn point, within
			// NearbyBotsRange; with MaximumBots 10 and 10 same-alignment bots found, spawning is
			// refused.
			if (GetNumberOfNearbyBots(nearestPlayer.PositionComp.WorldAABB.Center, definition.Alignment, MyAIManager.NearbyBotsRange) >= settings.MaximumBots)
			{
				return false;
			}
			if (definition.Alignment == BotAlignment.Hostile)
			{
				if (!settings.EnableHostileAI)
				{
					return false;
				}
				MyAreaOwnershipSystem areaOwnership = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
				// Without an area ownership system the claim test is skipped.
				if (areaOwnership != null && !areaOwnership.IsAreaFreeForClaim(spawnPosition, null))
				{
					return false;
				}

				if (!IsPositionNearDevelopedPlayer(spawnPosition))
				{
					return false;
				}

				if (IsPositionNearSafeArea(spawnPosition))
				{
					return false;
				}
			}

			return true;
		}
	}
}
