/*
 * Jackhammer tool behavior builder with no fields of its own, so its XML holds only the base tool
 * behavior data.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_JackhammerToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
  }
}
