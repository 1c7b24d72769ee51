// Stand-in for the engine's VRage.Game.ObjectBuilders.ComponentSystem: the base object builders of entity components.
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    public abstract class MyObjectBuilder_EntityComponent : MyObjectBuilder_Base
    {
    }

    public abstract class MyObjectBuilder_MultiComponent : MyObjectBuilder_EntityComponent
    {
    }
}
