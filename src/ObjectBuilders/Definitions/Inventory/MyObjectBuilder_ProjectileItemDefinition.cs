/*
 * Inventory item definition for projectiles that references an ammo definition by its definition
 * id.
 */
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ProjectileItemDefinition : MyObjectBuilder_InventoryItemDefinition
  {
    public SerializableDefinitionId Ammo;
  }
}
