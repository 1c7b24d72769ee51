// Stand-in for the engine's Sandbox.Game: MyConstants, the game's shared constants.
using VRageMath;

namespace Sandbox.Game
{
    public static class MyConstants
    {
        public static readonly Vector3 GAME_PRUNING_STRUCTURE_AABB_EXTENSION = new Vector3(3f);
    }
}
