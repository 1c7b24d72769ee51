/*
 * A single respawn location type for safe zones that adds nothing to its base class.
 */
using Medieval.ObjectBuilders.Session;

namespace Medieval.Entities.Components
{
    [MyRespawnLocationType(typeof(MyObjectBuilder_SafezoneRespawnLocation))]
    public class MySafezoneRespawnLocation : MySingleRespawnLocation
    {
    }
}
