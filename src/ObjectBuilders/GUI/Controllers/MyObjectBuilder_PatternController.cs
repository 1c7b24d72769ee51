/*
 * Empty object builder for the pattern controller, with no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Controllers
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PatternController : MyObjectBuilder_Base
  {
  }
}
