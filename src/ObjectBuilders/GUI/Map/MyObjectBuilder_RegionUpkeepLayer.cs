/*
 * Planet map render layer that adds a single TaxIcon string, as the area upkeep layer does.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RegionUpkeepLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public string TaxIcon;
  }
}
