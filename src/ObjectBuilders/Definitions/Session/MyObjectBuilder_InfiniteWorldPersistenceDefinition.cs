using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InfiniteWorldPersistenceDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public int? MaxLod;
    public int? GridSize;
    public int? LodSizeThreshold;
    public bool? ForceLoadAll;
  }
}
