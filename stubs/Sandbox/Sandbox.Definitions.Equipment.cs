// Stand-in for the engine's Sandbox.Definitions.Equipment: hand item behavior and tool behavior definitions.
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Sandbox.Definitions.Equipment
{
    [MyDefinitionType(typeof(MyObjectBuilder_HandItemBehaviorDefinition))]
    public class MyHandItemBehaviorDefinition : MyDefinitionBase
    {
        public virtual bool HandlesInput => false;
        public MyStringHash HitReportingSound;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ToolBehaviorDefinition))]
    public class MyToolBehaviorDefinition : MyHandItemBehaviorDefinition
    {
        public float Efficiency = 1f;
        public MyStringHash? ToolheadMaterial;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            if (builder is MyObjectBuilder_ToolBehaviorDefinition tool)
            {
                Efficiency = tool.Efficiency;
                ToolheadMaterial = string.IsNullOrWhiteSpace(tool.ToolheadMaterial) ? (MyStringHash?)null : MyStringHash.GetOrCompute(tool.ToolheadMaterial);
            }
        }

        public class ActionData
        {
            public readonly MyObjectBuilder_ToolBehaviorDefinition.ActionDefinition Definition;

            public ActionData(MyObjectBuilder_ToolBehaviorDefinition.ActionDefinition definition) => Definition = definition;
        }
    }
}
