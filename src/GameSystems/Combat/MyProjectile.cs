/*
 * Simulates one ammo projectile: flight with drag and gravity, periodic hit tests, hit damage and
 * effects, and its trail and tracer drawing. Start sets up a shot and Update then advances it once
 * per simulation step. Update casts a ray ahead every fifth step and, on a hit, calls
 * GetHitEntityAndPosition, DoDamage and ApplyProjectileForce. Draw trims the tracer list once the
 * projectile is KILLED and moves it to KILLED_AND_DRAWN when the list is empty; only after that
 * does Update return false. Close drops the entity references.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Combat;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using VRage.Components.Interfaces;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Definitions.Audio;
using VRage.Audio;
using VRage.Definitions.Engine;
using VRage.Entities.Gravity;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.Game.Models;
using VRage.Game.SessionComponents;
using VRage.Library.Utils;
using VRage.Models;
using VRage.Network;
using VRage.Profiler;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GameSystems.Combat
{
	public class MyProjectile
	{
		/// <summary>
		/// Life cycle of a shot. KILLED means flight has ended but tracers are still fading in
		/// Draw; KILLED_AND_DRAWN means Draw has removed every tracer.
		/// </summary>
		private enum MyProjectileStateEnum : byte
		{
			ACTIVE,
			KILLED,
			KILLED_AND_DRAWN
		}

		/// <summary>
		/// Reused buffer for physics ray hits, filled on the first pass of GetHitEntityAndPosition
		/// and read by index after that.
		/// </summary>
		private List<MyPhysicsSandbox.HitInfo> m_raycastResult = new List<MyPhysicsSandbox.HitInfo>(16);

		private const int CHECK_INTERSECTION_INTERVAL = 5;

		/// <summary>
		/// Static and shared by every projectile; Start reads it to stagger the steps on which each
		/// projectile runs its hit test.
		/// </summary>
		private static int checkIntersectionCounter = 0;

		/// <summary>
		/// Tracer points, oldest first; Draw appends, and drops the oldest, up to the ammo's
		/// TracersCount.
		/// </summary>
		private List<Vector3D> m_tracersPos = new List<Vector3D>();

		private MyProjectileStateEnum m_state;

		private static MyStringHash m_hashBolt = MyStringHash.GetOrCompute("Bolt");

		/// <summary>
		/// Spawn point, 0.1 units ahead of the muzzle; range and trail clamping are measured from
		/// here.
		/// </summary>
		private Vector3D m_origin;

		private Vector3D m_velocity;

		private Vector3D m_directionNormalized;

		private float m_speed;

		private float m_maxTrajectory;

		private Vector3D m_position;

		private MyEntity m_ignoreEntity;

		private MyEntity m_weapon;

		public float LengthMultiplier = 1f;

		private MyCharacterHitInfo m_charHitInfo = null;

		public MyEntity OwnerEntity;

		public MyEntity OwnerEntityAbsolute;

		private MyProjectileAmmoDefinition m_projectileAmmoDefinition;

		/// <summary>
		/// Cycles 0..4 in Update; the hit test runs when it wraps to 0.
		/// </summary>
		private int m_checkIntersectionIndex = 0;

		/// <summary>
		/// False until the first hit test, which then casts from m_origin so the stretch before the
		/// first position is not skipped.
		/// </summary>
		private bool m_positionChecked;

		private MyIntersectionResultLineTriangleEx? m_intersection = null;

		/// <summary>
		/// Reused overlap buffer, filled both by Start (voxel prefetch) and by the character search
		/// in GetHitEntityAndPosition.
		/// </summary>
		private List<MyLineSegmentOverlapResult<MyEntity>> m_entityRaycastResult;

		private const float m_impulseMultiplier = 0.5f;

		public MyStringHash ProjectileMaterial => m_projectileAmmoDefinition.PhysicalMaterial;

		/// <summary>
		/// Must run before Update or Draw. Speed is DesiredSpeed scaled by a random factor in
		/// [1-SpeedVar, 1+SpeedVar]; for example 100 with SpeedVar 0.1 gives 90 to 110.
		/// </summary>
		public void Start(MyProjectileAmmoDefinition ammoDefinition, MyEntity ignoreEntity, Vector3D origin, Vector3 directionNormalized, MyEntity weapon, Vector3 additionalVelocity = default(Vector3))
		{
			MyRenderProxy.GetRenderProfiler().StartProfilingBlock("Projectile.Start");
			m_projectileAmmoDefinition = ammoDefinition;
			m_state = MyProjectileStateEnum.ACTIVE;
			m_ignoreEntity = ignoreEntity;
			m_origin = origin + 0.1 * (Vector3D)directionNormalized;
			m_position = m_origin;
			m_tracersPos.Add(m_position);
			m_weapon = weapon;
			// The trail shows with probability ProjectileTrailProbability; a LengthMultiplier of 0
			// later turns off both trail and tracers in Draw.
			if (ammoDefinition.ProjectileTrailProbability >= MyUtils.GetRandomFloat(0f, 1f))
			{
				LengthMultiplier = 1f;
			}
			else
			{
				LengthMultiplier = 0f;
			}
			m_directionNormalized = directionNormalized;
			m_speed = ammoDefinition.DesiredSpeed * ((ammoDefinition.SpeedVar > 0f) ? MyUtils.GetRandomFloat(1f - ammoDefinition.SpeedVar, 1f + ammoDefinition.SpeedVar) : 1f);
			m_velocity = additionalVelocity + m_directionNormalized * (double)m_speed;
			m_maxTrajectory = ammoDefinition.MaxTrajectory;
			// The counter grows by 3 per shot, so successive shots get indexes 0, 3, 1, 4, 2 and
			// their hit tests fall on different steps.
			m_checkIntersectionIndex = checkIntersectionCounter++ % 5;
			checkIntersectionCounter += 2;
			m_positionChecked = false;
			LineD line = new LineD(m_origin, m_origin + m_directionNormalized * (double)m_maxTrajectory);
			if (m_entityRaycastResult == null)
			{
				m_entityRaycastResult = new List<MyLineSegmentOverlapResult<MyEntity>>(16);
			}
			else
			{
				m_entityRaycastResult.Clear();
			}
			// Voxel shapes along the whole possible flight line are prefetched so later ray casts
			// against them have data ready.
			MyGamePruningStructure.GetAllEntitiesInRay(ref line, m_entityRaycastResult, MyEntityQueryType.Both);
			foreach (MyLineSegmentOverlapResult<MyEntity> entityRaycast in m_entityRaycastResult)
			{
				MyVoxelPhysics voxelPhysics = entityRaycast.Element as MyVoxelPhysics;
				voxelPhysics?.PrefetchShapeOnRay(ref line);
			}
			MyRenderProxy.GetRenderProfiler().EndProfilingBlock();
		}

		/// <summary>
		/// Returns true while the projectile must be kept, including the KILLED state where only
		/// tracers remain, and false once Draw has finished it.
		/// </summary>
		public bool Update()
		{
			if (m_state == MyProjectileStateEnum.KILLED)
			{
				return true;
			}
			if (m_state == MyProjectileStateEnum.KILLED_AND_DRAWN)
			{
				StopEffect();
				return false;
			}
			Vector3D previousPosition = m_position;
			// Position moves first, using the velocity from the last step; drag and gravity then
			// change the velocity for the next step.
			m_position += m_velocity * MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS * 1.0;
			double speedSquared = m_velocity.LengthSquared();
			float airDensity = 0.001225f;
			double dragArea = 0.1570796350201586;
			// Quadratic drag: 0.5 times air density times speed squared times the ammo's
			// DragMultiplier times a fixed area; it is applied against the velocity direction.
			double drag = 0.5 * (double)airDensity * speedSquared * (double)m_projectileAmmoDefinition.DragMultiplier * dragArea;
			m_velocity += Vector3D.Normalize(-m_velocity) * drag;
			if (m_projectileAmmoDefinition.GravityMultiplier != 0f)
			{
				Vector3 gravity = MyGravityProviderSystem.CalculateTotalGravityInPoint(m_position);
				m_velocity += gravity * m_projectileAmmoDefinition.GravityMultiplier;
			}
			m_directionNormalized = Vector3D.Normalize(m_velocity);
			Vector3D traveled = m_position - m_origin;
			// Range is the straight-line distance from the origin, compared squared; for example
			// with MaxTrajectory 100, an offset of (60,80,0) gives 10000 and ends the shot.
			if (Vector3D.Dot(traveled, traveled) >= m_maxTrajectory * m_maxTrajectory)
			{
				StopEffect();
				m_state = MyProjectileStateEnum.KILLED;
				return true;
			}
			m_checkIntersectionIndex = (m_checkIntersectionIndex + 1) % 5;
			if (m_checkIntersectionIndex == 0 || !m_positionChecked)
			{
				// The ray reaches ten steps ahead of the previous position, covering the four
				// steps between tests plus margin.
				Vector3D rayEnd = previousPosition + 10.0 * (m_velocity * MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS * 1.0);
				LineD line = new LineD(m_positionChecked ? previousPosition : m_origin, rayEnd);
				m_positionChecked = true;
				GetHitEntityAndPosition(line, out MyEntity entity, out MyHitInfo hitInfoRet, out object customdata);
				// Hits on the ignore entity, on entities without physics, or on either owner are
				// passed over and the shot flies on.
				if (entity != null && entity != m_ignoreEntity && entity.Physics != null && entity != OwnerEntity && entity != OwnerEntityAbsolute)
				{
					ProfilerShort.Begin("Projectile.Update");
					bool headShot = false;
					if (customdata is MyCharacterHitInfo)
					{
						// A headshot needs both a character head hit and an ammo definition that
						// allows headshots.
						headShot = ((MyCharacterHitInfo)customdata).HitHead && m_projectileAmmoDefinition.HeadShot;
					}
					m_position = hitInfoRet.Position;
					MyStringHash materialAt = entity.Physics.GetMaterialAt(hitInfoRet.Position) ?? MyStringHash.NullOrEmpty;
					MyPhysicalMaterialDefinition projectileMaterialDefinition = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(ProjectileMaterial, throwOnNotFound: false);
					MyPhysicalMaterialDefinition hitMaterialDefinition = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(materialAt, throwOnNotFound: false);
					StopEffect();
					m_state = MyProjectileStateEnum.KILLED;
					hitInfoRet.Velocity = (Vector3)m_velocity;
					float damage = headShot ? m_projectileAmmoDefinition.ProjectileHeadShotDamage : m_projectileAmmoDefinition.ProjectileMassDamage;
					// Damage grows with impact speed; for example base 10,
					// VelocityDamageMultiplier 0.01 and speed 80 give 10 * 0.8 = 8.
					damage *= (float)(m_projectileAmmoDefinition.VelocityDamageMultiplier * m_velocity.Length());
					// A projectile softer than the hit material does no damage, but DoDamage still
					// runs for decals, effects and applied stat operations.
					if (projectileMaterialDefinition != null && hitMaterialDefinition != null && projectileMaterialDefinition.Hardness < hitMaterialDefinition.Hardness)
					{
						if (MyCombatComponent.DebugDamage)
						{
							MyDebugFloatingTexts.AddText(hitInfoRet.Position, string.Format("Bolt not hard enough to damage {0}", hitMaterialDefinition.Id.SubtypeId.String), Color.Red, 1f);
						}
						damage = 0f;
					}
					DoDamage(damage, hitInfoRet, customdata, entity);
					CreateDecal(materialAt);
					SpawnProjectileModel(hitInfoRet, entity);
					// No push is applied to anything that shares a top-most parent with the firing
					// weapon; a null weapon pushes anything hit.
					if (m_weapon == null || entity.GetTopMostParent() != m_weapon.GetTopMostParent())
					{
						ApplyProjectileForce(entity, hitInfoRet.Position, (Vector3)m_directionNormalized, isPlayerShip: false, m_projectileAmmoDefinition.ProjectileHitImpulse * 0.5f);
					}
					ProfilerShort.End();
					return true;
				}
			}
			return true;
		}

		private void SpawnProjectileModel(MyHitInfo hitInfo, MyEntity hitEntity)
		{
		}

		/// <summary>
		/// Walks the physics hits in order until one is confirmed by a line test against the
		/// entity. Character overlap is searched as well, and any character found wins. Outputs a
		/// null entity if nothing is confirmed.
		/// </summary>
		private void GetHitEntityAndPosition(LineD line, out MyEntity entity, out MyHitInfo hitInfoRet, out object customdata)
		{
			entity = null;
			hitInfoRet = default(MyHitInfo);
			customdata = null;
			int i = 0;
			do
			{
				if (entity == null)
				{
					if (i == 0)
					{
						ProfilerShort.Begin("MyGamePruningStructure::CastProjectileRay");
						// The physics ray is cast only on the first pass; later passes read
						// further entries of the same result.
						MyPhysicsSandbox.CastRay(line.From, line.To, m_raycastResult, 27);
						ProfilerShort.End();
					}
					if (i < m_raycastResult.Count)
					{
						MyPhysicsSandbox.HitInfo hitInfo = m_raycastResult[i];
						entity = hitInfo.HkHitInfo.GetHitEntity();
						hitInfoRet.Position = hitInfo.Position;
						hitInfoRet.Normal = hitInfo.HkHitInfo.Normal;
						hitInfoRet.ShapeKey = hitInfo.HkHitInfo.GetShapeKey(0u);
					}
				}
				// A character found by physics is kept as is; otherwise characters are searched
				// separately, on a segment that ends at the physics hit so only entities
				// overlapping the stretch before it are tested.
				if (entity == null || entity.Definition == null || !entity.Definition.Tags.Contains(MyCharacterExtensions.CharacterTag))
				{
					LineD characterLine = new LineD(line.From, (entity == null) ? line.To : hitInfoRet.Position);
					if (m_entityRaycastResult == null)
					{
						m_entityRaycastResult = new List<MyLineSegmentOverlapResult<MyEntity>>(16);
					}
					else
					{
						m_entityRaycastResult.Clear();
					}
					MyGamePruningStructure.GetAllEntitiesInRay(ref characterLine, m_entityRaycastResult, MyEntityQueryType.Both | MyEntityQueryType.IgnoreVolumetric);
					double closestDistanceSquared = double.MaxValue;
					MyEntity closestEntity = null;
					for (int j = 0; j < m_entityRaycastResult.Count; j++)
					{
						IMyIntersection intersection = m_entityRaycastResult[j].Element.Components.Get<IMyIntersection>() ?? (m_entityRaycastResult[j].Element as IMyIntersection);
						if (intersection != null)
						{
							MyIntersectionResult intersectionResult = new MyCharacterHitInfo();
							// Each candidate is tested against the full ray; the closest character
							// hit, measured from the ray start, is kept.
							bool isHit = intersection.GetIntersectionWithLine(ref line, ref intersectionResult, IntersectionFlags.ALL_TRIANGLES);
							m_charHitInfo = intersectionResult as MyCharacterHitInfo;
							if (isHit && m_charHitInfo != null)
							{
								double distanceSquared = Vector3D.DistanceSquared(m_charHitInfo.Triangle.IntersectionPointInWorldSpace, line.From);
								if (distanceSquared < closestDistanceSquared)
								{
									closestDistanceSquared = distanceSquared;
									closestEntity = m_entityRaycastResult[j].Element;
									hitInfoRet.Position = m_charHitInfo.Triangle.IntersectionPointInWorldSpace;
									hitInfoRet.Normal = m_charHitInfo.Triangle.NormalInWorldSpace;
									customdata = m_charHitInfo;
								}
							}
						}
					}
					if (closestEntity != null)
					{
						entity = closestEntity;
						// A character found here ends the search at once, without the triangle
						// test below.
						break;
					}
				}
				if (entity == null)
				{
					break;
				}
				IMyIntersection entityIntersection = entity.Components.Get<IMyIntersection>() ?? (entity as IMyIntersection);
				if (entityIntersection != null)
				{
					MyIntersectionResultLineTriangleEx? t = null;
					// The triangle test first gives an exact point and normal; if it misses, a
					// character-style test is tried, and if that misses too the entity is dropped
					// and the next physics hit is tried.
					if (entity.GetIntersectionWithLine(ref line, ref t, IntersectionFlags.ALL_TRIANGLES))
					{
						hitInfoRet.Position = t.Value.IntersectionPointInWorldSpace;
						hitInfoRet.Normal = t.Value.NormalInWorldSpace;
					}
					else
					{
						MyIntersectionResult intersectionResult = new MyCharacterHitInfo();
						bool isHit = entityIntersection.GetIntersectionWithLine(ref line, ref intersectionResult, IntersectionFlags.ALL_TRIANGLES);
						m_charHitInfo = intersectionResult as MyCharacterHitInfo;
						if (isHit && m_charHitInfo != null)
						{
							hitInfoRet.Position = m_charHitInfo.Triangle.IntersectionPointInWorldSpace;
							hitInfoRet.Normal = m_charHitInfo.Triangle.NormalInWorldSpace;
							customdata = m_charHitInfo;
						}
						else
						{
							entity = null;
						}
					}
				}
				if (entity != null)
				{
					break;
				}
				i++;
			}
			while (i < m_raycastResult.Count);
		}

		/// <summary>
		/// Damage and effects are handled in a fixed order. The kill counter, decal and, without a
		/// combat component, the destruction effect run on every peer. Damage and stat effects run
		/// only on the server.
		/// </summary>
		private void DoDamage(float damage, MyHitInfo hitInfo, object customdata, MyEntity damagedEntity)
		{
			_ = MySession.Static.ControlledEntity;
			// Counts damage only when the shooter is the entity this session controls and the
			// target is itself a damage receiver; the float is truncated to an integer.
			if (OwnerEntityAbsolute != null && OwnerEntityAbsolute.Equals(MySession.Static.ControlledEntity) && (damagedEntity as IMyDamageReceiver != null))
			{
				MySession.Static.TotalDamageDealt+=((uint)damage);
			}
			MyDecals.HandleAddDecal(damagedEntity, hitInfo, m_projectileAmmoDefinition.PhysicalMaterial, customdata, damage);
			// Ammo whose physical material is Bolt deals Bolt damage; anything else deals Bullet
			// damage.
			MyStringHash type = (!(m_projectileAmmoDefinition.PhysicalMaterial == m_hashBolt)) ? MyDamageType.Bullet : MyDamageType.Bolt;
			// The combat component is looked up on the parent when there is one, so hits on child
			// parts go through the owner's component.
			MyCombatComponent combatComponent = (damagedEntity.Parent != null) ? damagedEntity.Parent.Get<MyCombatComponent>() : damagedEntity.Get<MyCombatComponent>();
			if (combatComponent == null)
			{
				MyStringHash materialAt = damagedEntity.Physics.GetMaterialAt(hitInfo.Position) ?? MyStringHash.NullOrEmpty;
				MyDestructionEffectsComponent.PlayEffect(ProjectileMaterial, materialAt, hitInfo.Position, hitInfo.Normal, 1f, addToDebris: false);
			}
			if (!Sync.IsServer)
			{
				return;
			}
			if (combatComponent != null)
			{
				MyEntity hitEntity = combatComponent.ProjectileHit(this, damagedEntity, type, damage, hitInfo, m_directionNormalized);
				MyStringHash materialType = hitEntity.Physics.MaterialType;
				if (materialType.String == "Wood")
				{
					SpawnProjectileModel(hitInfo, hitEntity);
				}
				// Effects apply only when ProjectileHit reports the component's own entity as hit;
				// OwnerEntity must be set whenever the ammo has effects.
				if (m_projectileAmmoDefinition.AppliedEffects.Count > 0 && hitEntity == combatComponent.Entity)
				{
					MyEntityStatComponent statComponent = damagedEntity.Components.Get<MyEntityStatComponent>();
					if (statComponent != null)
					{
						foreach (MyEffectOperation appliedEffect in m_projectileAmmoDefinition.AppliedEffects)
						{
							statComponent.AddOperation(appliedEffect, OwnerEntity.EntityId);
						}
					}
				}
				return;
			}
			if (MyCombatComponent.DebugDamage)
			{
				MyDebugFloatingTexts.AddText(hitInfo.Position, ((int)damage).ToString(), Color.Blue, 1f);
			}
			// Without a combat component, a damage receiver on the entity or among its components
			// takes the damage.
			IMyDamageReceiver damageReceiver = (damagedEntity as IMyDamageReceiver) ?? damagedEntity.Components.Get<IMyDamageReceiver>();
			if (damageReceiver != null)
			{
				damageReceiver.DoDamage(new VRage.Components.Interfaces.MyDamageInformation(damage, type, OwnerEntity, hitInfo)
				{
					DamagedEntity = damagedEntity
				});
				if (m_projectileAmmoDefinition.AppliedEffects.Count > 0)
				{
					MyEntityStatComponent statComponent = damagedEntity.Components.Get<MyEntityStatComponent>();
					if (statComponent != null)
					{
						foreach (MyEffectOperation appliedEffect in m_projectileAmmoDefinition.AppliedEffects)
						{
							statComponent.AddOperation(appliedEffect, OwnerEntity.EntityId);
						}
					}
				}
			}
			else
			{
				// With no receiver, stat effects can still be applied on their own.
				if (m_projectileAmmoDefinition.AppliedEffects.Count <= 0)
				{
					return;
				}
				MyEntityStatComponent statComponent = damagedEntity.Components.Get<MyEntityStatComponent>();
				if (statComponent != null)
				{
					foreach (MyEffectOperation appliedEffect in m_projectileAmmoDefinition.AppliedEffects)
					{
						statComponent.AddOperation(appliedEffect, OwnerEntity.EntityId);
					}
				}
			}
		}

		private void StopEffect()
		{
		}

		private void CreateDecal(MyStringHash materialType)
		{
		}

		/// <summary>
		/// Plays nothing while OwnerEntity is set. The Hit cue for the material pair is tried
		/// first, then the Start cue, and for voxels the None material as a last choice.
		/// </summary>
		private void PlayHitSound(MyStringHash materialType, MyEntity entity, Vector3D position, MyStringHash thisType)
		{
			if (OwnerEntity != null)
			{
				return;
			}
			ProfilerShort.Begin("Play projectile sound");
			MySoundPair soundPair = null;
			soundPair = MyMaterialPropertiesHelper.Static.GetCollisionCue(MyMaterialPropertiesHelper.CollisionType.Hit, thisType, materialType);
			if (soundPair == null || soundPair == MySoundPair.Empty)
			{
				soundPair = MyMaterialPropertiesHelper.Static.GetCollisionCue(MyMaterialPropertiesHelper.CollisionType.Start, thisType, materialType);
			}
			if (soundPair.SoundId.IsNull && entity is MyVoxelBase)
			{
				materialType = MyStringHash.GetOrCompute("None");
				soundPair = MyMaterialPropertiesHelper.Static.GetCollisionCue(MyMaterialPropertiesHelper.CollisionType.Start, thisType, materialType);
			}
			if (soundPair == null || soundPair == MySoundPair.Empty)
			{
				ProfilerShort.End();
				return;
			}
			MyAudioComponent.Instance.TryPlayOneOffSound(soundPair.CueId, m_position, 1f, null, entity);
			ProfilerShort.End();
		}

		/// <summary>
		/// Applies a linear world impulse along the direction at the hit point with no angular
		/// part; disabled or missing physics are left alone.
		/// </summary>
		public static void ApplyProjectileForce(MyEntity entity, Vector3D intersectionPosition, Vector3 normalizedDirection, bool isPlayerShip, float impulse)
		{
			if (entity.Physics != null && entity.Physics.Enabled)
			{
				entity.Physics.AddForce(MyPhysicsForceType.APPLY_WORLD_IMPULSE_AND_WORLD_ANGULAR_IMPULSE, normalizedDirection * impulse, intersectionPosition, Vector3.Zero);
			}
		}

		/// <summary>
		/// Called once per frame. While KILLED it removes one tracer per call, so the tail fades
		/// out before the projectile is dropped.
		/// </summary>
		public void Draw()
		{
			double distance = Vector3D.Distance(ref m_position, ref m_origin);
			// Nothing is drawn while the projectile still sits at its origin, unless it is already
			// killed.
			if (!(distance > 0.0) && m_state != MyProjectileStateEnum.KILLED)
			{
				return;
			}
			if (m_state == MyProjectileStateEnum.KILLED)
			{
				m_tracersPos.RemoveAt(0);
				if (m_tracersPos.Count == 0)
				{
					m_state = MyProjectileStateEnum.KILLED_AND_DRAWN;
				}
			}
			// Drawing waits for the first hit test, so a shot that spawns inside geometry shows no
			// trail.
			if (m_positionChecked)
			{
				Vector3D from = m_position - m_directionNormalized * 120.0 * MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS;
				Vector3D unitSpeed = Vector3D.Normalize(m_position - from);
				// Trail length is clamped to the distance flown so it never reaches behind the
				// origin; for example scale 5 after 2 units gives a trail of 2.
				double trailLength = LengthMultiplier * m_projectileAmmoDefinition.ProjectileTrailScale;
				if (distance < trailLength)
				{
					trailLength = distance;
				}
				from = m_position - trailLength * unitSpeed;
				// Random brightness flicker between 1 and 2, held at 1 while particles are paused;
				// only the default trail material uses it.
				float colorScale = (MyParticlesManager.Paused ? 1f : MyUtils.GetRandomFloat(1f, 2f));
				float trailWidth = m_projectileAmmoDefinition.ProjectileTrailWidth;
				float alpha = 1f;
				if (trailLength > 0.0)
				{
					if (m_state != MyProjectileStateEnum.KILLED && m_state != MyProjectileStateEnum.KILLED_AND_DRAWN)
					{
						if (m_projectileAmmoDefinition.ProjectileTrailMaterial != MyStringId.NullOrEmpty)
						{
							MyTransparentGeometry.AddLineBillboard(m_projectileAmmoDefinition.ProjectileTrailMaterial, new Vector4(m_projectileAmmoDefinition.ProjectileTrailColor, 1f), from, (Vector3)unitSpeed, (float)trailLength, trailWidth);
						}
						else
						{
							MyTransparentGeometry.AddLineBillboard(MyStringId.GetOrCompute("ProjectileTrailLine"), new Vector4(m_projectileAmmoDefinition.ProjectileTrailColor * colorScale, 1f) * alpha, from, (Vector3)unitSpeed, (float)trailLength, trailWidth);
						}
					}
					if (m_tracersPos.Count > 0)
					{
						Vector3D lastTracer = m_tracersPos[m_tracersPos.Count - 1];
						// A new tracer point is recorded only after the trail tail has moved
						// TracersLength from the last one, and not once the shot is killed.
						if ((from - lastTracer).LengthSquared() >= m_projectileAmmoDefinition.TracersLength * m_projectileAmmoDefinition.TracersLength && m_state != MyProjectileStateEnum.KILLED)
						{
							if (m_tracersPos.Count >= m_projectileAmmoDefinition.TracersCount)
							{
								m_tracersPos.RemoveAt(0);
							}
							m_tracersPos.Add(from);
						}
						for (int i = 0; i < m_tracersPos.Count; i++)
						{
							Vector3D point = m_tracersPos[i];
							Vector3D direction = ((i == m_tracersPos.Count - 1) ? (from - point) : (m_tracersPos[i + 1] - point));
							double segmentLength = direction.Normalize();
							if (segmentLength > 0.0)
							{
								// Older tracers are fainter; with TracersCount 4 the first segment
								// gets 0.25 and the fourth gets 1.
								float intensity = (float)(i + 1) / (float)m_projectileAmmoDefinition.TracersCount;
								Color color = new Color(intensity, intensity, intensity, intensity);
								MyTransparentGeometry.AddLineBillboard(m_projectileAmmoDefinition.TracersTextureMaterial, color, point, (Vector3)direction, (float)segmentLength, trailWidth, MyBillboard.BlendTypeEnum.AdditiveBottom);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the entity references the projectile holds.
		/// </summary>
		public void Close()
		{
			OwnerEntity = null;
			m_ignoreEntity = null;
			m_weapon = null;
		}
	}
}
