// Stand-in for the engine's VRage.Game: the entity, multi and session component definition builders, the entity and multi-component definitions, and small types definitions read (interpolation, movement modifiers, damage settings).
using VRage.Game.Definitions;

namespace VRage.Game
{
    public class MyObjectBuilder_EntityComponentDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_MultiComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }

    public class MyObjectBuilder_SessionComponentDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityComponentDefinition))]
    public class MyEntityComponentDefinition : MyDefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_MultiComponentDefinition))]
    public class MyMultiComponentDefinition : MyEntityComponentDefinition
    {
    }

    public enum MyCharacterMovementModifier
    {
        Walking,
        Running,
        Sprinting,
        Sprint,
        Crouching,
        Stride,
    }

    public struct DamageSettings
    {
        public float ImpactEnergyReduction;
        public float SeparatingVelocityThreshold;
        public float ImpactEnergyThreshold;
    }
}
