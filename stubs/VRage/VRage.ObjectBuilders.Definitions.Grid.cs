// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Grid: block rotation modes and voxel placement settings read from block builders.
using System;

namespace VRage.ObjectBuilders.Definitions.Grid
{
    [Flags]
    public enum MyRotationMode
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4,
        AroundX = 8,
        AroundY = 16,
        AroundZ = 32,
        AroundAll = AroundX | AroundY | AroundZ,
        RandomX = 64,
        RandomY = 128,
        RandomZ = 256,
        UnlockVertical = 512,
        UseOnlyUpForward = 1024,
        UseOnlyYawForward = 2048,
        UseOnlyYawUp = 4096,
        All = X | Y | Z | AroundAll,
        Full = All | UnlockVertical,
    }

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
