/*
 * Supplies waypoints for a player identity within a range of a location.
 */
using System.Collections.Generic;
using VRageMath;

namespace Medieval.Entities.Components
{
	public interface IMyWaypointProvider
	{
		IEnumerable<MyWaypoint> GetWaypoints(long playerIdentityId, Vector3D location, double range);
	}
}
