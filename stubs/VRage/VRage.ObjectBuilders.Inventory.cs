// Stand-in for the engine's VRage.ObjectBuilders.Inventory: object builders of inventory items (an id, an amount and an item id; a block item's also names its block's builder type) and of inventory constraints.
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;

namespace VRage.ObjectBuilders.Inventory
{
    [ProtoContract]
    [XmlInclude(typeof(MyObjectBuilder_UsableItem))]
    [XmlInclude(typeof(MyObjectBuilder_BlockItem))]
    public class MyObjectBuilder_InventoryItem : MyObjectBuilder_Base
    {
        [ProtoMember(1)]
        public int Amount = 1;

        [ProtoMember(2)]
        public uint ItemId;
    }

    [ProtoContract]
    [XmlInclude(typeof(MyObjectBuilder_HandItem))]
    [XmlInclude(typeof(MyObjectBuilder_ConsumableItem))]
    public class MyObjectBuilder_UsableItem : MyObjectBuilder_InventoryItem
    {
    }

    [ProtoContract]
    [XmlInclude(typeof(MyObjectBuilder_DurableItem))]
    public class MyObjectBuilder_HandItem : MyObjectBuilder_UsableItem
    {
    }

    [ProtoContract]
    [XmlInclude(typeof(MyObjectBuilder_EquipmentItem))]
    public class MyObjectBuilder_DurableItem : MyObjectBuilder_HandItem
    {
        [ProtoMember(1)]
        public int Durability;
    }

    [ProtoContract]
    public class MyObjectBuilder_EquipmentItem : MyObjectBuilder_DurableItem
    {
    }

    [ProtoContract]
    public class MyObjectBuilder_ConsumableItem : MyObjectBuilder_UsableItem
    {
    }

    [ProtoContract]
    public class MyObjectBuilder_BlockItem : MyObjectBuilder_InventoryItem
    {
        [ProtoMember(1)]
        public string ObjectBuilderType;
    }

    public class MyObjectBuilder_InventoryConstraint : MyObjectBuilder_DefinitionBase
    {
        public bool IsWhitelist = true;

        [XmlElement("Entry")]
        public SerializableDefinitionId[] Entries;

        [XmlElement("Tag")]
        public string[] Tags;
    }
}
