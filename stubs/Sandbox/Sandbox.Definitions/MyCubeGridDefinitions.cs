// Stand-in for the engine's Sandbox.Definitions: the cube edge length of each grid size.
using VRage.Game;

namespace Sandbox.Definitions
{
    public static class MyCubeGridDefinitions
    {
        public static float GetCubeSize(MyCubeSize size) => size == MyCubeSize.Large ? 2.5f : 0.25f;
    }
}
