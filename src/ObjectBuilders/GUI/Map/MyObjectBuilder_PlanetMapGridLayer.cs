/*
 * Planet map layer with an optional GridColor that is null when not given.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetMapGridLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public Color? GridColor;
  }
}
