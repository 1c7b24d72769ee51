// Stand-in for the engine's VRage.Game.Definitions.Input: the definitions of controls and their categories.
using VRage.Game.Definitions;
using VRage.Utils;

namespace VRage.Game.Definitions.Input
{
    public class MyControlCategoryDefinition : MyDefinitionBase
    {
    }

    public class MyControlDefinition : MyDefinitionBase
    {
        public MyStringHash CategoryId;
        public MyStringHash ActionId => Id.SubtypeId;
    }
}
