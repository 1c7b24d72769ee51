/*
 * Object builder for a context menu; it has no fields of its own.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ContextMenu : MyObjectBuilder_Base
  {
  }
}
