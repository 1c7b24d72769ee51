/*
 * Protobuf-serializable builder for the block interaction component, with no extra fields.
 */
using ProtoBuf;
using VRage.Game.Components;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
    [MyComponentBuilder]
    [ProtoContract]
    public class MyObjectBuilder_CubeBlockInteractionComponent : MyObjectBuilder_EntityInteractionComponent
    {

    }
}
