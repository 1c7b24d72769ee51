/*
 * Session component data holding a maximum LOD level and a chunk size.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PersistenceViewers : MyObjectBuilder_SessionComponent
  {
    public int MaxLod;
    public double ChunkSize;
  }
}
