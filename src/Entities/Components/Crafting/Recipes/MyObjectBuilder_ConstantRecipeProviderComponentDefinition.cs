using System.Collections.Generic;
using VRage;
using VRage.ObjectBuilders;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using System.Xml.Serialization;

namespace Medieval.Entities.Components.Crafting.Recipes
{
    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_ConstantRecipeProviderComponentDefinition : MyObjectBuilder_MultiComponentDefinition
    {
		/// <summary>
		/// List of crafting category IDs whose recipes will be available.
		/// </summary>
		[XmlElement("Category")]
		public string[] Categories;

		/// <summary>
		/// List of crafting recipe IDs whose recipes will be available.
		/// </summary>
		[XmlElement("Recipe")]
		public SerializableDefinitionId[] Recipes;
	}
}
