// Stand-in for the engine's VRage.Definitions.Audio: the audio definition (a named sound cue) and its builder.
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Audio
{
    public class MyObjectBuilder_AudioDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AudioDefinition))]
    public class MyAudioDefinition : MyDefinitionBase
    {
        public MyCueId CueId => new MyCueId(Id.SubtypeId);
    }
}
