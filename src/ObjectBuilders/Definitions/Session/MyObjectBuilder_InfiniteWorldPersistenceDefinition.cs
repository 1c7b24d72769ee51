/*
 * Infinite world persistence settings: an optional byte MaxLod, grid size and LOD threshold as
 * doubles, and a force-load flag.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InfiniteWorldPersistenceDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public byte? MaxLod;
    public double? GridSize;
    public double? LodSizeThreshold;
    public bool? ForceLoadAll;
  }
}
