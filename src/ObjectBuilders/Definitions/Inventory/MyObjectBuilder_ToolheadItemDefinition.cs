/*
 * Durable item definition for tool heads that adds a crafting category string.
 */
using Sandbox.ObjectBuilders.Definitions;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ToolheadItemDefinition : MyObjectBuilder_DurableItemDefinition
  {
    public string CraftingCategory;
  }
}
