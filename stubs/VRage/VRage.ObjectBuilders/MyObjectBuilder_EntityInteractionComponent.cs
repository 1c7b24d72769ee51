// Stand-in for the engine's VRage.ObjectBuilders: the saved state of an entity interaction component.
using ProtoBuf;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders
{
    [ProtoContract]
    public class MyObjectBuilder_EntityInteractionComponent : MyObjectBuilder_EntityComponent
    {
    }
}
