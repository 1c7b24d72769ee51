/*
 * Stores the definition id of the entity this placer tool uses, copied from its object builder
 * without any default.
 */
using VRage.Game;
using VRage.Game.Definitions;
using Sandbox.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Tools;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_EntityPlacerBehaviorDefinition))]
    public class MyEntityPlacerBehaviorDefinition : MyToolBehaviorDefinition
    {
        public MyDefinitionId EntityDefinitionId;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // A direct cast, so a builder of the wrong type throws instead of producing null.
            var toolDefinition = (MyObjectBuilder_EntityPlacerBehaviorDefinition)builder;
            EntityDefinitionId = toolDefinition.EntityDefinitionId;
        }
    }
}
