/*
 * Binds its own object builder type to a grid controller definition, so all loaded settings come
 * from the grid base class.
 */
using VRage.Game.Definitions;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_BonusPatternControllerDefinition))]
    public class MyBonusPatternControllerDefinition : MyGridControllerDefinition
    {
    }
}
