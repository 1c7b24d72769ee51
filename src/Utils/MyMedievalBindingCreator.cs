/*
 * Groups input-binding setup into per-area methods that CreateBinding calls in a fixed order:
 * base, GUI, character, build mode, then voxel hands.
 */
using Sandbox.Game;

namespace Medieval.Utils
{
    public static class MyMedievalBindingCreator
    {
        public static void CreateBinding()
        {
            CreateForBase();
            CreateForGUI();
            CreateForCharacter();
            CreateForBuildMode();
            CreateForVoxelHands();
        }

        private static void CreateForBase()
        {
        }

        private static void CreateForGUI()
        {
        }

        private static void CreateForCharacter()
        {
        }

        private static void CreateForBuildMode()
        {
        }

        private static void CreateForVoxelHands()
        {
        }
    }
}
