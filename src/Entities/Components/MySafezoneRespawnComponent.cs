/*
 * Respawn component registered for the safezone respawn object builder, using the base entity
 * respawn logic with safezone respawn locations.
 */
using ObjectBuilders.Components;
using VRage.Components;
using VRage.Game.Components;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_SafezoneRespawnComponent))]
    public class MySafezoneRespawnComponent : MyEntityRespawnComponent<MySafezoneRespawnLocation>
    {
    }
}
