/*
 * Base builder for planet map layers: a Name and a Visible flag that defaults to true.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetMapRenderLayer : MyObjectBuilder_Base
  {
    public string Name;
    public bool Visible = true;
  }
}
