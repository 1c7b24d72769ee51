// Stand-in for the engine's VRage.Audio: the audio system; volumes and switches are kept, nothing is played.
using System;
using System.Collections.Generic;
using VRage.Utils;

namespace VRage.Audio
{
    public struct MyMusicTrack
    {
        public MyStringId TransitionCategory;
        public MyStringId MusicCategory;
    }

    public class MyAudioEffect
    {
        public IMySourceVoice OutputSound;
    }

    public interface IMyAudio
    {
        float VolumeGame { get; set; }
        float VolumeHud { get; set; }
        float VolumeMusic { get; set; }
        float VolumeVoiceChat { get; set; }
        bool Mute { get; set; }
        bool EnableReverb { get; set; }
        bool EnableVoiceChat { get; set; }
        bool EnableAdvancedAudio { get; set; }
        MyMusicTrack? CurrentMusic { get; }

        IMySourceVoice PlaySound(MyCueId cue);
        IMySourceVoice PlayMusicCue(MyCueId cue, bool loop);
        void PlayMusic(MyMusicTrack? track);
        void StopMusic();
        MyAudioEffect ApplyEffect(IMySourceVoice input, MyStringHash effect, MyCueId[] cueIds = null, float? transitionTimeMilliseconds = null, bool musicEffect = false);
        void SetReverbParameters(MyReverbParameters parameters);
        MyReverbParameters GetReverbParameters();
        void SetAudioFilter(MyTargetVoice voice, MyFilterType type, float frequency, float oneOverQ);
        int GetSoundInstancesTotal2D();
        int GetSoundInstancesTotal3D();
        List<IMySourceVoice> GetActiveSources();
    }

    public class MyXAudio2 : IMyAudio
    {
        private float m_volumeGame = 1f;
        private float m_volumeMusic = 1f;
        private MyReverbParameters m_reverb = new MyReverbParameters();

        public event Action<float> OnSetVolumeGame;
        public event Action<float> OnSetVolumeMusic;

        public float VolumeGame
        {
            get => m_volumeGame;
            set { m_volumeGame = value; OnSetVolumeGame?.Invoke(value); }
        }

        public float VolumeMusic
        {
            get => m_volumeMusic;
            set { m_volumeMusic = value; OnSetVolumeMusic?.Invoke(value); }
        }

        public float VolumeHud { get; set; } = 1f;
        public float VolumeVoiceChat { get; set; } = 1f;
        public bool Mute { get; set; }
        public bool EnableReverb { get; set; }
        public bool EnableVoiceChat { get; set; }
        public bool EnableAdvancedAudio { get; set; }
        public MyMusicTrack? CurrentMusic { get; private set; }

        /// <summary>
        /// Always null in this stub, which plays nothing; the engine's MyXAudio2 returns a source
        /// voice for a cue it can play.
        /// </summary>
        public IMySourceVoice PlaySound(MyCueId cue) => null;

        public IMySourceVoice PlayMusicCue(MyCueId cue, bool loop) => null;

        public void PlayMusic(MyMusicTrack? track) => CurrentMusic = track;

        public void StopMusic() => CurrentMusic = null;

        /// <summary>
        /// Applies nothing and always returns null in this stub, unlike the engine, which returns
        /// the effect built on the input voice.
        /// </summary>
        public MyAudioEffect ApplyEffect(IMySourceVoice input, MyStringHash effect, MyCueId[] cueIds = null, float? transitionTimeMilliseconds = null, bool musicEffect = false) => null;

        public void SetReverbParameters(MyReverbParameters parameters) => m_reverb = parameters;

        public MyReverbParameters GetReverbParameters() => m_reverb;

        /// <summary>
        /// Empty in this stub; the engine sets the filter on the chosen output voice.
        /// </summary>
        public void SetAudioFilter(MyTargetVoice voice, MyFilterType type, float frequency, float oneOverQ) { }

        public int GetSoundInstancesTotal2D() => 0;

        public int GetSoundInstancesTotal3D() => 0;

        public List<IMySourceVoice> GetActiveSources() => new List<IMySourceVoice>();
    }

    public static class MyAudio
    {
        public static IMyAudio Static = new MyXAudio2();
    }

    public static class MyCueBank
    {
        public static readonly List<string> LastSounds = new List<string>();
        public static int LastSoundIndex;
    }
}
