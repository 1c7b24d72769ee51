// Stand-in for the engine's VRage.ObjectBuilders.ComponentSystem: the object builder of an entity's model component (its colour mask).
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ModelComponent : MyObjectBuilder_EntityComponent
    {
        public SerializableVector3 ColorMask;
    }
}
