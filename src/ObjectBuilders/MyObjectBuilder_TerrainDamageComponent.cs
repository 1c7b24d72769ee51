/*
 * Entity component that saves terrain chunks waiting for regeneration, each a long RegenerateTime
 * and a Vector3I chunk coordinate, in a list that starts empty.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TerrainDamageComponent : MyObjectBuilder_EntityComponent
  {
    public List<PendingChunk> PendingChunks = new List<PendingChunk>();

    public struct PendingChunk
    {
      public long RegenerateTime;
      public Vector3I Chunk;

      /// <summary>
      /// Convenience constructor that sets both fields; as a struct it also keeps the implicit
      /// parameterless constructor that deserialization uses.
      /// </summary>
      public PendingChunk(long regenerateTime, Vector3I chunk)
      {
        RegenerateTime = regenerateTime;
        Chunk = chunk;
      }
    }
  }
}
