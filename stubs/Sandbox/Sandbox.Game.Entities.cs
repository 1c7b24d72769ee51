// Stand-in for the engine's Sandbox.Game.Entities: MySoundPair, a named sound.
using VRage.Audio;

namespace Sandbox.Game.Entities
{
    public class MySoundPair
    {
        public readonly MyCueId Cue;
        public MyCueId SoundId => Cue;

        public MySoundPair(string cueName = null) { Cue = new MyCueId(cueName); }
    }
}
