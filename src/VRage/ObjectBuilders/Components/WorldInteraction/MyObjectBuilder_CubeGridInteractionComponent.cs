/*
 * Protobuf-serializable builder for the grid interaction component, with no extra fields.
 */
using ProtoBuf;
using VRage.Game.Components;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
    [MyComponentBuilder]
    [ProtoContract]
    public class MyObjectBuilder_CubeGridInteractionComponent : MyObjectBuilder_EntityInteractionComponent
    {

    }
}
