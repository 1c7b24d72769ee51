/*
 * Context menu condition with no fields beyond the base DisabledDescription.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LastRespawnCondition : MyObjectBuilder_ContextMenuCondition
  {
  }
}
