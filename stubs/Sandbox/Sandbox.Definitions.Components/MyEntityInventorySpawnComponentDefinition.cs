// Stand-in for the engine's Sandbox.Definitions.Components: the entity inventory spawn component definition, kept as data.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Components
{
    public class MyObjectBuilder_EntityInventorySpawnComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityInventorySpawnComponentDefinition))]
    public class MyEntityInventorySpawnComponentDefinition : MyEntityComponentDefinition
    {
    }
}
