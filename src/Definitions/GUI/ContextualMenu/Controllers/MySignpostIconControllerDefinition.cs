/*
 * Declares a grid controller definition bound to its own object builder type, adding nothing to
 * the grid settings it inherits.
 */
using VRage.Game.Definitions;

using Medieval.ObjectBuilders.Definitions.GUI;
using Medieval.Definitions.GUI.Controllers;

namespace Medieval.Definitions.GUI.ContextualMenu.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_SignpostIconControllerDefinition))]
    public class MySignpostIconControllerDefinition : MyGridControllerDefinition
    {
    }
}
