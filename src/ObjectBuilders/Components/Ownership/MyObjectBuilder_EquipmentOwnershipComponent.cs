/*
 * Data record for an equipment ownership component, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components.Ownership
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EquipmentOwnershipComponent : MyObjectBuilder_EntityComponent
  {
  }
}
