/*
 * Entity component builder for a cuttable tree. It saves the tree and cutting definition ids, plus
 * an origin sector and an environment id. The origin sector and environment id are both nullable.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Scene;

namespace Medieval.ObjectBuilders.Components.Trees
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CuttableTreeComponent : MyObjectBuilder_EntityComponent
  {
    public SerializableDefinitionId TreeDefinitionId;
    public SerializableDefinitionId CuttingDefinitionId;
    public EntityId? OriginSectorId;
    public int? OriginEnvironmentId;
  }
}
