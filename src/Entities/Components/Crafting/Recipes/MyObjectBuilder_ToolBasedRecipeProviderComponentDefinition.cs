using VRage;
using VRage.ObjectBuilders;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using System.Xml.Serialization;

namespace Medieval.Entities.Components.Crafting.Recipes
{
    /// <summary>
    /// Lists whose crafted output wears down toolheads and which inventory supplies the recipes.
    /// </summary>
    [MyObjectBuilderDefinition(null), XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_ToolBasedRecipeProviderComponentDefinition : MyObjectBuilder_MultiComponentDefinition
    {
        /// <summary>
        /// Inventory to monitor for toolheads. Must be an item in the entity this component is added to!
        /// </summary>
        public SerializableDefinitionId? MonitoredInventory;

        /// <summary>
        /// Constraint to limit displayed toolheads through.
        /// </summary>
        public SerializableDefinitionId? ToolheadConstraint;

        /// <summary>
        /// When crafting is completed, the current tool in the inventory will lose durability if it can craft the recipe. The other components will be searched in order of this array.
        /// </summary>
        [XmlElement("DamagingCraftingComponent")]
        public SerializableDefinitionId[] DamagingCraftingComponents;
    }
}
