// Stand-in for the engine's Sandbox.ObjectBuilders.Definitions: object builders of the hand item, durable item, research and projectile ammo definitions.
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Sandbox.ObjectBuilders.Definitions
{
    public class MyObjectBuilder_HandItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        public int MaxDurability;
        public string PhysicalMaterial;
        public bool AllowEmotes = true;
        public SerializableDefinitionId[] Behaviors;
    }

    public class MyObjectBuilder_DurableItemDefinition : MyObjectBuilder_HandItemDefinition
    {
    }

    public class MyObjectBuilder_ResearchDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_ProjectileAmmoDefinition : MyObjectBuilder_InventoryItemDefinition
    {
    }
}
