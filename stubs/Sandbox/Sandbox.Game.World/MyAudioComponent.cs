// Stand-in for the engine's Sandbox.Game.World: one-off sounds played in the world (plain, nothing played).
using VRage.Audio;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.World
{
    public class MyAudioComponent
    {
        public static MyAudioComponent Instance { get; } = new MyAudioComponent();

        public bool TryPlayOneOffSound(MyCueId cueId, Vector3D position, float volume = 1f, object source = null, MyEntity entity = null) => false;
    }
}
