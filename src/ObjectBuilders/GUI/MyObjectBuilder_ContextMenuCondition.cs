/*
 * Base for context menu conditions, with a DisabledDescription that defaults to an empty string,
 * not null.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ContextMenuCondition : MyObjectBuilder_Base
  {
    public string DisabledDescription = string.Empty;
  }
}
