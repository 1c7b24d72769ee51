/*
 * Base travel reachability service: every area counts as reachable and Passable, every distance is
 * 0, and CalculateReachability does nothing, so derived classes must supply real rules. Draw only
 * forwards to the first planet's MyPlanetReachabilityComponent while EnableDebugDraw is set.
 */
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using VRage.Game.Components;
using VRage.Game.Entity;
using System.Linq;
using Medieval.Entities.Components.Planet;
using ObjectBuilders.GameSystems;

namespace Medieval.GameSystems
{
	/// <summary>
	/// Handles precalculating travel reachability around planets across kingdom area boundaries
	/// </summary>
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 0, typeof(MyObjectBuilder_TravelReachabilityComponent))]
	public class MyTravelReachabilityComponent : MySessionComponentBase
	{
		public static float DebugDrawRange = 100f;
		public static bool EnableDebugDraw = false;

		/// <inheritdoc/>
		public override void Draw()
		{
			if ( EnableDebugDraw )
				DebugDraw();
		}

		/// <summary>
		/// Returns whether the entity is able to reach the given area
		/// </summary>
		public virtual bool IsReachable(MyEntity entity, long areaId)
		{
			return true;
		}

		/// <summary>
		/// Returns whether the entity is able to reach the given area. If it's not the return value
		/// gives the reason why.
		/// </summary>
		public virtual MyReachabilityState IsReachable(long areaId)
		{
			return MyReachabilityState.Passable;
		}

		public virtual void CalculateReachability(MyEntity entity, long originArea)
		{

		}

		public virtual int GetDistance(long areaId)
		{
			return 0;
		}

		protected virtual void DebugDraw()
		{
			// Only the first planet returned is drawn; nothing is drawn when there are no planets
			// or that planet lacks the component.
			MyPlanet result = MyPlanets.GetPlanets().FirstOrDefault();
			if ( result != null )
				result.Components.Get<MyPlanetReachabilityComponent>()?.DebugDraw();
		}
	}
}
