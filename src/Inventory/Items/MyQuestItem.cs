/*
 * Defines a quest item: an object builder and an inventory item class that add no state of their
 * own, plus a definition whose builder can name a quest by definition id. When the definition
 * loads, that id is copied into the Quest property, where every item of this definition can read
 * it.
 */
using System.Xml.Serialization;
using VRage.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.ObjectBuilders.Inventory;

namespace Medieval.Inventory.Items
{
    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_QuestItem : MyObjectBuilder_UsableItem {}

    [MyInventoryItemType(typeof(MyObjectBuilder_QuestItem))]
    public class MyQuestItem : MyInventoryItem
    {
    }

    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_QuestItemDefinition : MyObjectBuilder_UsableItemDefinition
	{
		public SerializableDefinitionId? Quest;
	}

    [MyDefinitionType(typeof(MyObjectBuilder_QuestItemDefinition))]
    public class MyQuestItemDefinition : Sandbox.Definitions.MyUsableItemDefinition
    {
        public MyDefinitionId Quest { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objectBuilder = builder as MyObjectBuilder_QuestItemDefinition;
            
            // A builder that leaves Quest unset produces a default MyDefinitionId, so Quest is
            // never null, but it can hold an empty id.
            Quest = objectBuilder.Quest ?? new MyDefinitionId();
        }
    }
}
