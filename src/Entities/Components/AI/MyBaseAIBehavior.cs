/*
 * Drives an AI-controlled character on the server. The component gets its agent definition from
 * the bot-spawn event or from saved data, and when it enters the scene it checks for health and
 * that definition before it hooks pathfinding, damage, death and rotation events and starts its
 * first coroutine state. Behaviours run as coroutines on the coroutine component. ComputePath
 * fills a NavigationResult through an asynchronous pathfinding callback, and TraversePath then
 * drives the movement component frame by frame. LookAt stores a desired forward that the
 * rotation-indicator hook hands back to movement. Sight and hearing checks feed enemy selection,
 * and a scheduled occupancy check closes the entity when conditions no longer allow it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Medieval.GameSystems;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Utils;
using Sandbox.Game.AI.Pathfinding;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.AI;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Interfaces;
using VRage.Engine;
using VRage.Entities;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using Sandbox.Game.AI;

namespace Medieval.Entities.Components.AI
{
	/// <summary>
	/// Of the dependencies, only the coroutine component and the event bus are marked critical. The
	/// stat, damage-receiver and movement hooks are null-checked before use, while the coroutine
	/// helpers use m_movementComponent and PathFindingLayer without checks.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_BaseAIBehavior))]
	[MyDependency(typeof(MyCoroutineComponent), Critical = true)]
	[MyDependency(typeof(MyComponentEventBus), Critical = true)]
	[MyDependency(typeof(MyCharacterMovementComponent))]
	[MyDependency(typeof(MyEntityStatComponent))]
	[MyDependency(typeof(MyAnimationControllerComponent))]
	[MyDependency(typeof(MyEntityTerrainProviderComponent))]
	public class MyBaseAIBehavior : MyAiControllerComponent, IMyComponentEventProvider
	{
		public enum AIAlignment
		{
			Neutral,

			Friendly,

			Hostile
		}

		/// <summary>
		/// ComputePath fills this from the pathfinding callback. IsDone turns true once the
		/// callback fires, even if the path is null, so callers must still check ComputedPath or
		/// IsValid.
		/// </summary>
		protected class NavigationResult
		{
			public IMyPath ComputedPath { get; internal set; }

			public bool IsDone { get; internal set; }

			public bool IsValid => IsDone && ComputedPath != null && ComputedPath.IsValid;

			public void Reset()
			{
				IsDone = false;
				ComputedPath = null;
			}
		}

		[Automatic]
		protected readonly MyComponentEventBus m_eventBus;

		[Automatic]
		protected readonly MyCharacterMovementComponent m_movementComponent;

		[Automatic]
		protected readonly MyEntityStatComponent m_statComponent;

		[Automatic]
		protected readonly MyCoroutineComponent m_coroutineComponent;

		[Automatic]
		protected readonly MyAnimationControllerComponent m_animationController;

		[Automatic]
		protected readonly IMyDamageReceiver m_damageReceiver;

		[Automatic]
		protected readonly MyEntityTerrainProviderComponent m_terrainProviderComponent;

		/// <summary>
		/// Wander sets this to walking and FleeFromEnemy sets it to running before they traverse.
		/// TraversePath reads it only through MovementSpeed, so a subclass overriding MovementSpeed
		/// takes precedence over these assignments.
		/// </summary>
		protected MyCharacterMovementModifier m_movementSpeed = MyCharacterMovementModifier.Running;

		/// <summary>
		/// The definition for all the fixed properties of this AI.
		/// </summary>
		public MyBaseAIBehaviorDefinition AIDefinition { get; private set; }

		/// <summary>
		/// The bot definition obtained from the AI Director. 
		/// </summary>
		public MyAgentDefinition BotDefinition { get; private set; }

		/// <summary>
		/// The pathfinding of the game.
		/// </summary>
		protected MyRDPathfinding PathFinding { get; private set; }

		protected MyRDPathfindingLayer PathFindingLayer { get; private set; }

		/// <summary>
		/// LastPosition and LastPositionTime record the last time TraversePath saw the entity
		/// advance by MinimumMoveDistance. IsMoving measures elapsed game time against this
		/// timestamp.
		/// </summary>
		protected Vector3D LastPosition { get; private set; }

		protected TimeSpan LastPositionTime { get; private set; }

		protected MyEntityStat Health => m_statComponent?.GetHealth();

		protected virtual IEnumerator InitialState => Idle();

		protected virtual MyCharacterMovementModifier MovementSpeed => m_movementSpeed;

		/// <summary>
		/// TraversePath compares this with a squared distance, so the default of 0.1 means about
		/// 0.32 units of actual travel.
		/// </summary>
		protected virtual double MinimumMoveDistance => 0.1;

		/// <summary>
		/// If no qualifying movement happens for longer than this, IsMoving turns false and
		/// TraversePath ends through HandleStuck.
		/// </summary>
		protected virtual TimeSpan StuckTime => TimeSpan.FromSeconds(0.5);

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// The cast throws if the component is given a definition of another type.
			AIDefinition = (MyBaseAIBehaviorDefinition)definition;
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			// Spawn and close hooks are added only on the server. Removal detaches them
			// unconditionally.
			if (Sync.IsServer)
			{
				// This captures the agent definition before this entity enters the scene. Without
				// it, or a saved id restored by Deserialize, BotDefinition stays null and
				// OnAddedToSceneInternal closes the entity.
				MyBotDefinition.OnBeforeBotSpawned += HandleBotSpawn;
				base.Entity.OnMarkForClose += OnMarkedForClose;
			}
		}

		protected override void OnBeforeRemovedFromContainerInternal()
		{
			MyBotDefinition.OnBeforeBotSpawned -= HandleBotSpawn;
			base.Entity.OnMarkForClose -= OnMarkedForClose;
			base.OnBeforeRemovedFromContainerInternal();
		}

		protected override void OnAddedToSceneInternal()
		{
			// Order matters here. A missing health stat leaves the behaviour inert, because
			// base.OnAddedToSceneInternal is never called. A missing bot definition closes the
			// entity instead of starting it.
			if (Health == null)
			{
				this.GetLogger(AIDefinition).Error($"AI {AIDefinition.Id} is missing health stat! Behavior disabled.");
			}
			else if (BotDefinition == null)
			{
				base.Entity.Close();
			}
			else
			{
				base.OnAddedToSceneInternal();
				if (Sync.IsServer)
				{
					// Pathfinding is resolved only here and only on the server, so the path and
					// movement coroutines depend on this having run.
					PathFinding = MySession.Static.Components.Get<MyRDPathfinding>();
					PathFindingLayer = PathFinding.GetLayer(AIDefinition.PathfindingLayerId);
					if (m_statComponent != null)
					{
						m_statComponent.RegisterOnDiedEvent(OnAIDied);
					}
					if (m_damageReceiver != null)
					{
						m_damageReceiver.DamageTaken += HandleTakeDamage;
					}
					if (m_movementComponent != null)
					{
						m_movementComponent.RotationIndicatorHandler += HandleRotationIndicator;
					}
					// InitialState calls Idle() or an override on every read, so the null check
					// and StartCoroutine each produce a separate enumerator, and only the second
					// one runs.
					if (InitialState != null)
					{
						this.StartCoroutine(InitialState);
					}
					// A negative MaxAITolerance turns off the occupancy check entirely.
					if (BotDefinition.MaxAITolerance >= 0)
					{
						AddScheduledCallback(CheckOccupancy, 1L);
					}
				}
			}
		}

		[Update(false)]
		protected virtual void CheckOccupancy(long deltaFrames)
		{
			Vector3D position = base.Entity.GetPosition();
			MyEntity nearestPlayer = MyAIManager.Instance.GetNearestPlayer(position, MyAIManager.NearbyBotsRange);
			if (nearestPlayer == null)
			{
				base.Entity.Close();
				return;
			}
			int numberOfNearbyBots = MyAIManager.Instance.GetNumberOfNearbyBots(nearestPlayer.GetPosition(), BotDefinition.Alignment, MyAIManager.NearbyBotsRange);
			MyObjectBuilder_MedievalSessionSettings myObjectBuilder_MedievalSessionSettings = Sandbox.Game.World.MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
			if (numberOfNearbyBots > myObjectBuilder_MedievalSessionSettings.MaximumBots + BotDefinition.MaxAITolerance)
			{
				base.Entity.Close();
			}
			else if (!myObjectBuilder_MedievalSessionSettings.EnableHostileAI && BotDefinition.Alignment == BotAlignment.Hostile)
			{
				base.Entity.Close();
			}
		}

		/// <summary>
		/// Detaches the handlers added in OnAddedToSceneInternal so that a removed entity no longer
		/// reacts to death, damage or rotation.
		/// </summary>
		public override void OnRemovedFromScene()
		{
			if (m_statComponent != null)
			{
				m_statComponent.UnregisterOnDiedEvent(OnAIDied);
			}
			if (m_damageReceiver != null)
			{
				m_damageReceiver.DamageTaken -= HandleTakeDamage;
			}
			if (m_movementComponent != null)
			{
				m_movementComponent.RotationIndicatorHandler -= HandleRotationIndicator;
			}
			base.OnRemovedFromScene();
		}

		public override bool IsSerialized => true;

		/// <summary>
		/// Only the agent definition id is added to the saved data, so a loaded entity can get its
		/// definition back without the spawn event.
		/// </summary>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_EntityComponent myObjectBuilder_EntityComponent = base.Serialize(copy);
			MyObjectBuilder_BaseAIBehavior myObjectBuilder_BaseAIBehavior = (MyObjectBuilder_BaseAIBehavior)myObjectBuilder_EntityComponent;
			myObjectBuilder_BaseAIBehavior.BotDefinition = BotDefinition?.Id;
			return myObjectBuilder_EntityComponent;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			if (builder is MyObjectBuilder_BaseAIBehavior { BotDefinition: var instantiatedBotDefinition } myObjectBuilder_BaseAIBehavior)
			{
				// When no id was saved, BotDefinition keeps its current value.
				if (instantiatedBotDefinition.HasValue)
				{
					BotDefinition = MyDefinitionManager.Get<MyAgentDefinition>(instantiatedBotDefinition.Value);
				}
			}
		}

		public bool IsMoving()
		{
			// This returns true for StuckTime after the last recorded progress. TraversePath
			// resets the timestamp when it starts, so a fresh traversal counts as moving for that
			// long.
			return MySession.Static.ElapsedGameTime - LastPositionTime < StuckTime;
		}

		/// <summary>
		/// Base method for detecting the alignment of any entity, default is netural.
		/// This method should be overriden.
		/// </summary>
		public virtual AIAlignment GetAlignment(MyEntity otherEntity)
		{
			return AIAlignment.Neutral;
		}

		/// <summary>
		/// The checks run in order: raw sight range, vision cone, crouch penalty, then a ray cast.
		/// The cone test compares the dot product of the unit direction with forward against
		/// VisionCone, so the default 0.3 allows targets within about 72.5 degrees of forward.
		/// </summary>
		protected virtual bool CanSee(MyEntity otherEntity)
		{
			float effectiveSightRange = AIDefinition.SightRange;
			Vector3D worldPosition = base.Entity.PositionComp.WorldAABB.Center;
			Vector3D seenPosition = otherEntity.PositionComp.WorldAABB.Center;
			double seenDistanceSq = Vector3D.DistanceSquared(worldPosition, seenPosition);
			if (seenDistanceSq > (double)(AIDefinition.SightRange * AIDefinition.SightRange))
			{
				return false;
			}
			if (Vector3D.Dot(Vector3D.Normalize(seenPosition - worldPosition), base.Entity.PositionComp.WorldMatrix.Forward) < (double)AIDefinition.VisionCone)
			{
				return false;
			}
			if (otherEntity.Get<MyCharacterMovementComponent>() is MyCharacterMovementComponent myCharacterMovementComponent && myCharacterMovementComponent.IsCrouching)
			{
				// A crouching target is seen only within a tenth of the sight range. With a
				// SightRange of 30, that is 3 units, so a crouched target at 5 units is missed.
				effectiveSightRange = Math.Min(effectiveSightRange, AIDefinition.SightRange * 0.1f);
			}
			if (seenDistanceSq > (double)(effectiveSightRange * effectiveSightRange))
			{
				return false;
			}
			// The target counts as blocked only when something other than the target is hit; a ray
			// that hits nothing leaves it visible.
			MyPhysicsSandbox.HitInfo? hitInfo = MyPhysicsSandbox.CastRay(worldPosition, seenPosition, 0);
			if (hitInfo.HasValue && hitInfo.Value.HkHitInfo.GetHitEntity() != otherEntity)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only moving entities that have a movement component can be heard. The gait then scales
		/// the range, but the first check still caps everything at HearingRange.
		/// </summary>
		public virtual bool CanHear(MyEntity otherEntity)
		{
			Vector3D worldPosition = base.Entity.PositionComp.WorldAABB.Center;
			Vector3D heardPosition = otherEntity.PositionComp.WorldAABB.Center;
			double heardDistanceSq = Vector3D.DistanceSquared(worldPosition, heardPosition);
			if (heardDistanceSq > (double)(AIDefinition.HearingRange * AIDefinition.HearingRange))
			{
				return false;
			}
			if (!(otherEntity.Get<MyCharacterMovementComponent>() is MyCharacterMovementComponent myCharacterMovementComponent))
			{
				return false;
			}
			if (Vector3.IsZero(otherEntity.Physics.LinearVelocity))
			{
				return false;
			}
			float gaitHearingRange = 0f;
			if (myCharacterMovementComponent.IsCrouching)
			{
				// A crouching target gets a range of zero, so it is heard only at a distance of
				// exactly zero.
				gaitHearingRange = 0f;
			}
			else if (myCharacterMovementComponent.IsWalking)
			{
				gaitHearingRange = AIDefinition.HearingRange * 0.5f;
			}
			else if (myCharacterMovementComponent.IsRunning)
			{
				gaitHearingRange = AIDefinition.HearingRange;
			}
			else
			{
				// Any other gait doubles the range, but the earlier HearingRange check caps it, so
				// this case behaves like full range. Example: with a HearingRange of 30, a walking
				// target at 20 units is not heard, since its walking range is 15.
				gaitHearingRange = AIDefinition.HearingRange * 2f;
			}
			if (heardDistanceSq > (double)(gaitHearingRange * gaitHearingRange))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sight is tried first, then hearing. Either one makes the entity aware.
		/// </summary>
		public virtual bool IsAwareOf(MyEntity otherEntity)
		{
			if (CanSee(otherEntity))
			{
				return true;
			}
			if (CanHear(otherEntity))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs only when the entity closes with zero health. It removes the control link and
		/// deletes the identity tied to the closing entity.
		/// </summary>
		private void OnMarkedForClose(MyEntity closingEntity)
		{
			if (Health <= 0f)
			{
				MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(closingEntity);
				if (identityFromEntity != null)
				{
					MyIdentities.Static.SetControlledEntity(identityFromEntity, null);
					MyIdentities.Static.DeleteIdentity(identityFromEntity);
				}
			}
		}

		/// <summary>
		/// The handler removes itself after matching its own entity, so later spawns of other bots
		/// are ignored.
		/// </summary>
		private void HandleBotSpawn(MyEntity botEntity, MyBotDefinition definition)
		{
			if (botEntity != base.Entity)
			{
				return;
			}
			BotDefinition = definition as MyAgentDefinition;
			MyBotDefinition.OnBeforeBotSpawned -= HandleBotSpawn;
		}

		private void OnAIDied(MyEntity entity)
		{
			if (entity == base.Entity)
			{
				// Coroutines are stopped before HandleDeath runs, so an override that skips the
				// base call still ends every running behaviour.
				m_statComponent.UnregisterOnDiedEvent(OnAIDied);
				m_coroutineComponent.StopAllCoroutines();
				HandleDeath();
			}
		}

		protected virtual void HandleDeath()
		{
			m_coroutineComponent.StopAllCoroutines();
		}

		protected virtual void HandleTakeDamage(MyDamageInformation damageInformation)
		{
		}

		/// <summary>
		/// Stays the zero vector until LookAt first runs, and that zero value is what the rotation
		/// hook passes on until then.
		/// </summary>
		private Vector3 m_desiredForward = Vector3.Zero;

		/// <summary>
		/// This overwrites the forced forward on every call, which is how LookAt's result reaches
		/// the movement component.
		/// </summary>
		protected virtual void HandleRotationIndicator(MyCharacterMovementComponent movementComp, ref Vector2 rotationIndicator, ref Vector3? forcedForward)
		{
			forcedForward = m_desiredForward;
		}

		/// <summary>
		/// Base method for starting the next subroutine on the terminal state.
		/// This method needs overriden.
		/// </summary>
		protected virtual MyCoroutine StartNextIdleRoutine()
		{
			return new MyCoroutine(Idle());
		}

		/// <summary>
		/// Candidates must be hostile by GetAlignment and perceived by IsAwareOf. The nearest
		/// distance carries over from the player pass to the AI pass, so an AI entity must be at
		/// least as close as the chosen player. On equal distances the later candidate wins. The
		/// result is null when nothing qualifies.
		/// </summary>
		protected MyEntity GetNearestDetectableEnemy(bool findPlayers = true, bool findAI = true)
		{
			Vector3D worldPosition = base.Entity.PositionComp.WorldAABB.Center;
			MyEntity result = null;
			double nearestDistanceSq = double.MaxValue;
			if (findPlayers)
			{
				// Players are scanned without a range limit; only perception restricts them.
				foreach (KeyValuePair<MyPlayer.PlayerId, MyPlayer> allPlayer in MyPlayers.Static.GetAllPlayers())
				{
					MyEntity controlledEntity = allPlayer.Value.ControlledEntity;
					if (controlledEntity == null)
					{
						continue;
					}
					Vector3D playerPosition = controlledEntity.PositionComp.WorldAABB.Center;
					double playerDistanceSq = Vector3D.DistanceSquared(worldPosition, playerPosition);
					if (!(playerDistanceSq > nearestDistanceSq) && GetAlignment(controlledEntity) == AIAlignment.Hostile && IsAwareOf(controlledEntity))
					{
						result = controlledEntity;
						nearestDistanceSq = playerDistanceSq;
					}
				}
			}
			if (findAI)
			{
				// The pooled list is handed back after the scan. The AI pass searches only within
				// DetectionRange.
				List<MyEntity> nearbyEntities = PoolManager.Get<List<MyEntity>>();
				BoundingSphereD boundingSphere = new BoundingSphereD(worldPosition, AIDefinition.DetectionRange);
				MyAIManager.Instance.GetAllEntitiesInSphere(ref boundingSphere, nearbyEntities);
				foreach (MyEntity item in nearbyEntities)
				{
					Vector3D entityPosition = item.PositionComp.WorldAABB.Center;
					double entityDistanceSq = Vector3D.DistanceSquared(worldPosition, entityPosition);
					if (!(entityDistanceSq > nearestDistanceSq) && GetAlignment(item) == AIAlignment.Hostile && IsAwareOf(item))
					{
						result = item;
						nearestDistanceSq = entityDistanceSq;
					}
				}
				PoolManager.Return(ref nearbyEntities);
			}
			return result;
		}

		/// <summary>
		/// Base method for facing a target.
		/// </summary>
		protected virtual void LookAt(Vector3D targetPos, bool alignToSurface = true)
		{
			Vector3D ownCenter = base.Entity.PositionComp.WorldAABB.Center;
			Vector3D targetDirection = targetPos - ownCenter;
			targetDirection.Normalize();
			Vector3D surfaceUp = base.Entity.PositionComp.WorldMatrix.Up;
			if (alignToSurface)
			{
				MyEntityTerrainProviderComponent.HitCache? terrainHitInfo = m_terrainProviderComponent?.GetTerrainHitInfo(0, Vector3.Zero);
				if (terrainHitInfo.HasValue)
				{
					surfaceUp = terrainHitInfo.Value.LastTerrainNormal;
				}
			}
			else
			{
				// Without surface alignment, up is taken as the opposite of the total gravity at
				// the entity's centre.
				surfaceUp = -Vector3.Normalize(MyGravityProviderSystem.CalculateTotalGravityInPoint(ownCenter));
			}
			QuaternionD a = QuaternionD.CreateFromRotationMatrix(base.Entity.PositionComp.WorldMatrix);
			QuaternionD b = QuaternionD.CreateFromForwardUp(targetDirection, surfaceUp);
			MatrixD matrixD = MatrixD.CreateFromQuaternion(QuaternionD.Slerp(a, b, 1.0 / 10.0));
			// Setting the translation does not affect Forward, which is the only value this method
			// keeps.
			matrixD.Translation = base.Entity.PositionComp.WorldMatrix.Translation;
			m_desiredForward = (Vector3)matrixD.Forward;
		}

		protected virtual void HandleStuck()
		{
		}

		public virtual bool HasEvent(string eventName)
		{
			return false;
		}

		/// <summary>
		/// Idle state.
		/// </summary>
		protected virtual IEnumerator Idle()
		{
			while (true)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Handles path traversal.
		/// </summary>
		/// <param name="pathToTraverse">The path to traverse</param>
		protected IEnumerator TraversePath(IMyPath pathToTraverse, float desiredDistance = 2f, bool alignToSurface = true)
		{
			// A null or invalid path ends at once without touching the movement component.
			if (pathToTraverse == null || !pathToTraverse.IsValid)
			{
				yield break;
			}
			Vector3D position = base.Entity.PositionComp.GetPosition();
			LastPosition = position;
			LastPositionTime = MySession.Static.ElapsedGameTime;
			float desiredDistanceSq = desiredDistance * desiredDistance;
			// The loop ends once the entity is within desiredDistance of the closest point of the
			// destination. The default of 2 compares against a squared value of 4.
			while (Vector3D.DistanceSquared(position, pathToTraverse.Destination.GetClosestPoint(position)) > (double)desiredDistanceSq)
			{
				// Stopping is split into two cases. A missing next target while still moving ends
				// quietly, and a lack of progress ends through HandleStuck.
				if (!IsMoving() || !pathToTraverse.GetNextTarget(position, out var destination, out var predictedTime, out var directPath))
				{
					if (IsMoving())
					{
						break;
					}
					HandleStuck();
					break;
				}
				switch (MovementSpeed)
				{
				case MyCharacterMovementModifier.Walking:
					m_movementComponent.WantsWalk = true;
					m_movementComponent.WantsSprint = false;
					break;
				case MyCharacterMovementModifier.Running:
					m_movementComponent.WantsWalk = false;
					m_movementComponent.WantsSprint = false;
					break;
				case MyCharacterMovementModifier.Sprinting:
					m_movementComponent.WantsWalk = false;
					m_movementComponent.WantsSprint = true;
					break;
				}
				m_movementComponent.MoveIndicator = Vector3.Forward;
				LookAt(destination, alignToSurface);
				if (MyFakes.DEBUG_DRAW_FOUND_PATH)
				{
					pathToTraverse?.DebugDraw();
				}
				// Yields one frame per step, which gives movement time to act before progress is
				// measured.
				yield return null;
				if (Vector3D.DistanceSquared(position, LastPosition) >= MinimumMoveDistance)
				{
					LastPosition = position;
					LastPositionTime = MySession.Static.ElapsedGameTime;
				}
				position = base.Entity.PositionComp.GetPosition();
			}
			// This runs only when the loop exits normally. If the coroutine is stopped from
			// outside, MoveIndicator stays set to forward.
			m_movementComponent.MoveIndicator = Vector3.Zero;
		}

		/// <summary>
		/// The result is reset first, so one NavigationResult can be reused across calls. The
		/// coroutine yields every frame until the pathfinding callback marks it done.
		/// </summary>
		protected IEnumerator ComputePath(Vector3D targetLocation, NavigationResult result, float radius = 1f)
		{
			if (result == null)
			{
				yield break;
			}
			result.ComputedPath = null;
			result.IsDone = false;
			MyDestinationSphere myDestinationSphere = new MyDestinationSphere(ref targetLocation, radius);
			PathFindingLayer.FindPathGlobal(base.Entity.PositionComp.GetPosition(), myDestinationSphere, delegate(IMyPath x)
			{
				result.ComputedPath = x;
				result.IsDone = true;
			});
			while (!result.IsDone)
			{
				yield return null;
			}
		}

		/// <summary>
		/// The target point is snapped to the navmesh and wrapped in a shape tied to the entity,
		/// with a destination radius of 1.
		/// </summary>
		protected IEnumerator ComputePath(MyEntity targetEntity, NavigationResult result)
		{
			if (targetEntity == null || result == null)
			{
				yield break;
			}
			result.ComputedPath = null;
			result.IsDone = false;
			Vector3D worldPoint = targetEntity.PositionComp.WorldAABB.Center;
			worldPoint = PathFindingLayer.GetNearestPointOnNavmesh(worldPoint);
			MyRelativePathfindingShape targetEntityShape = new MyRelativePathfindingShape(new MyDestinationSphere(ref worldPoint, 1f), targetEntity);
			PathFindingLayer.FindPathGlobal(base.Entity.PositionComp.GetPosition(), targetEntityShape, delegate(IMyPath x)
			{
				result.ComputedPath = x;
				result.IsDone = true;
			});
			while (!result.IsDone)
			{
				yield return null;
			}
		}

		/// <summary>
		/// The target lies range units from the start along a random direction perpendicular to
		/// gravity, snapped to the navmesh, and the entity walks there. If no path is found,
		/// TraversePath returns at once.
		/// </summary>
		protected IEnumerator Wander(float range = 30f, bool alignToSurface = true)
		{
			Vector3D startPosition = base.Entity.PositionComp.GetPosition();
			Vector3D gravityDirection = MyGravityProviderSystem.CalculateTotalGravityInPoint(startPosition);
			gravityDirection.Normalize();
			Vector3D randomPerpendicularVector = MyUtils.GetRandomPerpendicularVector(ref gravityDirection);
			Vector3D target = startPosition + randomPerpendicularVector * range;
			target = PathFindingLayer.GetNearestPointOnNavmesh(target);
			NavigationResult result = new NavigationResult();
			yield return new MyCoroutine(ComputePath(target, result));
			m_movementSpeed = MyCharacterMovementModifier.Walking;
			yield return new MyCoroutine(TraversePath(result.ComputedPath, 2f, alignToSurface));
		}

		/// <summary>
		/// The entity flees in two legs. Each target lies distanceInterval units straight away from
		/// the enemy's current position and is snapped to the navmesh. Example: at the origin with
		/// the enemy at (10, 0, 0), the target is (-30, 0, 0). The second leg is recomputed from
		/// the new positions with a looser radius of 4, and the flight ends early if either path
		/// fails.
		/// </summary>
		protected IEnumerator FleeFromEnemy(MyEntity nearestEnemy, float distanceInterval = 30f, bool alignToSurface = true)
		{
			if (nearestEnemy == null)
			{
				yield break;
			}
			NavigationResult navResult = new NavigationResult();
			Vector3D worldPos = base.Entity.PositionComp.GetPosition();
			Vector3D vec = nearestEnemy.PositionComp.GetPosition() - worldPos;
			vec.Normalize();
			Vector3D target = worldPos - vec * distanceInterval;
			target = PathFindingLayer.GetNearestPointOnNavmesh(target);
			yield return new MyCoroutine(ComputePath(target, navResult, 2f));
			if (navResult.IsDone && navResult.ComputedPath != null)
			{
				m_movementSpeed = MyCharacterMovementModifier.Running;
				yield return new MyCoroutine(TraversePath(navResult.ComputedPath, 2f, alignToSurface));
			}
			else
			{
				yield break;
			}
			worldPos = base.Entity.PositionComp.GetPosition();
			vec = nearestEnemy.PositionComp.GetPosition() - worldPos;
			vec.Normalize();
			target = worldPos - vec * distanceInterval;
			target = PathFindingLayer.GetNearestPointOnNavmesh(target);
			yield return new MyCoroutine(ComputePath(target, navResult, 4f));
			if (!navResult.IsDone || navResult.ComputedPath == null)
			{
				yield break;
			}
			if (navResult.IsDone && navResult.ComputedPath != null)
			{
				m_movementSpeed = MyCharacterMovementModifier.Running;
				yield return new MyCoroutine(TraversePath(navResult.ComputedPath, 2f, alignToSurface));
			}
		}
	}
}
