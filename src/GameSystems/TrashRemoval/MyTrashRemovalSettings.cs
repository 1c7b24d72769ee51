/*
 * Holds the enabled trash removal criteria as flags, along with block count and player distance
 * thresholds.
 */
using VRage;
using VRage.Network;

namespace Medieval.GameSystems.TrashRemoval
{
public struct MyTrashRemovalSettings
{
public MyTrashRemovalFlags Flags;

public int BlockCountThreshold;

public float PlayerDistanceThreshold;

public bool HasFlag(MyTrashRemovalFlags flag)
{
// True only when every bit of flag is set, so a combined flag needs all of its parts.
if ((Flags & flag) == flag)
{
return true;
}
return false;
}

public static readonly MyTrashRemovalSettings Default = new MyTrashRemovalSettings
{
Flags = MyTrashRemovalFlags.WithBlockCount | MyTrashRemovalFlags.DistanceFurtherFrom | MyTrashRemovalFlags.Unclaimed,
BlockCountThreshold = 20,
PlayerDistanceThreshold = 200f
};
}
}
