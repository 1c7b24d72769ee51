// Stand-in for the engine's VRage.Game: MyParticleEffect, a particle effect's placement and scale, kept as set.
using VRageMath;

namespace VRage.Game
{
    public class MyParticleEffect
    {
        public MatrixD WorldMatrix { get; set; } = MatrixD.Identity;
        public float UserScale { get; set; } = 1f;
    }
}
