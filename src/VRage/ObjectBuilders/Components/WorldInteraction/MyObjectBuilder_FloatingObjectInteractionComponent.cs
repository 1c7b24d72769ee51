/*
 * Protobuf-serializable builder for the floating object interaction component; it adds no fields.
 */
using ProtoBuf;
using VRage.Game.Components;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
    [MyComponentBuilder]
    [ProtoContract]
    public class MyObjectBuilder_FloatingObjectInteractionComponent : MyObjectBuilder_EntityInteractionComponent
    {

    }
}
