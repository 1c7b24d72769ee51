// Stand-in for the engine's Sandbox.Definitions: the tree definition, kept as data.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_TreeDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_TreeDefinition))]
    public class MyTreeDefinition : MyDefinitionBase
    {
    }
}
