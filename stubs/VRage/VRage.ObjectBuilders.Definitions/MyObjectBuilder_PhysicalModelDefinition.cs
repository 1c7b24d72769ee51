// Stand-in for the engine's VRage.ObjectBuilders.Definitions: the physical model definition's builder, its model.
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    public class MyObjectBuilder_PhysicalModelDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        public string Model;
    }
}
