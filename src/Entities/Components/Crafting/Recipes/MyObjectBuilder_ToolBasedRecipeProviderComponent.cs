/*
 * Save-state builder for the tool-based recipe provider component; it declares no fields of its
 * own.
 */
using System.Xml.Serialization;
using VRage;
using VRage.ObjectBuilders;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval.Entities.Components.Crafting.Recipes
{
    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_ToolBasedRecipeProviderComponent : MyObjectBuilder_MultiComponent
    {
	}
}
