/*
 * Saved form of the crafting scheduler queue: each entry keeps a recipe id, the ingredient items
 * held for it and an optional author.
 */
using System.Xml.Serialization;
using Medieval.Entities.Components.Crafting;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization;
using VRage.Serialization.Xml;


namespace Medieval.Entities.Components.Crafting
{
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_CraftingScheduler : MyObjectBuilder_MultiComponent
	{
		public class QueueItem
		{
			public SerializableDefinitionId RecipeId;

			[XmlElement("Item", Type = typeof(MyAbstractXmlSerializer<MyObjectBuilder_InventoryItem>))]
			[DynamicItem(false)]
			[Nullable]
			public MySerializableList<MyObjectBuilder_InventoryItem> Items = new MySerializableList<MyObjectBuilder_InventoryItem>();

            public CraftingAuthor? Author;
		}

		/// <summary>
		/// Left null when the queue is empty; a null or empty array both load as an empty queue.
		/// </summary>
		[XmlElement("QueuedItem")]
		[Nullable]
		public QueueItem[] Queue;
	}
}
