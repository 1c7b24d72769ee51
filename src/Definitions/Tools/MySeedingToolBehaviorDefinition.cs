/*
 * Declares the seeding tool behavior definition, which adds no fields or loading steps to the base
 * tool definition.
 */
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_SeedingToolBehaviorDefinition))]
    public class MySeedingToolBehaviorDefinition : MyToolBehaviorDefinition
    {
    }
}
