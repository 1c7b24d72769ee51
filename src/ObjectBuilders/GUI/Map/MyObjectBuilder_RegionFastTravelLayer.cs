/*
 * Planet map layer with the same four reachability colors as the kingdom layer, plus a Texture
 * name.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RegionFastTravelLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public Color UnreachableColor;
    public Color ReachableColor;
    public Color BlockedByTerrainColor;
    public Color BlockedByPlayerColor;
    public string Texture;
  }
}
