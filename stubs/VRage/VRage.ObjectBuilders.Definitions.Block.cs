// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Block: the object builder of the block definition.
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Block
{
    public class MyObjectBuilder_BlockDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        public string Model;
        public SerializableDefinitionId GridDataDefinitionId;
    }
}
