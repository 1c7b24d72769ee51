/*
 * Context menu condition holding one MyOnlineModeEnum value, OnlineMode, read from XML.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_OnlineModeCondition : MyObjectBuilder_ContextMenuCondition
  {
    public MyOnlineModeEnum OnlineMode;
  }
}
