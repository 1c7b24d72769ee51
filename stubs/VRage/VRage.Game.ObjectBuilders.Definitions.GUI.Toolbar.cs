// Stand-in for the engine's VRage.Game.ObjectBuilders.Definitions.GUI.Toolbar: the object builder of a block variants toolbar item.
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions.GUI.Toolbar
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItemBlockVariants : MyObjectBuilder_ToolbarItemDefinition { }
}
