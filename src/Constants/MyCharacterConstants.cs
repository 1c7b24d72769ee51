/*
 * Holds the string hash for the character's main inventory, computed once from "Internal".
 */
using VRage.Utils;

namespace Medieval.Constants
{
    public static class MyCharacterConstants
    {
        public static readonly MyStringHash MainInventory = MyStringHash.GetOrCompute("Internal");
    }
}
