// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Grid: voxel placement settings read from block builders.
using System;

namespace VRage.ObjectBuilders.Definitions.Grid
{
    public struct PlacementSettings
    {
        public BlockVoxelSubmersion StaticMode;
        public BlockVoxelSubmersion DynamicMode;
    }

    [Flags]
    public enum MyMountpointRule
    {
        Dummies = 1,
        ObjectBuilder = 2,
        Auto = Dummies,
    }
}
