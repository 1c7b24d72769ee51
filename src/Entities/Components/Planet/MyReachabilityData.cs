/*
 * Pairs a reachability flag set with an integer distance.
 */
using Medieval.GameSystems;
using VRage.Serialization;

namespace Medieval.Entities.Components.Planet;

public struct MyReachabilityData
{
    public MyReachabilityState m_state;
    public int m_distance;
}
