/*
 * Protobuf-serializable builder for the quick-equip component; it adds no fields to its base.
 */
using ProtoBuf;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyComponentBuilder]
    [ProtoContract]
    public class MyObjectBuilder_QuickEquipComponent : MyObjectBuilder_EntityComponent
    {
    }
}
