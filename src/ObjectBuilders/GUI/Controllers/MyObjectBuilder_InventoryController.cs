/*
 * Empty object builder for the inventory controller, with no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Controllers
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InventoryController : MyObjectBuilder_Base
  {
  }
}
