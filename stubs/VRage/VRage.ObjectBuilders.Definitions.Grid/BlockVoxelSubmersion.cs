// Stand-in for the engine's VRage.ObjectBuilders.Definitions.Grid: how deep a block may sit in voxels, and whether it snaps to that range or collides with voxels only.
namespace VRage.ObjectBuilders.Definitions.Grid
{
    public struct BlockVoxelSubmersion
    {
        public float MinAllowed;
        public float MaxAllowed;
        public bool VoxelOnly;
        public bool SnapMin;
        public bool SnapMax;

        public BlockVoxelSubmersion(float minAllowed, float maxAllowed, bool voxelOnly = false, bool snapMin = false, bool snapMax = false)
        {
            MinAllowed = minAllowed;
            MaxAllowed = maxAllowed;
            VoxelOnly = voxelOnly;
            SnapMin = snapMin;
            SnapMax = snapMax;
        }

        public bool IsValid => MinAllowed <= MaxAllowed;
    }
}
