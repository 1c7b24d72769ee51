// Stand-in for the engine's VRage.ObjectBuilders.Definitions: the builder type that names pathfinding layer definitions.
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    public class MyObjectBuilder_RDPathfindingLayerDefinition : MyObjectBuilder_DefinitionBase
    {
    }
}
