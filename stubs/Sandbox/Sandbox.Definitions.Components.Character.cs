// Stand-in for the engine's Sandbox.Definitions.Components.Character: the character pickup and physics component definitions and their builders.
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

    public class MyObjectBuilder_CharacterPhysicsDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public float Mass;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_CharacterPhysicsDefinition))]
    public class MyCharacterPhysicsDefinition : MyEntityComponentDefinition
    {
        public float Mass { get; set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Mass = ((MyObjectBuilder_CharacterPhysicsDefinition)builder).Mass;
        }
    }
}
