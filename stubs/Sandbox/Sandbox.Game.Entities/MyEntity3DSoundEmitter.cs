// Stand-in for the engine's Sandbox.Game.Entities: MyEntity3DSoundEmitter, which keeps the entity it is attached to and whether it plays, and makes no sound.
using VRage.Definitions.Audio;
using VRage.Game.Entity;

namespace Sandbox.Game.Entities
{
    public class MyEntity3DSoundEmitter
    {
        public MyEntity AttachedEntity { get; private set; }
        public bool IsPlaying { get; private set; }

        public void AttachToEntity(MyEntity entity) => AttachedEntity = entity;

        public void PlaySound(MySoundPair sound, bool stopPrevious = false, bool skipIntro = false, bool force2D = false, bool alwaysHearOnRealistic = false) => IsPlaying = sound != null;

        public void PlaySound(MyAudioDefinition sound, bool stopPrevious = false, bool skipIntro = false, bool force2D = false, bool alwaysHearOnRealistic = false) => IsPlaying = sound != null;

        public void StopSound(bool forced = false) => IsPlaying = false;

        public void Update() { }

        public void Cleanup()
        {
            IsPlaying = false;
            AttachedEntity = null;
        }
    }
}
