/*
 * Copies the rope tool's rope definition id and its rope removal time in milliseconds from its
 * object builder.
 */
using VRage.Game;
using VRage.Game.Definitions;
using Sandbox.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Tools;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_RopeToolBehaviorDefinition))]
    public class MyRopeToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        /// <summary>
        /// Filled from the builder's RopeDefinitionId.
        /// </summary>
        public MyDefinitionId RopeDefinitiondId;
        /// <summary>
        /// A millisecond count taken as given, with no minimum applied.
        /// </summary>
        public int RopeRemoveTimeMs;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var toolDefinition = (MyObjectBuilder_RopeToolBehaviorDefinition)builder;
            RopeDefinitiondId = toolDefinition.RopeDefinitionId;
            RopeRemoveTimeMs = toolDefinition.RopeRemoveTimeMs;
        }
    }
}
