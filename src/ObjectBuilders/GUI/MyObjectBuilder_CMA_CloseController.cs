/*
 * Context menu action with no fields, used to close a controller.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CMA_CloseController : MyObjectBuilder_ContextMenuAction
  {
  }
}
