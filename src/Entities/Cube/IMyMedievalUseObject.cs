/*
 * Use-object contract extended with an internal use call that takes a direction value, and a sync
 * object.
 */
using VRage.Game.Entity.UseObject;
using Sandbox.Game.Multiplayer;
using VRage.Game.Entity;

namespace Medieval.Entities.Cube
{
    internal interface IMyMedievalUseObject : IMyUseObject
    {
        bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction);
        MySyncUseObject SyncObject { get; }
    }
}
