/*
 * Container of respawn locations keyed by ulong that also exposes them as a collection.
 */
using System.Collections.Generic;
using VRage.Scene;

namespace Medieval.Entities.Components
{
	public interface IMyRespawnProvider : IMyObjectContainer<ulong, MyRespawnLocation>
	{
		ICollection<MyRespawnLocation> Locations { get; }
	}
}
