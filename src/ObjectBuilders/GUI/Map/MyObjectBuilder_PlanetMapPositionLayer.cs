/*
 * Planet map layer naming two images, LocalPlayerImage and OtherPlayersImage.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetMapPositionLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public string LocalPlayerImage;
    public string OtherPlayersImage;
  }
}
