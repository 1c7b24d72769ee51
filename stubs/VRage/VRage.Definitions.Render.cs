// Stand-in for the engine's VRage.Definitions.Render: the default font definition, when one is set.
using VRage.Game;

namespace VRage.Definitions.Render
{
    public class MyFontDefinition : MyDefinitionBase
    {
        public static MyFontDefinition DefaultDefinition { get; set; }
    }
}
