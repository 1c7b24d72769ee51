// Stand-in for the engine's VRage.ObjectBuilders.Block: the object builder of a grid block (id, definition, position, orientation, components).
using VRage;
using VRage.Game;
using VRage.ObjectBuilders.Components;
using VRageMath;

namespace VRage.ObjectBuilders.Block
{
    public class MyObjectBuilder_Block : MyObjectBuilder_Base
    {
        public ulong Id;
        public SerializableDefinitionId DefinitionId;
        public SerializableVector3I Min;
        public MyBlockOrientation Orientation = MyBlockOrientation.Identity;
        public MyObjectBuilder_ComponentContainer ComponentContainer;
    }
}
