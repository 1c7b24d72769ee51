// Stand-in for the engine's Sandbox.ObjectBuilders.Definitions.Equipment: object builders of hand item and tool behavior definitions.
using VRage.Game;

namespace Sandbox.ObjectBuilders.Definitions.Equipment
{
    public class MyObjectBuilder_HandItemBehaviorDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_ToolBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
    {
        public float Efficiency = 1f;
        public string ToolheadMaterial;

        public class ActionDefinition
        {
        }
    }
}
