/*
 * Empty object builder for the signpost icon controller, with no fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Controllers
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SignpostIconController : MyObjectBuilder_Base
  {
  }
}
