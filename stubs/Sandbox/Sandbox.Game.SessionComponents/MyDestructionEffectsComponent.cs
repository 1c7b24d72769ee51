// Stand-in for the engine's Sandbox.Game.SessionComponents: destruction effects where two materials meet (plain, nothing shown).
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.SessionComponents
{
    public static class MyDestructionEffectsComponent
    {
        public static void PlayEffect(MyStringHash material, MyStringHash hitMaterial, Vector3D position, Vector3 normal, float scale = 1f, bool addToDebris = true)
        {
        }
    }
}
