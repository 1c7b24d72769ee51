/*
 * Toolbar item builder for cube blocks, derived from the toolbar item definition builder, adding
 * no fields.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Toolbar
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ToolbarItemCubeBlock : MyObjectBuilder_ToolbarItemDefinition
  {
  }
}
