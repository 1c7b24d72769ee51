/*
 * Context menu condition carrying one IsEnabled flag, false unless set.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ButtonEnabledCondition : MyObjectBuilder_ContextMenuCondition
  {
    public bool IsEnabled;
  }
}
