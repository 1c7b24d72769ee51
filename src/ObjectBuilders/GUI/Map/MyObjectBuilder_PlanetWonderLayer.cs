/*
 * Planet map render layer that adds no fields to the base Name and Visible.
 */
using ObjectBuilders.GUI.Map;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetWonderLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
  }
}
