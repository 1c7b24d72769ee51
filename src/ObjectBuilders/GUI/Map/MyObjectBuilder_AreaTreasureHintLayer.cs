/*
 * Planet map layer with an optional Color that stays null when its element is absent.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaTreasureHintLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public Color? Color;
  }
}
