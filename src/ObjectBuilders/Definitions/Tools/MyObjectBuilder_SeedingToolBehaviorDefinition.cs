/*
 * Seeding tool behavior builder with no fields of its own, so its XML holds only the base tool
 * behavior data.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SeedingToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
  }
}
