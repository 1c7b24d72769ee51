/*
 * Crafting component builder that adds nothing to the shared crafting base.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentAutonomous : MyObjectBuilder_CraftingComponentBase
  {
  }
}
