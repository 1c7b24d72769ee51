/*
 * Terrain damage component definition with an optional regenerate delay and an optional chunk
 * size, both null when omitted.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Components.Planet
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TerrainDamageComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public TimeDefinition? RegenerateDelay;
    public int? ChunkSize;
  }
}
