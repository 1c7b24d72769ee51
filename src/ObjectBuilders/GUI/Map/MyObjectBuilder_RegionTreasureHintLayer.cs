/*
 * Planet map layer with an optional Color that is null when its element is absent.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RegionTreasureHintLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public Color? Color;
  }
}
