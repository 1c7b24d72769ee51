/*
 * Settings for a crafting scheduler: which crafting component it feeds, which recipe providers it
 * draws from, manual or automatic recipe selection, whether inventories get constraints, and the
 * queue capacity.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.FileSystem;
using VRage.Game;


namespace Medieval.Entities.Components.Crafting
{
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_CraftingSchedulerDefinition : MyObjectBuilder_MultiComponentDefinition
	{
		public enum RecipeSelectionOptions
		{
			Manual,
			Automatic
		}

		public SerializableDefinitionId? CraftingComponent;

		[XmlElement("RecipeProvider")]
		public SerializableDefinitionId[] RecipeProviders;

		public RecipeSelectionOptions? RecipeSelection;
		public bool? ConstrainInventories;

		public uint? QueueSize;
	}
}
