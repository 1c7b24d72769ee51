// Stand-in for the engine's Sandbox.Game.Entities: MySoundPair, a named sound.
using VRage.Audio;

namespace Sandbox.Game.Entities
{
    public class MySoundPair
    {
        public readonly MyCueId Cue;
        public static readonly MySoundPair Empty = new MySoundPair();

        public MyCueId SoundId => Cue;
        public MyCueId CueId => Cue;

        public MySoundPair(string cueName = null) { Cue = new MyCueId(cueName); }
    }
}
