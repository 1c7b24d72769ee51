/*
 * Planet map render layer that adds one ActionImage string to the base Name and Visible.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ActionTrackingLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public string ActionImage;
  }
}
