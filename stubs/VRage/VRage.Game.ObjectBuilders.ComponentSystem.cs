// Stand-in for the engine's VRage.Game.ObjectBuilders.ComponentSystem: the base object builders of entity components and the model component's (its colour mask).
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    public abstract class MyObjectBuilder_EntityComponent : MyObjectBuilder_Base
    {
    }

    public abstract class MyObjectBuilder_MultiComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ModelComponent : MyObjectBuilder_EntityComponent
    {
        public SerializableVector3 ColorMask;
    }
}
