// Stand-in for the engine's VRage.Definitions.Components.Entity: the model component definition (its model file).
using VRage.Game;

namespace VRage.Definitions.Components.Entity
{
    public class MyModelComponentDefinition : MyEntityComponentDefinition
    {
        public string Model;
    }
}
