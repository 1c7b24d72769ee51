/*
 * Saved landscape stake state holding a list of long connection ids, which is null unless set.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Planet
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LandscapeStakeComponent : MyObjectBuilder_EntityComponent
  {
    public List<long> Connections;
  }
}
