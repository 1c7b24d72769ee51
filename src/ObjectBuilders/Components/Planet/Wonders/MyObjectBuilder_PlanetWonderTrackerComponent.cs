/*
 * Saved wonder areas for a planet, as a list of MyWonderAreaInfo entries that starts empty on a
 * new instance rather than null.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Planet.Wonders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetWonderTrackerComponent : MyObjectBuilder_EntityComponent
  {
    public List<MyWonderAreaInfo> Areas = new List<MyWonderAreaInfo>();
  }
}
