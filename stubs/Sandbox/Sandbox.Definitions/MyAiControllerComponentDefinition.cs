// Stand-in for the engine's Sandbox.Definitions: the AI controller component definition, kept as data.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_AiControllerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AiControllerComponentDefinition))]
    public class MyAiControllerComponentDefinition : MyEntityComponentDefinition
    {
    }
}
