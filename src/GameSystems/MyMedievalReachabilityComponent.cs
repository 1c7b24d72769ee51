/*
 * Travel reachability for Medieval sessions, backed by the reachability component of the first
 * planet that is found. Queries go to that planet component, and when no planet exists they
 * default to available with a distance of zero. The entity-based check is skipped for identities
 * in admin mode or when the session settings turn reachability off; otherwise it recalculates
 * reachability from the entity's current area before reading the target's state. The debug overlay
 * tints the areas around the camera by reachability state.
 */
using System;
using Medieval.Entities.Components.Planet;
using Medieval.ObjectBuilders;
using ObjectBuilders.GameSystems;
using Sandbox;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System.Linq;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GameSystems
{
	[MySessionComponent(typeof(MyObjectBuilder_MedievalReachabilityComponent), Override = typeof(MyTravelReachabilityComponent))]
	public class MyMedievalReachabilityComponent : MyTravelReachabilityComponent
	{
		private MyPlanetReachabilityComponent m_reachability;
		/// <summary>
		/// Looked up lazily because planets may not exist when the component is created; a null
		/// result is not cached, so the lookup repeats on each access until a planet appears.
		/// </summary>
		private MyPlanetReachabilityComponent Reachability
		{
			get
			{
				if (m_reachability == null)
				{
					MyPlanet planet = MyPlanets.GetPlanets().FirstOrDefault();
					m_reachability = planet?.Components.Get<MyPlanetReachabilityComponent>();
				}
				return m_reachability;
			}
		}

		public override bool IsReachable(MyEntity entity, long areaId)
		{
			// no gameplay restrictions while in admin mode
			bool ignoreReachability = false;
			var identity = MyIdentities.Static.GetIdentityFromEntity(entity);
			if (identity != null)
				ignoreReachability = MySession.Static.IsAdminModeEnabled(identity.Id);
			if (!(MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings).EnableTravelReachability ||
				ignoreReachability)
				return true;

			// The entity's world position is made relative to the planet center, because the area
			// lookup works in planet-local coordinates.
			long originId = ((MyPlanet)Reachability.Container.Entity).Components.Get<MyPlanetAreasComponent>().GetArea(entity.PositionComp.GetPosition() - Reachability.Container.Entity.PositionComp.GetPosition());
			CalculateReachability(entity, originId);
			// Only an exact AvailableForTravel state counts as reachable here.
			return Reachability.IsReachable(areaId) == MyReachabilityState.AvailableForTravel;
		}

		public override MyReachabilityState IsReachable(long areaId)
		{
			return Reachability?.IsReachable(areaId) ?? MyReachabilityState.AvailableForTravel;
		}

		public override int GetDistance(long areaId)
		{
			return Reachability?.GetDistance(areaId) ?? 0;
		}

		public override void CalculateReachability(MyEntity entity, long originArea)
		{
			if (entity == null || Reachability == null)
				return;

			Reachability.CalculateReachability(entity, originArea);
		}

		protected override void DebugDraw()
		{
			if (Reachability == null)
				return;

			var planet = (MyPlanet)m_reachability.Container.Entity;
			Vector3D center = planet.WorldMatrix.Translation;
			Vector3D localPosition = MySector.ActiveCamera.GetPosition() - center;
			var areasComponent = planet.Components.Get<MyPlanetAreasComponent>();
			// Trace: a range of 1000, a radius of 60000 and 256 areas per face give
			// 1000/60000*π/2*256 ≈ 6.7, which truncates to 6 areas on each side of the camera's
			// area.
			int size = (int)(DebugDrawRange / planet.AverageRadius * Math.PI / 2 * areasComponent.AreaCount); // in areas;
			Vector2I lastArea = new Vector2I(areasComponent.AreaCount - 1);

			long areaId = areasComponent.GetArea(localPosition);
			m_reachability.CalculateReachability(MySession.Static.LocalCharacter, areaId);

			Vector2I center2D;
			int direction;
			MyPlanetAreasComponent.UnpackAreaId(areaId, out direction, out center2D.X, out center2D.Y);

			// The window is clamped to the grid of the camera's face, so only areas on that one
			// face are drawn.
			Vector2I rangeEnd = Vector2I.Clamp(center2D + size, Vector2I.Zero, lastArea);
			Vector2I rangeStart = Vector2I.Clamp(center2D - size, Vector2I.Zero, lastArea);

			for (int x = rangeStart.X; x <= rangeEnd.X; x++)
			{
				for (int y = rangeStart.Y; y <= rangeEnd.Y; y++)
				{
					Vector3D[] verticies = areasComponent.CalculateBounds(MyPlanetAreasComponent.PackAreaId(x, y, direction));
					// Each face's grid is stored row by row, so the index of cell (x, y) is
					// y*AreaCount+x.
					Color color = GetColor(m_reachability.Grids[direction][y * areasComponent.AreaCount + x].m_state);
					color.A = 32;

					// draw bigger areas at planet surface
					for (int i = 0; i < 4; i++)
					{
						// make sure we are above terrain level
						verticies[i].Normalize();

						int face;
						Vector2 uv;
						Vector3 samplePosition = (Vector3)verticies[i];
						MyCubemapHelpers.CalculateSampleTexcoord(ref samplePosition, out face, out uv);
						Vector3 vectorField;
						float terrainHeight = planet.Provider.Shape.GetValueForPositionCacheless(face, ref uv, out vectorField);
						terrainHeight += planet.Provider.Shape.Radius;

						// Each corner is first projected onto the unit sphere, then scaled to
						// terrain radius plus a quarter of a sector so the quad sits above the
						// ground.
						verticies[i] *= terrainHeight + areasComponent.ApproximateSectorSize / 4d;

						// local -> world
						verticies[i] += center;
					}
					// The two triangles 0-1-2 and 0-3-2 together fill the area's four-corner quad.
					MyRenderProxy.DebugDrawTriangle(verticies[0], verticies[1], verticies[2], color, true, true, false);
					MyRenderProxy.DebugDrawTriangle(verticies[0], verticies[3], verticies[2], color, true, true, false);
				}
			}

			// Display additional debug info
			MyPlanetAreasComponent.UnpackAreaId(areaId, out direction, out center2D.X, out center2D.Y);
			MyRenderProxy.DebugDrawText2D(new Vector2(0.0f), $"Current sector: x{center2D.X} y{center2D.Y} {(Base6Directions.Direction)direction} ({direction})\nStatus: {m_reachability.Grids[direction][center2D.Y * areasComponent.AreaCount + center2D.X]}", Color.White, 1);

			base.DebugDraw();
		}

		private Color GetColor(MyReachabilityState state)
		{
			// The checks run in order, so any state with the AvailableForTravel bit is blue even
			// if other bits are also set; a state matching none of the checks is green.
			if ((state & MyReachabilityState.AvailableForTravel) != 0)
				return Color.Blue;
			else if(state.HasReason(MyReachabilityState.BlockedByEnvironment))
				return Color.Orange;
			else if ((state & MyReachabilityState.BlockedByEnvironment) != 0)
				return Color.DarkGray;
			else if ((state & MyReachabilityState.OutOfRange) != 0)
				return Color.White;

			return Color.Green;
		}
	}
}
