/*
 * Base respawn component for owned locations. It stamps each new location with the owner of the
 * component's entity.
 */
using Sandbox.Game.EntityComponents;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;

namespace Medieval.Entities.Components
{
    public abstract class MyOwnedRespawnComponent<TRespawn> : MyEntityRespawnComponent<TRespawn>
        where TRespawn : MyOwnedRespawnLocation, new()
    {
        protected MyEntityOwnershipComponent OwnerComp => Entity?.Get<MyEntityOwnershipComponent>();

        protected override void InitLocation(TRespawn location)
        {
            base.InitLocation(location);
            var ownership = Entity.Get<MyEntityOwnershipComponent>();
            // An entity without an ownership component yields owner 0.
            location.OwnerId = ownership?.OwnerId ?? 0;
        }
    }
}
