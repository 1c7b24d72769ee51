// Stand-in for the engine's Sandbox.Definitions.Components.Character: the character pickup component definition and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Components.Character
{
    public class MyObjectBuilder_CharacterPickupComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_CharacterPickupComponentDefinition))]
    public class MyCharacterPickupComponentDefinition : MyEntityComponentDefinition
    {
    }

    public class MyCharacterPhysicsDefinition : MyEntityComponentDefinition
    {
        public float Mass { get; set; }
    }
}
