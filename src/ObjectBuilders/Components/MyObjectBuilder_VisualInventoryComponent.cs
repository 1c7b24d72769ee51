/*
 * Multi-component data for a visual inventory, with no fields of its own.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_VisualInventoryComponent : MyObjectBuilder_MultiComponent
  {
  }
}
