/*
 * Turns inventory items into grid cells and hover tooltips for the GUI. CreateItem fills the icons
 * from the item's definition, keeps the item itself as UserData and attaches the tooltip from
 * GetTooltip. GetTooltip builds the text in a fixed order: title, mass, stack size, description,
 * type-specific stat lines, usage hints, then debug lines. Each type check is its own if, so an
 * item that matches several types gets every matching section.
 */
using Medieval.Definitions.Inventory;
using Medieval.Inventory;
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;
using Sandbox.Game.Inventory;
using Sandbox.Gui.Controls;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game.Entity;

namespace Medieval.GUI.Helpers
{
    public static class MyInventoryItemHelper
    {
        public static MyGrid.Item CreateItem(MyInventoryItem item)
        {
            var itemDefinition = item.GetDefinition();
            return new MyGrid.Item()
            {
                Icons = itemDefinition.Icons,
                UserData = item,
                Tooltip = GetTooltip(item)
            };
        }

        public static MyTooltip GetTooltip(MyInventoryItem item)
        {
            var definition = item.GetDefinition();

            // Mass is per unit, so the shown weight is for the whole stack. It is computed in
            // double to keep the product's precision.
            double weight = (double)definition.Mass * item.Amount;
            int max = definition.MaxStackAmount;

            MyTooltip tooltip = new MyTooltip();
            tooltip.AddTitle(definition.DisplayNameText);
            // The mass line only appears for stacks of 1 or more. For example, mass 0.2 times 3
            // units is 0.6, so no line is shown, while mass 0.5 times 4 units is 2, so it is
            // shown.
            if (weight >= 1d)
            {
                tooltip.AddLine(string.Format(MyTexts.GetString(MyMedievalTexts.Inventory_Mass_Label), weight));
            }

            // Definitions that don't stack (max 1 or less) get no stack-size line.
            if (max > 1)
            {
                tooltip.AddLine(string.Format(MyTexts.GetString(MyMedievalTexts.Inventory_MaxStackSize_Label), max));
            }

            if (!string.IsNullOrEmpty(definition.DescriptionText))
            {
                tooltip.AddLine(definition.DescriptionText);
            }

            // The definition is fetched again and cast to the type-specific definition, whose
            // extra stats the tooltip helper writes.
            if (item is MyInventoryConsumableItem)
            {
                var consumableItemDefinition = item.GetDefinition() as MyConsumableItemDefinition;
                MyTooltipHelper.AddConsumableItemLines(tooltip, consumableItemDefinition);
            }

            if (item is MyHandItem)
            {
                var handItemDefinition = item.GetDefinition() as MyHandItemDefinition;
                MyTooltipHelper.AddWeaponItemLines(tooltip, handItemDefinition);
            }
            if (item is MyProjectileItem)
            {
                var projItemDefinition = item.GetDefinition() as MyProjectileItemDefinition;
                MyTooltipHelper.AddProjectileItemLines(tooltip, projItemDefinition);
            }

            // Usage hints come after all stat lines, and the debug lines always come last.
            AddUsageTooltipLines(tooltip, item);
            MyTooltipHelper.AddDebugTooltipLines(tooltip, item.DefinitionId);
            
            return tooltip;
        }

        private static void AddUsageTooltipLines(MyTooltip tooltip, MyInventoryItem item)
        {
            if (item is MyInventoryConsumableItem)
            {
                // An empty line is added before each hint to set it apart from the block above. An
                // item that matches several item types gets several separated hints.
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_Consume));
            }
            if (item is MyEquipmentItem)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_Equip));
            }
            if (item is MyInventoryBlockItem)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_PutOnToolbar));
            }
            if (item is MyInventorySchematicItem)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_Learn));
            }
        }
    }
}
