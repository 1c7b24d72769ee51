/*
 * Keeps a per-planet registry of waypoints under generated integer ids. Range queries combine the
 * stored waypoints near a point with whatever every registered provider reports. Providers are
 * held in a set, so adding the same provider twice has no extra effect. MyWaypoint is the plain
 * data record for one marker, and each of its constructors starts it with a white colour unless a
 * definition supplies one.
 */
using System.Collections.Generic;
using System.Linq;
using ObjectBuilders.Components;
using VRage.Game.Components;
using VRage.Utils;
using VRage.Game.Entity;
using VRage.ObjectBuilder;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_PlanetaryWaypointComponent))]
    public class MyPlanetaryWaypointComponent : MyEntityComponent
    {
        public override string DebugName { get { return "Planet Waypoint System"; } }

        readonly Dictionary<int, MyWaypoint> m_waypoints = new Dictionary<int, MyWaypoint>();
        readonly HashSet<IMyWaypointProvider> m_providers = new HashSet<IMyWaypointProvider>();

        /// <summary>
        /// Last id handed out. Because it is pre-incremented, the first waypoint gets id 1, so 0 is
        /// never a stored key.
        /// </summary>
        int m_runningId = 0;

        public int AddWaypoint(MyWaypoint waypoint)
        {
            // Each call gets a fresh key, so adding the same waypoint object twice stores it under
            // two ids. The object itself is stored unchanged.
            int waypointId = ++m_runningId;
            m_waypoints.Add(waypointId, waypoint);
            return waypointId;
        }
        public bool TryGetWaypoint(int id, out MyWaypoint data)
        {
            return m_waypoints.TryGetValue(id, out data);
        }

        public void AddWaypointProvider(IMyWaypointProvider provider)
        {
            m_providers.Add(provider);
        }

        public void RemoveWaypointProvider(IMyWaypointProvider provider)
        {
            m_providers.Remove(provider);
        }

        public IEnumerable<MyWaypoint> GetInRange(long playerIdentityId, Vector3D location, double range)
        {
            // Squared distances avoid a square root. With range 10 the limit is 100, and because
            // the test is strict, a waypoint exactly 10 away is left out.
            double rangeSquared = range * range;
            var waypoints = m_waypoints.Values.Where(x =>
                Vector3D.DistanceSquared(x.Position, location) < rangeSquared
            );

            if (m_providers.Count == 0)
                return waypoints;

            // The query is lazy: it is evaluated only when the caller enumerates it, and it reads
            // the dictionary at that moment. Provider results are appended without this
            // component's distance filter; each provider gets the range and applies its own rules.
            return waypoints.Concat(m_providers.SelectMany(x => x.GetWaypoints(playerIdentityId, location, range)));
        }
    }

    public class MyWaypoint
    {
        public int Id;

        public long Owner;

        public Vector3D Position;

        public MyStringHash Tag;

        public VRageMath.Color Color;
        public string Name;
        public string Description;
        public string Icon;

        public MyWaypoint(string name)
        {
            Name = name;
            Color = VRageMath.Color.White;
        }

        public MyWaypoint(string name, MyStringHash tag)
        {
            Name = name;
            Color = VRageMath.Color.White;
            Tag = tag;
        }

        public MyWaypoint(string name, Definitions.GUI.MyWaypointDefinition def)
        {
            Name = name;
            Color = def.Color;
            Tag = def.Id.SubtypeId;
            Icon = def.Icon;
        }
    }
}
