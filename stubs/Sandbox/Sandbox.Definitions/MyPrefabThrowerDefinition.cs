// Stand-in for the engine's Sandbox.Definitions: the prefab thrower definition, kept as data.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_PrefabThrowerDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_PrefabThrowerDefinition))]
    public class MyPrefabThrowerDefinition : MyVisualDefinitionBase
    {
    }
}
