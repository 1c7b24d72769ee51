// Stand-in for the engine's VRage.Utils: MyDebugFloatingTexts, debug texts floating in the world, which are not drawn.
using VRageMath;

namespace VRage.Utils
{
    public static class MyDebugFloatingTexts
    {
        public static void AddText(Vector3D position, string text, Color color, float scale, float duration = 1f) { }
    }
}
