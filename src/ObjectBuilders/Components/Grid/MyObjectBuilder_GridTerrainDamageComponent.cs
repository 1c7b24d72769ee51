/*
 * Saved grid terrain damage state with one Regenerate flag, which starts true on a new instance
 * rather than false.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridTerrainDamageComponent : MyObjectBuilder_EntityComponent
  {
    public bool Regenerate = true;
  }
}
