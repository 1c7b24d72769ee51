/*
 * Entity that can claim area ownership and is told when its area is unclaimed.
 */
using VRage.Game.Entity;
using VRage.Scene;

namespace Medieval.GameSystems;

public interface IMyAreaOwnershipClaimant
{
    long OwnerId { get; }
    EntityId EntityId { get; }
    MyEntity Entity { get; }

    void NotifyAreaUnclaimed();
}
