// Stand-in for the engine's VRage.ObjectBuilders.Components: the inventory component's object builder (its item stacks and next item id).
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Inventory;

namespace VRage.ObjectBuilders.Components
{
    public class MyObjectBuilder_Inventory : MyObjectBuilder_MultiComponent
    {
        [XmlArrayItem("Item")]
        public MySerializableList<MyObjectBuilder_InventoryItem> Items = new MySerializableList<MyObjectBuilder_InventoryItem>();

        public uint NextItemId = 1;

        public int? MaxItemCount;
    }
}
