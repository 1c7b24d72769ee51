/*
 * Planet map definition with separate layer sets for the kingdom view and the region view.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetMapDefinition : MyObjectBuilder_DefinitionBase
  {
    public MapView KingdomView;
    public MapView RegionView;
  }
}
