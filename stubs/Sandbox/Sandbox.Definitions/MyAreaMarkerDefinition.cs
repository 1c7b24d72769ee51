// Stand-in for the engine's Sandbox.Definitions: the area marker definition, kept as data.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_AreaMarkerDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AreaMarkerDefinition))]
    public class MyAreaMarkerDefinition : MyVisualDefinitionBase
    {
    }
}
