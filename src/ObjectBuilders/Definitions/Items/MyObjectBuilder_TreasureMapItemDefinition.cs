/*
 * Hand item definition for treasure maps that can reference a loot table and a loot container by
 * definition id.
 */
using Sandbox.ObjectBuilders.Definitions;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Items
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TreasureMapItemDefinition : MyObjectBuilder_HandItemDefinition
  {
    public SerializableDefinitionId? LootTable;
    public SerializableDefinitionId? LootContainer;
  }
}
