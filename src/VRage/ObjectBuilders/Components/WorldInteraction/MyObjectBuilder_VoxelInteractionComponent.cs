/*
 * Protobuf-serializable builder for the voxel interaction component, with no extra fields.
 */
using ProtoBuf;
using VRage.Game.Components;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
    [ProtoContract]
    [MyComponentBuilder]
    public class MyObjectBuilder_VoxelInteractionComponent : MyObjectBuilder_EntityInteractionComponent
    {
    }
}
