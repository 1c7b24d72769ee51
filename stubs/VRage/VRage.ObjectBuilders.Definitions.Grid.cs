// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Grid: voxel placement settings read from block builders.
using System;

namespace VRage.ObjectBuilders.Definitions.Grid
{
    public enum VoxelPlacementMode
    {
        None,
        InVoxel,
        OutsideVoxel,
        Both,
    }

    public struct PlacementSettings
    {
        public VoxelPlacementMode StaticMode;
        public VoxelPlacementMode DynamicMode;
    }

    [Flags]
    public enum MyMountpointRule
    {
        Dummies = 1,
        ObjectBuilder = 2,
        Auto = Dummies,
    }
}
