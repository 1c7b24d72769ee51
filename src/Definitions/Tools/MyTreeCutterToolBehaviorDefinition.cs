/*
 * Loads the tree cutter tool's primary log effect by wrapping the builder's value in a new
 * ActionData.
 */
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_TreeCutterToolBehaviorDefinition))]
    public class MyTreeCutterToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        public ActionData PrimaryLogEffect;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // A direct cast, so a builder of another type throws here.
            var blockDefinition = (MyObjectBuilder_TreeCutterToolBehaviorDefinition)builder;
            PrimaryLogEffect = new ActionData(blockDefinition.PrimaryLogEffect);
        }
    }
}
