// Stand-in for the engine's VRage.Game.ObjectBuilders: the builder of a planet map provider.
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders
{
    public class MyObjectBuilder_PlanetMapProvider : MyObjectBuilder_Base
    {
    }
}
