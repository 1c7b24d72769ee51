/*
 * Serializable tree cutter tool settings that add one PrimaryLogEffect, typed as the base tool
 * behavior's nested ActionDefinition.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TreeCutterToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public MyObjectBuilder_ToolBehaviorDefinition.ActionDefinition PrimaryLogEffect;
  }
}
