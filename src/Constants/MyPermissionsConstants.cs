/*
 * Precomputes string ids for permission names so they can be compared without being recomputed.
 * Each id comes from the string argument rather than the field name: Mining holds the id of
 * "VoxelEdit" and ClaimInteraction that of "ClaimBlockInteraction".
 */
using VRage.Utils;

namespace Medieval.Constants
{
    public static class MyPermissionsConstants
    {
        public static readonly MyStringId Build = MyStringId.GetOrCompute("Build");
        public static readonly MyStringId Repair = MyStringId.GetOrCompute("Repair");
        public static readonly MyStringId Mining = MyStringId.GetOrCompute("VoxelEdit");
        public static readonly MyStringId Destroy = MyStringId.GetOrCompute("Destroy");
        public static readonly MyStringId Interaction = MyStringId.GetOrCompute("Interaction");
        public static readonly MyStringId Deconstruct = MyStringId.GetOrCompute("Deconstruct");
        public static readonly MyStringId QuickDeconstruct = MyStringId.GetOrCompute("QuickDeconstruct");
        public static readonly MyStringId ClaimInteraction = MyStringId.GetOrCompute("ClaimBlockInteraction");
    }
}
