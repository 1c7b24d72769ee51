// Stand-in for the engine's Sandbox.Game.Entities: MyParticlesManager, which creates no particle effects.
using VRage.Game;
using VRage.Utils;

namespace Sandbox.Game.Entities
{
    public static class MyParticlesManager
    {
        public static bool Paused;

        public static bool TryCreateParticleEffect(string effectName, out MyParticleEffect effect)
        {
            effect = null;
            return false;
        }

        public static bool TryCreateParticleEffect(MyStringHash effectName, out MyParticleEffect effect) => TryCreateParticleEffect(effectName.String, out effect);
    }
}
