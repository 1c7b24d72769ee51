/*
 * Keeps a planet's surroundings in bounds on each scheduled update by handling entities that end
 * up inside the planet body or far out beyond its atmosphere. Dynamic entities buried under the
 * surface are moved back above it, while static grids buried in it are closed. Dynamic entities
 * outside 1.2 times the average radius either take asphyxia damage when a player controls them or
 * are closed when they have enabled physics. Entities carrying a blacklisted tag are skipped
 * everywhere, and the two static events tell listeners about each kill and each reposition.
 */
using System;
using System.Collections.Generic;
using Medieval;
using Medieval.Definitions;
using Medieval.Definitions.Components.Planet;
using ObjectBuilders.Components.Planet;
using Sandbox.Engine.Physics;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Interfaces;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using BoundingBox = VRageMath.BoundingBox;
using BoundingSphere = VRageMath.BoundingSphere;

namespace Medieval.Entities.Components.Planet
{
	[MyComponent(typeof(MyObjectBuilder_PlanetJanitorComponent))]
	public class MyPlanetJanitorComponent : MyEntityComponent
	{
		private MyPlanet m_planet;

		/// <summary>
		/// Never changed here, so every update runs the checks.
		/// </summary>
		private bool m_enabled = true;

		private bool m_handleInsidePlanet = true;
		private bool m_handleOutsideAtmosphere = true;

		/// <summary>
		/// Tags that exempt an entity from every check here.
		/// </summary>
		private HashSetReader<MyStringHash> m_blacklist;

		/// <summary>
		/// Each thread gets its own list, created lazily in Update because a thread-static
		/// initializer would run on one thread only.
		/// </summary>
		[ThreadStatic]
		private static List<MyEntity> m_tmpEntities;

		public override string DebugName => "Planet Janitor";

		public delegate void EntityKilledDelegate(MyEntity entityPickedUp, Vector3D killLocation);
		public static event EntityKilledDelegate OnEntityKilled;

		public delegate void EntityRepositionedDelegate(MyEntity entityPickedUp, Vector3D pickupLocation, Vector3D dropOffLocation);
		public static event EntityRepositionedDelegate OnEntityRepositioned;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);

