// Stand-in for the engine's VRage.Definitions.Physics: constraint definitions and their builders.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Physics
{
    public class MyObjectBuilder_ConstraintDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_HavokConstraintDefinition : MyObjectBuilder_ConstraintDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ConstraintDefinition))]
    public class MyConstraintDefinition : MyDefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HavokConstraintDefinition))]
    public class MyHavokConstraintDefinition : MyConstraintDefinition
    {
    }
}
