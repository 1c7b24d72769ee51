// Stand-in for the engine's VRage.ObjectBuilders.Gui: the builder type that names item renderer mappings.
using VRage.Game;

namespace VRage.ObjectBuilders.Gui
{
    public class MyObjectBuilder_ItemRendererMappingDefinition : MyObjectBuilder_DefinitionBase
    {
    }
}
