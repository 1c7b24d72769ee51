using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DynamicItemConstraint : MyObjectBuilder_DefinitionBase
  {
    public SerializableDefinitionId? UniqueId;
  }
}
