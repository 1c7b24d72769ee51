/*
 * Empty object builder for the slider controller, with no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Layouts
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SliderController : MyObjectBuilder_Base
  {
  }
}
