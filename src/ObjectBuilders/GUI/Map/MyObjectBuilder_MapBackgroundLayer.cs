/*
 * Planet map render layer with only the base Name and Visible fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MapBackgroundLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
  }
}
