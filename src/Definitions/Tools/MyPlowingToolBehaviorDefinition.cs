/*
 * Declares a plowing tool behavior with no settings beyond those the base tool definition loads
 * from the builder.
 */
using VRage.Game;
using VRage.Game.Definitions;
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_PlowingToolBehaviorDefinition))]
    public class MyPlowingToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
        }
    }
}
