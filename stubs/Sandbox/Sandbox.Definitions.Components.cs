// Stand-in for the engine's Sandbox.Definitions.Components: the entity effects component definition and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Components
{
    public class MyObjectBuilder_EntityFXComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityFXComponentDefinition))]
    public class MyEntityFXComponentDefinition : MyEntityComponentDefinition
    {
    }
}