			// The definition must be a planet janitor definition; any other type makes this cast
			// throw.
			MyPlanetJanitorComponentDefinition myPlanetJanitorComponentDefinition = (MyPlanetJanitorComponentDefinition)definition;
			m_blacklist = myPlanetJanitorComponentDefinition.BlacklistTags;
			m_handleInsidePlanet = myPlanetJanitorComponentDefinition.HandleInsidePlanet;
			m_handleOutsideAtmosphere = myPlanetJanitorComponentDefinition.HandleOutsideAtmosphere;
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			m_planet = base.Entity as MyPlanet;
			if (m_planet == null)
			{
				// The component only works on a planet and removes itself elsewhere, so Update can
				// rely on m_planet being set.
				base.Container.Remove(this);
			}
		}

		public override void OnBeforeRemovedFromContainer()
		{
			m_planet = null;
			base.OnBeforeRemovedFromContainer();
		}

		[Update(1000, true)]
		private void Update(long deltaMillis)
		{
			if (m_enabled)
			{
				if (m_tmpEntities == null)
				{
					m_tmpEntities = new List<MyEntity>();
				}
				Vector3D position = m_planet.PositionComp.GetPosition();
				// With an average radius of 60000 m, the surface sphere is 60000 m, the inside
				// query 54000 m and the outside limit 72000 m.
				BoundingSphereD boundingSphereD = new BoundingSphereD(position, (double)m_planet.AverageRadius);
				if (m_handleInsidePlanet)
				{
					BoundingSphereD insideSphere = new BoundingSphereD(position, m_planet.AverageRadius * 0.9);
					UpdateInside(insideSphere, boundingSphereD);
				}
				if (m_handleOutsideAtmosphere)
				{
					BoundingSphereD outsideSphere = new BoundingSphereD(position, m_planet.AverageRadius * 1.2);
					UpdateOutside(outsideSphere, boundingSphereD);
				}
			}
		}

		private void UpdateInside(BoundingSphereD insideSphere, BoundingSphereD surfaceSphere)
		{
			// The query sphere reaches only 0.9 of the radius, but a candidate must still lie
			// wholly within the full surface sphere and have every box corner inside the planet
			// before it is moved.
			MyGamePruningStructure.GetTopMostEntitiesInSphere(ref insideSphere, m_tmpEntities, MyEntityQueryType.Dynamic);
			MatrixD matrixD = m_planet.PositionComp.WorldMatrixInvScaled;
			matrixD.Translation += m_planet.SizeInMetresHalf;
			foreach (MyEntity item in m_tmpEntities)
			{
				if (!m_blacklist.Overlaps(item.Tags) && surfaceSphere.Contains(item.PositionComp.WorldAABB) == ContainmentType.Contains)
				{
					MatrixD worldMatrix = item.PositionComp.WorldMatrix;
					if (m_planet.AreAllAabbCornersInside(ref worldMatrix, item.PositionComp.LocalAABB))
					{
						MoveBack(item);
					}
				}
			}
			// The list is cleared between queries so the static pass sees only static entities.
			m_tmpEntities.Clear();
			MyGamePruningStructure.GetTopMostEntitiesInSphere(ref insideSphere, m_tmpEntities, MyEntityQueryType.Static);
			foreach (MyEntity staticEntity in m_tmpEntities)
			{
				// Only static entities with grid data are closed; other static entities are left
				// in place.
				if (!m_blacklist.Overlaps(staticEntity.Tags) && staticEntity.Get<MyGridDataComponent>() != null)
				{
					MatrixD staticWorldMatrix = staticEntity.PositionComp.WorldMatrix;
					if (m_planet.AreAllAabbCornersInside(ref staticWorldMatrix, staticEntity.PositionComp.LocalAABB))
					{
						// Listeners are told before Close, so they still see the entity at its
						// last position.
						OnEntityKilled?.Invoke(staticEntity, staticEntity.PositionComp.GetPosition());
						staticEntity.Close();
					}
				}
			}
			m_tmpEntities.Clear();
		}

		private void UpdateOutside(BoundingSphereD outsideSphere, BoundingSphereD surfaceSphere)
		{
			MyGamePruningStructure.GetTopMostEntitiesOutsideSphere(ref outsideSphere, m_tmpEntities, MyEntityQueryType.Dynamic);
			MatrixD matrixD = m_planet.PositionComp.WorldMatrixInvScaled;
			matrixD.Translation += m_planet.SizeInMetresHalf;
			foreach (MyEntity item in m_tmpEntities)
			{
				// Only entities whose box lies wholly outside the 1.2-radius sphere are handled.
				if (!m_blacklist.Overlaps(item.Tags) && outsideSphere.Contains(item.PositionComp.WorldAABB) == ContainmentType.Disjoint)
				{
					MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(item);
					if (controllingPlayer != null)
					{
						// Creative mode or admin mode protects player-controlled entities from the
						// damage.
						if (!MySession.Static.CreativeMode && !MySession.Static.IsAdminModeEnabled(controllingPlayer.Identity.Id))
						{
							// The damage receiver is looked up first as a component of the
							// controlled entity, then as the entity itself.
							IMyDamageReceiver myDamageReceiver = controllingPlayer.ControlledEntity.Get<IMyDamageReceiver>() ?? (controllingPlayer.ControlledEntity as IMyDamageReceiver);
							if (myDamageReceiver != null)
							{
								myDamageReceiver.DoDamage(new MyDamageInformation(1000, MyDamageType.Asphyxia));
								OnEntityKilled?.Invoke(item, item.PositionComp.GetPosition());
							}
						}
					}
					else if (item.Physics != null && item.Physics.Enabled)
					{
						// Uncontrolled entities without enabled physics are left alone.
						OnEntityKilled?.Invoke(item, item.PositionComp.GetPosition());
						item.Close();
					}
				}
			}
			m_tmpEntities.Clear();
		}

		private void MoveBack(MyEntity entity)
		{
			Vector3D position = entity.PositionComp.GetPosition();
			// The entity is placed relative to the nearest surface point, with the normal running
			// from the planet center through that point.
			Vector3D pos = m_planet.GetClosestSurfacePointGlobal(ref position);
			Vector3D surfaceNormal = pos - m_planet.PositionComp.GetPosition();
			surfaceNormal.Normalize();
			Vector3D sidewaysDirection = MyUtils.GetRandomPerpendicularVector(ref surfaceNormal);
			float boxExtent = entity.PositionComp.LocalAABB.Extents.Length();
			Vector3D centerOffset = Vector3D.TransformNormal(entity.PositionComp.LocalAABB.Center, entity.PositionComp.WorldMatrix);
			// Example: a box whose extents have length 3 lands 3 m above the surface along the
			// normal and 2 m to the side, then is shifted by the rotated box-center offset so the
			// box, not its origin, clears the ground.
			pos += surfaceNormal * (double)boxExtent + sidewaysDirection * 2.0;
			pos += centerOffset;
			Vector3D? freePlace = MyEntities.FindFreePlace(pos, boxExtent / 2f, 20, 3, 1f, true);
			if (freePlace.HasValue)
			{
				// When a free place is found, the sideways offset is taken back off it.
				pos = freePlace.Value - sidewaysDirection;
			}
			entity.PositionComp.SetPosition(pos);
			// Both velocities are cleared so the entity starts at rest at its new position.
			entity.Physics.LinearVelocity = Vector3.Zero;
			entity.Physics.AngularVelocity = Vector3.Zero;
			// The event carries both the original position and the final one.
			OnEntityRepositioned?.Invoke(entity, position, pos);
		}
	}
}
