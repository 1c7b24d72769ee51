// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Inventory: object builders of the inventory item, item tag and loot table (its items) definitions.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder;
using VRageMath;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    public class MyObjectBuilder_InventoryItemDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [XmlElement("Tag")]
        public string[] Tags;
        public int MaxStackAmount = 1;
        public float Mass;
        public Vector3 Size;
        public string PhysicalMaterial;
        public string Model;
    }

    public class MyObjectBuilder_ItemTagDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }

    public class MyObjectBuilder_LootTableDefinition : MyObjectBuilder_DefinitionBase
    {
        public class Entry
        {
            [XmlAttribute] public string Type;
            [XmlAttribute] public string Subtype;
            [XmlAttribute] public int Amount = 1;
        }

        // The items (with their amounts) that the table puts in an inventory.
        [XmlElement("Item")]
        public List<Entry> Items;
    }

    // An item id (Type and Subtype attributes) or an item tag (Tag attribute), as data files name recipe entries.
    public struct DefinitionTagId
    {
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public string Subtype;
        [XmlAttribute]
        public string Tag;

        public bool IsValid() => !string.IsNullOrEmpty(Tag) || (!string.IsNullOrEmpty(Subtype) && MyObjectBuilderType.TryParse(Type, out _));

        public static implicit operator MyDefinitionId(DefinitionTagId id)
        {
            if (!string.IsNullOrEmpty(id.Tag))
                return new MyDefinitionId(typeof(MyObjectBuilder_ItemTagDefinition), id.Tag);
            return MyObjectBuilderType.TryParse(id.Type, out var type) ? new MyDefinitionId(type, id.Subtype) : default;
        }

        public override string ToString() => string.IsNullOrEmpty(Tag) ? $"{Type}/{Subtype}" : $"Tag:{Tag}";
    }
}
