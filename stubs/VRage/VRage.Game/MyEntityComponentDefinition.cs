// Stand-in for the engine's VRage.Game: the entity component, multi-component and container definitions and their object builders.
using System.Collections.Generic;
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

    public enum InterpolationMethod
    {
        Linear,
        Smoothstep,
        Step,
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
}

namespace VRage.Game
{
    public class MyObjectBuilder_VisualDefinitionBase : MyObjectBuilder_DefinitionBase
    {
    }
}
