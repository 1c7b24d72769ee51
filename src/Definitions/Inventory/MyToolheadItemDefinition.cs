/*
 * Loads a durable toolhead item. When a crafting category name is given, Init looks that category
 * up through the definition manager, so CraftingCategory holds the resolved definition.
 */
using Sandbox.Definitions.Inventory;

using VRage;
using VRage.Components;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Definitions.Inventory;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRageMath;

using Medieval.ObjectBuilders.Definitions.GUI;
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Definitions.Inventory;

using Sandbox.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders;

namespace Medieval.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_ToolheadItemDefinition))]
    [MyDependency(typeof(MyCraftingCategoryDefinition))]
    public class MyToolheadItemDefinition : MyDurableItemDefinition
    {
        public MyCraftingCategoryDefinition CraftingCategory;

        /// <summary>
        /// Initialize the definition.
        /// </summary>
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // This is a direct cast, so a builder of another type throws here instead of giving
            // null.
            MyObjectBuilder_ToolheadItemDefinition definition = (MyObjectBuilder_ToolheadItemDefinition)builder;

            // An empty or missing name leaves CraftingCategory null, and no lookup is made.
            if(string.IsNullOrEmpty(definition.CraftingCategory) == false)
            {
                CraftingCategory = MyDefinitionManager.Get<MyCraftingCategoryDefinition>(definition.CraftingCategory, false);
            }
        }
    }
}
