// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Inventory: object builders of the inventory item, item tag and loot table definitions.
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    public class MyObjectBuilder_InventoryItemDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [XmlElement("Tag")]
        public string[] Tags;
        public int MaxStackAmount = 1;
    }

    public class MyObjectBuilder_ItemTagDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }

    public class MyObjectBuilder_LootTableDefinition : MyObjectBuilder_DefinitionBase
    {
    }
}
