// Stand-in for the engine's VRageRender.Voxels: MyClipmap's debug colour of a level of detail.
using VRageMath;

namespace VRageRender.Voxels
{
    public static class MyClipmap
    {
        private static readonly Color[] LodColors = { Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Cyan, Color.Orange, Color.White };

        public static Color GetLodColor(int lod) => LodColors[lod % LodColors.Length];
    }
}
