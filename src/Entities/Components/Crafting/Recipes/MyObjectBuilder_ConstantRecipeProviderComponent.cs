/*
 * Save-state builder for the constant recipe provider component; it declares no fields of its own.
 */
using VRage;
using VRage.ObjectBuilders;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using VRage.Game.ObjectBuilders.ComponentSystem;
using System.Xml.Serialization;

namespace Medieval.Entities.Components.Crafting.Recipes
{
    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_ConstantRecipeProviderComponent : MyObjectBuilder_MultiComponent
	{
    }
}
